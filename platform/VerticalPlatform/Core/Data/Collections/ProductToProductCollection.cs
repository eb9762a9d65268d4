/*
 * Typed list of ProductToProduct entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductToProductCollection : VerticalPlatform.Core.Collections.Collection<ProductToProduct>
	{
	}
}
