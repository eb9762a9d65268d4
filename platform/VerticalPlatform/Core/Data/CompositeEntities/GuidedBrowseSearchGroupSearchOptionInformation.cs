using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A guided browse search group with its options.</summary>
	public class GuidedBrowseSearchGroupSearchOptionInformation
	{
		public GuidedBrowseSearchGroup GuidedBrowseSearchGroup { get; set; }
		public SearchOptionCollection SearchOptions { get; set; }
	}
}
