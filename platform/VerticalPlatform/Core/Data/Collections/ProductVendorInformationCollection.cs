using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductVendorInformation>
	{
	}
}
