namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>The count of a product's articles of one type.</summary>
	public class ProductArticleInformation
	{
		public int ProductId { get; set; }
		public int ArticleTypeId { get; set; }
		public string ArticleTypeName { get; set; }
		public int ArticleCount { get; set; }
	}
}
