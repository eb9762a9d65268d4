/*
 * Typed list of ActionContent items; it adds no members to the List-based Collection base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ActionContentCollection : VerticalPlatform.Core.Collections.Collection<ActionContent>
	{
	}
}
