/*
 * Typed list of ProductVendorPriceInformation items; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorPriceInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductVendorPriceInformation>
	{
	}
}
