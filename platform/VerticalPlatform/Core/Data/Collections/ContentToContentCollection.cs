/*
 * Typed list of ContentToContent entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentToContentCollection : VerticalPlatform.Core.Collections.Collection<ContentToContent>
	{
	}
}
