namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of content; the number is what the tables store.</summary>
	public enum ContentType
	{
		Page = 1,
		Site = 2,
		Category = 3,
		ProductCategory = 3,
		Product = 4,
		Vendor = 5,
		Manufacturer = 5,
		Article = 6,
		ForumTopic = 7,
		ForumThread = 8,
		Exhibition = 901,
		ExhibitionCategory = 902,
		ExhibitionVendor = 903,
		None = 0,
		All = 904,
		ProductDirectory = 905,
		MediaLibrary = 906,
		YouTube = 907,
		Form = 401,
		File = 402,
		Media = 403,
		Image = 404,
		CategoryListing = 405,
		ForumPage = 406,
		SearchOption = 407,
		Author = 408,
		Content = 410,
		Source = 409,
		VendorLogo = 1001,
		ProductDirectoryCategory = 1002,
		ProductImage = 1003,
		Company = 5,
	}
}
