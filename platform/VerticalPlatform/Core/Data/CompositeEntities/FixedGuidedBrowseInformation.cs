using System.Linq;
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
		/// <summary>The browse's own fixed URL (ContentType FixedGuidedBrowse); null when it has none.</summary>
		public FixedUrl FixedUrl { get; set; }

		/// <summary>The groups of the first navigation level.</summary>
		public GuidedBrowseSearchGroupInformationCollection PrimarySearchGroups { get { return AtLevel(NavigationLevel.First); } }

		/// <summary>The groups of the second navigation level.</summary>
		public GuidedBrowseSearchGroupInformationCollection SecondarySearchGroups { get { return AtLevel(NavigationLevel.Second); } }

		/// <summary>The groups below the index's levels (the third, browsed on the jump page).</summary>
		public GuidedBrowseSearchGroupInformationCollection NoneSearchGroups { get { return AtLevel(NavigationLevel.Third); } }

		/// <summary>The first group listed by an alphabetical index; null when there is none.</summary>
		public GuidedBrowseSearchGroupInformation AlphabeticalSearchGroup
		{
			get { return GuidedBrowseSearchGroups.FirstOrDefault(g => g.GuidedBrowseSearchGroup.ListType == ListType.Alphabetical); }
		}

		private GuidedBrowseSearchGroupInformationCollection AtLevel(NavigationLevel level)
		{
			var groups = new GuidedBrowseSearchGroupInformationCollection();
			groups.AddRange(GuidedBrowseSearchGroups.Where(g => g.GuidedBrowseSearchGroup.NavigationLevel == level));
			return groups;
		}
	}
}
