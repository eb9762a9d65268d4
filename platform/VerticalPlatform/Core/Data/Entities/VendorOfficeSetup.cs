namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor's description for an office-setup action on a site.</summary>
	public class VendorOfficeSetup
	{
		public int Id { get; set; }
		public int VendorId { get; set; }
		public int ActionId { get; set; }
		public int SiteId { get; set; }
		public string Description { get; set; }
	}
}
