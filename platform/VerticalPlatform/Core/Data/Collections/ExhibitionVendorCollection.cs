/*
 * Typed list of ExhibitionVendor entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ExhibitionVendorCollection : VerticalPlatform.Core.Collections.Collection<ExhibitionVendor>
	{
	}
}
