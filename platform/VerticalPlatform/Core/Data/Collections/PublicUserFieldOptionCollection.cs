/*
 * Typed list of PublicUserFieldOption entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class PublicUserFieldOptionCollection : VerticalPlatform.Core.Collections.Collection<PublicUserFieldOption>
	{
	}
}
