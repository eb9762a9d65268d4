/*
 * Typed list of CategoryParent entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategoryParentCollection : VerticalPlatform.Core.Collections.Collection<CategoryParent>
	{
	}
}
