namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A lead (enquiry) a user submitted for a content item through a lead form.</summary>
	public class Lead
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int UserId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int LeadFormId { get; set; }
	}
}
