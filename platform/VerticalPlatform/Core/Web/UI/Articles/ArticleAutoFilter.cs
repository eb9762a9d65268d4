namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>The request's filters (SiteContext.ArticleFilter) an article list applies by itself.</summary>
	public enum ArticleAutoFilter
	{
		Category = 1,
		Product = 2,
		Vendor = 3,
		Article = 4,
		SearchOption = 5,
	}
}
