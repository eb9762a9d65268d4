namespace VerticalPlatform.Core.Data.Dto
{
	/// <summary>What a popup's lead is about, as the page's query string gives it.</summary>
	public class LeadFormPopupLeadInfoDto
	{
		public int SiteId { get; set; }
		public string CategoryId { get; set; }
		public string ProductId { get; set; }
		public string VendorId { get; set; }
		public string LeadType { get; set; }
		public string ContentIds { get; set; }
		public string ContentTypeId { get; set; }
	}
}
