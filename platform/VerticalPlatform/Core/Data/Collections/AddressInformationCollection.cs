/*
 * Typed list of AddressInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class AddressInformationCollection : VerticalPlatform.Core.Collections.Collection<AddressInformation>
	{
	}
}
