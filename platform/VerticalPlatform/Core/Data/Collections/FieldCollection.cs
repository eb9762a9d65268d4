/*
 * Typed list of Field entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FieldCollection : VerticalPlatform.Core.Collections.Collection<Field>
	{
	}
}
