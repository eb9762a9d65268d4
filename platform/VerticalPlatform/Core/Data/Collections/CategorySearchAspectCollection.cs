/*
 * Typed list of CategorySearchAspect entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategorySearchAspectCollection : VerticalPlatform.Core.Collections.Collection<CategorySearchAspect>
	{
	}
}
