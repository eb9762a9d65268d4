/*
 * Typed list of CategorySearchGroup entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategorySearchGroupCollection : VerticalPlatform.Core.Collections.Collection<CategorySearchGroup>
	{
	}
}
