/*
 * Typed list of LeadFieldInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class LeadFieldInformationCollection : VerticalPlatform.Core.Collections.Collection<LeadFieldInformation>
	{
	}
}
