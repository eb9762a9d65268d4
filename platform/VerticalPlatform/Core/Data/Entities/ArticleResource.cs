namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A piece of a section: text (Content) or a part the page builds (ResourceType), set up by its attributes.</summary>
	public class ArticleResource
	{
		public int Id { get; set; }
		public int ArticleSectionId { get; set; }
		public ResourceType ResourceType { get; set; }
		public string Content { get; set; }
		public int SortOrder { get; set; }
	}
}
