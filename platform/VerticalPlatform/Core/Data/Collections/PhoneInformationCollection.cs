/*
 * Typed list of PhoneInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class PhoneInformationCollection : VerticalPlatform.Core.Collections.Collection<PhoneInformation>
	{
	}
}
