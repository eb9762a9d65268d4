using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A vendor with its contact record.</summary>
	public class VendorInformation
	{
		public Vendor Vendor { get; set; }
		public ContactInformation ContactInformation { get; set; }
	}
}
