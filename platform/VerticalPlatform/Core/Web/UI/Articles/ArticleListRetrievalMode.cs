namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>How an article list picks its articles (query "rm"); the articles of a type on a product (query "atid"
	/// and "pid") are asked for under both names.</summary>
	public enum ArticleListRetrievalMode
	{
		Default = 0,
		ProductAndArticleType = 1,
		ByArticleType = 1,
	}
}
