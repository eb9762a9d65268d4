/*
 * Groups all vendor entries under one product id.
 */
using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>All vendor information of one product.</summary>
	public class ProductVendorsInformation
	{
		/// <summary>
		/// VendorInformation starts as an empty collection, so entries can be added at once; the
		/// setter can still replace it.
		/// </summary>
		public ProductVendorsInformation()
		{
			VendorInformation = new ProductVendorInformationCollection();
		}

		public int ProductId { get; set; }
		public ProductVendorInformationCollection VendorInformation { get; set; }
	}
}
