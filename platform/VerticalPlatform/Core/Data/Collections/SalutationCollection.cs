/*
 * Typed list of Salutation entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SalutationCollection : VerticalPlatform.Core.Collections.Collection<Salutation>
	{
	}
}
