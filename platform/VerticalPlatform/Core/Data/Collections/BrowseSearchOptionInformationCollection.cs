/*
 * Typed list of BrowseSearchOptionInformation items; it adds nothing to the List-based Collection
 * base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class BrowseSearchOptionInformationCollection : VerticalPlatform.Core.Collections.Collection<BrowseSearchOptionInformation>
	{
	}
}
