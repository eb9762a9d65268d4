/*
 * Declares the product lookups that callers reach through the interface: a product, its
 * manufacturer and vendor information, whether all actions are disabled for a product or a vendor,
 * and saving tracking information.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The product service's members that callers reach through the interface.</summary>
	public interface IProductService
	{
		bool IsAllActionsDisableProduct(int productId);
		Product GetProduct(int productId);
		Vendor GetManufacturer(int productId);
		void SaveProductTrackingInfo(ProductTrackingInfo trackingInfo);
		bool IsAllActionsDisable(int vendorId);
		ProductVendorInformationCollection GetProductVendorInformationByProductId(int productId);
	}
}
