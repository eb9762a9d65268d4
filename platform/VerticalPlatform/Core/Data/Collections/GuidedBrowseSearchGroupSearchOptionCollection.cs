/*
 * Typed list of GuidedBrowseSearchGroupSearchOption entities; AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class GuidedBrowseSearchGroupSearchOptionCollection : VerticalPlatform.Core.Collections.Collection<GuidedBrowseSearchGroupSearchOption>
	{
	}
}
