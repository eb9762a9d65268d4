/*
 * Typed list of Action entities; AddRange on it ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ActionCollection : VerticalPlatform.Core.Collections.Collection<Action>
	{
	}
}
