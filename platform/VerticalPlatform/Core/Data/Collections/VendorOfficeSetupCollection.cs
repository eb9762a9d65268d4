/*
 * A typed collection of VendorOfficeSetup entities on the generic Collection base.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class VendorOfficeSetupCollection : VerticalPlatform.Core.Collections.Collection<VendorOfficeSetup>
	{
	}
}
