/*
 * Typed list of GuidedBrowseSearchGroup entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class GuidedBrowseSearchGroupCollection : VerticalPlatform.Core.Collections.Collection<GuidedBrowseSearchGroup>
	{
	}
}
