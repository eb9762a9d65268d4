/*
 * Typed list of ActionInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ActionInformationCollection : VerticalPlatform.Core.Collections.Collection<ActionInformation>
	{
	}
}
