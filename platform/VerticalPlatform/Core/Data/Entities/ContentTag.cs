namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Links a tag to a content item.</summary>
	public class ContentTag
	{
		public int Id { get; set; }
		public int TagId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int SiteId { get; set; }
		public bool Enabled { get; set; }
	}
}
