namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A click from an outside site on a product's action link, as the tracking page recorded it.</summary>
	public class ProductTrackingInfo
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int CategoryId { get; set; }
		public int VendorId { get; set; }
		public int ActionId { get; set; }
		public bool Enabled { get; set; }
		public string Source { get; set; }
		public string IsoCode { get; set; }
		public int UserId { get; set; }
		public string IpAddress { get; set; }
		public string UserAgentName { get; set; }
		public string UserLanguages { get; set; }
		public string ReferringUrl { get; set; }
	}
}
