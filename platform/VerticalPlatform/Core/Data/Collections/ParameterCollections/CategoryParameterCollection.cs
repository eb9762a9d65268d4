/*
 * Typed list of CategoryParameter entities; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections.ParameterCollections
{
	public class CategoryParameterCollection : VerticalPlatform.Core.Collections.Collection<CategoryParameter>
	{
	}
}
