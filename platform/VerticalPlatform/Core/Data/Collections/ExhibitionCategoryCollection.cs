/*
 * Typed list of ExhibitionCategory entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ExhibitionCategoryCollection : VerticalPlatform.Core.Collections.Collection<ExhibitionCategory>
	{
	}
}
