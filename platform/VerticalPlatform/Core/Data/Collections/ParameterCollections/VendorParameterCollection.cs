/*
 * Typed list of VendorParameter entities; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections.ParameterCollections
{
	public class VendorParameterCollection : VerticalPlatform.Core.Collections.Collection<VendorParameter>
	{
	}
}
