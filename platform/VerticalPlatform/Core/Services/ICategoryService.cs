using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The category service's members that callers reach through the interface.</summary>
	public interface ICategoryService
	{
		ProductCategoryCollection GetProductCategoriesForProduct(int productId);
	}
}
