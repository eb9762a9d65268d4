/*
 * Typed list of ProductVendor entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorCollection : VerticalPlatform.Core.Collections.Collection<ProductVendor>
	{
	}
}
