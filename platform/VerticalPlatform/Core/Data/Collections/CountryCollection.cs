/*
 * Typed list of Country entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CountryCollection : VerticalPlatform.Core.Collections.Collection<Country>
	{
	}
}
