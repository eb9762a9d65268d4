/*
 * Typed list of Specification entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SpecificationCollection : VerticalPlatform.Core.Collections.Collection<Specification>
	{
	}
}
