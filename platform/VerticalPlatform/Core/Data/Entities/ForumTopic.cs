namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A topic (board) of a site's forum.</summary>
	public class ForumTopic
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; }
		public int SortOrder { get; set; }
	}
}
