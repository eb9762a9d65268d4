/*
 * Typed list of ProductParameter entities; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections.ParameterCollections
{
	public class ProductParameterCollection : VerticalPlatform.Core.Collections.Collection<ProductParameter>
	{
	}
}
