namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A section of an article, shown on its page (PageNumber) of the article; TemplateSectionId: the
	/// section of the article type's template it fills.</summary>
	public class ArticleSection
	{
		public int Id { get; set; }
		public int ArticleId { get; set; }
		public int? TemplateSectionId { get; set; }
		public int PageNumber { get; set; }
		public string Title { get; set; }
		public bool HideWhenEmpty { get; set; }
		public int SortOrder { get; set; }
		public string CssClass { get; set; }
	}
}
