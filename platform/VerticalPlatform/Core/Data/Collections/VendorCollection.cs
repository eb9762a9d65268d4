/*
 * A vendor collection that can also carry a nullable TotalCount.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class VendorCollection : VerticalPlatform.Core.Collections.Collection<Vendor>
	{
		public int? TotalCount { get; set; }
	}
}
