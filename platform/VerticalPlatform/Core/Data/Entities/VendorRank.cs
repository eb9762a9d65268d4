namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor's listing rank as stored in Vendor.Rank.</summary>
	public enum VendorRank
	{
		None = 0,
		Minimized = 1,
		Standard = 2,
		Featured = 3,
		FeaturedVendor = 3,
	}
}
