using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorsInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductVendorsInformation>
	{
	}
}
