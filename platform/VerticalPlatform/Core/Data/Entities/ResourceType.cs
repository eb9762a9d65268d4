namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of article resources; the number is what ArticleResource stores.</summary>
	public enum ResourceType
	{
		Text = 1,
		LeadForm = 2,
		ArticleTools = 3,
		ArticleToolbar = 3,
		HorizontalMatrix = 4,
		MultimediaGallery = 5,
		ExhibitionVendorSpecial = 6,
		MetadataResource = 7,
		RelatedProducts = 8,
		RelatedCategories = 9,
		RelatedCategory = 9,
		AdvertisementResource = 10,
		Video = 11,
		Rating = 12,
		OnlineEditorial = 13,
		VideoCommentList = 14,
	}
}
