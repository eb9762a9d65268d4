namespace VerticalPlatform.Core.Web.Dto.Articles
{
	/// <summary>The article's related products; NavigateUrl: the page name their links go to (the product's own page when empty).</summary>
	public class RelatedProductsResource : Resource
	{
		public string NavigateUrl { get; set; }
		public int SpecificationLength { get; set; }
		public string DisplaySettings { get; set; }
		public int ProductTitleLength { get; set; }
	}
}
