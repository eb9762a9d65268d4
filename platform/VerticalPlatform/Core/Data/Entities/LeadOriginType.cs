/*
 * Where a lead came from; Lead.Origin stores it, or null.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum LeadOriginType
	{
		Category = 1,
		Vendor = 2,
		OtherVendorProduct = 3,
	}
}
