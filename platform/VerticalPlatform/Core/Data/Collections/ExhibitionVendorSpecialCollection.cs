/*
 * Typed list of ExhibitionVendorSpecial entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ExhibitionVendorSpecialCollection : VerticalPlatform.Core.Collections.Collection<ExhibitionVendorSpecial>
	{
	}
}
