/*
 * Typed list of ContactInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContactInformationCollection : VerticalPlatform.Core.Collections.Collection<ContactInformation>
	{
	}
}
