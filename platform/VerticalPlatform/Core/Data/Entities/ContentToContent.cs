/*
 * A directed link from a content item to an associated one, each named by content type and id, so
 * items of different kinds can be joined.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A link from one content item to another.</summary>
	public class ContentToContent
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public ContentType AssociatedContentType { get; set; }
		public int AssociatedContentId { get; set; }
		public int SortOrder { get; set; }
		public bool Enabled { get; set; }
	}
}
