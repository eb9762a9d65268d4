/*
 * Typed list of FixedUrl entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FixedUrlCollection : VerticalPlatform.Core.Collections.Collection<FixedUrl>
	{
	}
}
