using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The product service's members that callers reach through the interface.</summary>
	public interface IProductService
	{
		bool IsAllActionsDisableProduct(int productId);
		bool IsAllActionsDisable(int vendorId);
		ProductVendorInformationCollection GetProductVendorInformationByProductId(int productId);
	}
}
