namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>What a product list shows of each product (a module setting lists their numbers).</summary>
	public enum ProductDisplaySetting
	{
		DisplayName = 1,
		Description = 2,
		Image = 3,
		ImageThumb = 4,
		Url = 5,
		Vendor = 6,
		RelatedContent = 7,
	}
}
