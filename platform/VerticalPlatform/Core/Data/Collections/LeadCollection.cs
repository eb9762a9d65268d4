/*
 * Typed list of Lead entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class LeadCollection : VerticalPlatform.Core.Collections.Collection<Lead>
	{
	}
}
