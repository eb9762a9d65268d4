/*
 * Typed list of EmailInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class EmailInformationCollection : VerticalPlatform.Core.Collections.Collection<EmailInformation>
	{
	}
}
