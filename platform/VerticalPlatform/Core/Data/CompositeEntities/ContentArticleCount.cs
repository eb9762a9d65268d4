namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A content item (category, vendor...) and how many articles of a list are linked to it.</summary>
	public class ContentArticleCount
	{
		public int ContentId { get; set; }
		public string ContentName { get; set; }
		public int ArticleCount { get; set; }
	}
}
