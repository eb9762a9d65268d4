/*
 * Typed list of PrebuiltGuidedBrowse items; it adds no members to Collection.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class PrebuiltGuidedBrowseCollection : VerticalPlatform.Core.Collections.Collection<PrebuiltGuidedBrowse>
	{
	}
}
