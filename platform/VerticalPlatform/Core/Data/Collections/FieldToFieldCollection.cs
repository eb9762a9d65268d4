/*
 * Typed list of FieldToField entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FieldToFieldCollection : VerticalPlatform.Core.Collections.Collection<FieldToField>
	{
	}
}
