/*
 * Typed list of SearchOption entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SearchOptionCollection : VerticalPlatform.Core.Collections.Collection<SearchOption>
	{
	}
}
