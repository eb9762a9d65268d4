namespace VerticalPlatform.Messaging.Models
{
	/// <summary>A queued request to hand a lead on to its vendor's lead API.</summary>
	public class RealTimeLeadApiMessage
	{
		public int VendorId { get; set; }
		public int SiteId { get; set; }
		public int LeadId { get; set; }
		public string RefererUrl { get; set; }
		public string VendorLeadApiUrl { get; set; }
		public string VisitorKey { get; set; }
		public VendorApiType VendorApiType { get; set; }
	}
}
