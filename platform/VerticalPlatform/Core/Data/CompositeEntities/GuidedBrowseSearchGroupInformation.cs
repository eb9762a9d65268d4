/*
 * Wraps one GuidedBrowseSearchGroup entity so it can be held in typed collections.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class GuidedBrowseSearchGroupInformation
	{
		public GuidedBrowseSearchGroup GuidedBrowseSearchGroup { get; set; }
	}
}
