using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The vendor-profile modules and pages a vendor's profile shows on (vendor parameter VendorProfileDisplaySettings).</summary>
	[Flags]
	public enum VendorProfileDisplaySettings
	{
		VendorDetail = 1,
		ProductDirectoryBranch = 2,
		TabbedProfile = 4,
		LeadFormModule = 8,
		Summary = 16,
		CustomVendorPage = 32,
		VendorSearchBox = 64,
		VendorProductCategory = 128,
		ProductCategory = 256,
		ShowProductSpecifications = 512,
		ContentSearchPage = 1024,
		SearchHeader = 2048,
		ReviewList = 4096,
		ShowOnVendorDetailPageOnly = 8192
	}
}
