/*
 * Typed list of Author entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class AuthorCollection : VerticalPlatform.Core.Collections.Collection<Author>
	{
	}
}
