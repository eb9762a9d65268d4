using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

namespace VerticalPlatform.Core.Helpers
{
	/// <summary>Levels, options and option combinations of guided browses.</summary>
	public static class GuidedBrowseHelper
	{
		/// <summary>The groups by navigation level, then by their order.</summary>
		public static IEnumerable<GuidedBrowseSearchGroup> OrderGuidedBrowseSearchGroupsByNavigationLevel(IEnumerable<GuidedBrowseSearchGroup> guidedBrowseSearchGroups)
		{
			return guidedBrowseSearchGroups.OrderBy(g => g.NavigationLevel).ThenBy(g => g.SortOrder).ThenBy(g => g.Id);
		}

		/// <summary>The group's enabled options: all of its search group's, or only those linked to it, by name.</summary>
		public static SearchOptionCollection GetSearchOptions(GuidedBrowseSearchGroup guidedBrowseSearchGroup)
		{
			var service = new SearchCategoryService();
			IEnumerable<SearchOption> options = service.GetSearchOptionsBySearchGroupId(guidedBrowseSearchGroup.SearchGroupId).Where(o => o.Enabled);
			if (!guidedBrowseSearchGroup.IncludeAllOptions)
			{
				var linked = new HashSet<int>(service.GetGuidedBrowseSearchGroupSearchOptionsByGuidedBrowseSearchGroupId(guidedBrowseSearchGroup.Id).Select(o => o.SearchOptionId));
				options = options.Where(o => linked.Contains(o.Id));
			}

			var collection = new SearchOptionCollection();
			collection.AddRange(options.OrderBy(o => o.Name));
			return collection;
		}

		/// <summary>Each group with its options (GetSearchOptions), in the groups' order.</summary>
		public static List<GuidedBrowseSearchGroupSearchOptionInformation> GetSearchOptions(GuidedBrowseSearchGroupCollection guidedBrowseSearchGroups)
		{
			return guidedBrowseSearchGroups.Select(g => new GuidedBrowseSearchGroupSearchOptionInformation { GuidedBrowseSearchGroup = g, SearchOptions = GetSearchOptions(g) }).ToList();
		}

		/// <summary>Every combination extended by each of the options (the options alone when there are no combinations yet).</summary>
		public static List<SearchOptionCollection> BuildSearchOptionsPermutations(List<SearchOptionCollection> permutations, SearchOptionCollection searchOptions)
		{
			var result = new List<SearchOptionCollection>();
			foreach (SearchOption option in searchOptions)
			{
				if (permutations.Count == 0)
				{
					result.Add(new SearchOptionCollection { option });
				}

				foreach (SearchOptionCollection permutation in permutations)
				{
					var extended = new SearchOptionCollection();
					extended.AddRange(permutation);
					extended.Add(option);
					result.Add(extended);
				}
			}

			return result;
		}
	}
}
