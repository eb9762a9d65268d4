namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>What an article list sorts by, by the numbers its settings and sort links carry (None: the manual order).</summary>
	public enum ArticleSortingCriteria
	{
		None = 0,
		ByDatePublished = 1,
		ByTitle = 2,
		ByCategoryHierarchy = 3,
		BySearchOptionCount = 4,
	}
}
