/*
 * Answers per-product vendor questions over items that may cover several products. Each lookup
 * keeps the items whose ProductId matches and flattens their VendorInformation lists in order. The
 * manufacturer is the first link flagged IsManufacturer, and the sellers are all the other links.
 */
using System.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorsInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductVendorsInformation>
	{
		/// <summary>The product's manufacturer link; null when it has none.</summary>
		public ProductVendorInformation GetManufacturerInformation(int productId)
		{
			// If several matching items each hold a manufacturer link, the first in list order
			// wins.
			return this.Where(p => p.ProductId == productId).SelectMany(p => p.VendorInformation).FirstOrDefault(v => v.ProductVendor.IsManufacturer);
		}

		public Vendor GetManufacturer(int productId)
		{
			ProductVendorInformation information = GetManufacturerInformation(productId);
			return information == null ? null : information.Vendor;
		}

		/// <summary>The vendors that sell the product without making it.</summary>
		public VendorCollection GetSellers(int productId)
		{
			var sellers = new VendorCollection();
			// A vendor with two non-manufacturer links appears twice. When nothing matches, the
			// new collection is returned with nothing added, not null.
			sellers.AddRange(this.Where(p => p.ProductId == productId).SelectMany(p => p.VendorInformation).Where(v => !v.ProductVendor.IsManufacturer).Select(v => v.Vendor));
			return sellers;
		}
	}
}
