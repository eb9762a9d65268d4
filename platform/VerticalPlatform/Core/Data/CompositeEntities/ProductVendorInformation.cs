/*
 * Holds the vendor and a price list alongside the product-vendor link record.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A product's vendor link with the vendor and its prices.</summary>
	public class ProductVendorInformation
	{
		/// <summary>
		/// The price list starts empty so prices can be added straight away; the setter can still
		/// replace it.
		/// </summary>
		public ProductVendorInformation()
		{
			PriceInformations = new ProductVendorPriceInformationCollection();
		}

		public ProductVendor ProductVendor { get; set; }
		public Vendor Vendor { get; set; }
		public ProductVendorPriceInformationCollection PriceInformations { get; set; }
	}
}
