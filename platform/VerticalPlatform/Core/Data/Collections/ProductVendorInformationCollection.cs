using System.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductVendorInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductVendorInformation>
	{
		/// <summary>The vendor of the first manufacturer link; null when there is none.</summary>
		public Vendor GetManufacturer()
		{
			ProductVendorInformation information = this.FirstOrDefault(i => i.ProductVendor.IsManufacturer);
			return information == null ? null : information.Vendor;
		}
	}
}
