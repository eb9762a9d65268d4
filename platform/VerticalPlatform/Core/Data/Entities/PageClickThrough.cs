namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A recorded click on a tracked outbound link.</summary>
	public class PageClickThrough
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int UrlId { get; set; }
		public int? VendorId { get; set; }
		public string IP { get; set; }
		public long IPNumeric { get; set; }
	}
}
