using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A price with its country.</summary>
	public class ProductVendorPriceInformation
	{
		public ProductPrice Price { get; set; }
		public Country Country { get; set; }
	}
}
