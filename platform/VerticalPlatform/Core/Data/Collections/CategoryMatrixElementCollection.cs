/*
 * Typed list of CategoryMatrixElement items; it adds no members to Collection.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategoryMatrixElementCollection : VerticalPlatform.Core.Collections.Collection<CategoryMatrixElement>
	{
	}
}
