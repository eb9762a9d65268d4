/*
 * Typed list of ProductCompressionGroup entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductCompressionGroupCollection : VerticalPlatform.Core.Collections.Collection<ProductCompressionGroup>
	{
	}
}
