using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class FixedGuidedBrowseInformation
	{
		public FixedGuidedBrowse FixedGuidedBrowse { get; set; }
		public Category Category { get; set; }
		public GuidedBrowseSearchGroupInformationCollection GuidedBrowseSearchGroups { get; } = new GuidedBrowseSearchGroupInformationCollection();
		public ContentParameterCollection ContentParameters { get; } = new ContentParameterCollection();
	}
}
