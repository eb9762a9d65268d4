/*
 * Typed list of FixedGuidedBrowsePermutation items; it adds nothing to the List-based Collection
 * base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FixedGuidedBrowsePermutationCollection : VerticalPlatform.Core.Collections.Collection<FixedGuidedBrowsePermutation>
	{
	}
}
