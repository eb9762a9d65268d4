/*
 * Typed list of ProductCategory entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductCategoryCollection : VerticalPlatform.Core.Collections.Collection<ProductCategory>
	{
	}
}
