/*
 * Typed list of CategorySearchAspectContent entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategorySearchAspectContentCollection : VerticalPlatform.Core.Collections.Collection<CategorySearchAspectContent>
	{
	}
}
