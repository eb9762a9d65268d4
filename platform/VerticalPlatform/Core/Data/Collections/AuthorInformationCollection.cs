/*
 * Typed list of AuthorInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class AuthorInformationCollection : VerticalPlatform.Core.Collections.Collection<AuthorInformation>
	{
	}
}
