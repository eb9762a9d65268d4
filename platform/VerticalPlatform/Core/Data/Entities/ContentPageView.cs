/*
 * One view of a content item on a page, with the viewer's IP address stored as text and as a
 * number.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A queued page-view message for a content item.</summary>
	public class ContentPageView
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public ContentType ContentTypeId { get; set; }
		public int ContentId { get; set; }
		public int PageId { get; set; }
		public int? VendorId { get; set; }
		public string IP { get; set; }
		public long IPNumeric { get; set; }
	}
}
