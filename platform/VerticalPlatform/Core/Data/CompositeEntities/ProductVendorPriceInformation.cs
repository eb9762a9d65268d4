using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A vendor's price of a product.</summary>
	public class ProductVendorPriceInformation
	{
		public ProductPrice Price { get; set; }
	}
}
