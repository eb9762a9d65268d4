/*
 * Typed list of FieldOption entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FieldOptionCollection : VerticalPlatform.Core.Collections.Collection<FieldOption>
	{
	}
}
