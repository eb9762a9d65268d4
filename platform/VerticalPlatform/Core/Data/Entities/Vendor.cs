namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor (manufacturer or seller).</summary>
	public class Vendor
	{
		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>The name the admin site tells same-named vendors apart by.</summary>
		public string InternalName { get; set; }
		public string KeyWords { get; set; }
		public int SiteId { get; set; }
		public bool Enabled { get; set; }
		public int? ParentVendorId { get; set; }
		public bool HasImage { get; set; }
		public string Description { get; set; }
		public int Rank { get; set; }
	}
}
