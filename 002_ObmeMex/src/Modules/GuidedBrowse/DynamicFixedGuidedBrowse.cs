/*
 * Enumerates every combination of search options across the dropdown search groups of a fixed
 * guided browse, ordered by navigation level, and stores each as a comma-terminated id string.
 * Product checks then query the search category service once when the selection covers every
 * level, or else try each stored combination that contains the selection. The list is filled once
 * in the constructor and only read afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;

namespace ObmeMex.Modules.GuidedBrowse
{
    public class DynamicFixedGuidedBrowse : FixedGuidedBrowseDisplay
    {
        private bool _isEmpty = false;
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private List<string> _searchOptionPermutations = new List<string>();

        public DynamicFixedGuidedBrowse(FixedGuidedBrowseInformation fixedGuidedBrowseInfo) : base(fixedGuidedBrowseInfo)
        {
            BuildSearchOptionPermutations();

            // A browse with no combinations reports itself empty.
            if (_searchOptionPermutations.Count == 0)
                _isEmpty = true;
        }

        private void BuildSearchOptionPermutations()
        {
            List<SearchOptionCollection> _permutations = new List<SearchOptionCollection>();

            foreach (GuidedBrowseSearchGroup gbsg in GuidedBrowseHelper.OrderGuidedBrowseSearchGroupsByNavigationLevel(FixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(g => g.GuidedBrowseSearchGroup.ListType == ListType.Dropdown).Select(g => g.GuidedBrowseSearchGroup)))
            {
                SearchOptionCollection _so = GuidedBrowseHelper.GetSearchOptions(gbsg);

                // The accumulated combinations are replaced each pass, so they grow one navigation
                // level per dropdown group.
                _permutations = GuidedBrowseHelper.BuildSearchOptionsPermutations(_permutations, _so);
            }

            foreach (SearchOptionCollection soc in _permutations)
                _searchOptionPermutations.Add(StringHelper.GetCommaSeparatedString(soc, s => s.Id) + ",");
        }

        public override bool ProductsExist(List<int> searchOptionIds)
        {
            bool _productCount = false;
            string searchOptionIdString = StringHelper.GetCommaSeparatedString(searchOptionIds) + ",";
            // Prefixing both strings with a comma matches whole ids as a contiguous run, e.g.
            // selection [7] gives ",7," which matches ",3,7,9," but [3,9] gives ",3,9," which does
            // not.
            List<string> _searchOptionPermutationsWithSearchOptionStrings = _searchOptionPermutations.Where(s => ("," + s).Contains("," + searchOptionIdString)).ToList();

            // For "3,7,9," Split yields four parts, so the depth is 3.
            int _numberOfLevels = _searchOptionPermutations.First().Split(',').Count() - 1;

            if (_numberOfLevels == searchOptionIds.Count)
            {
                _productCount = _searchCategoryService.GetProductCountBySearchOptionIdsAndCategoryId(FixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, searchOptionIdString, searchOptionIds.Count);
            }
            else
            {
                // Each candidate is checked at full depth, stopping at the first that has
                // products.
                foreach (string s in _searchOptionPermutationsWithSearchOptionStrings)
                {
                    if (_searchCategoryService.GetProductCountBySearchOptionIdsAndCategoryId(FixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, s, _numberOfLevels))
                    {
                        _productCount = true;
                        break;
                    }
                }
            }

            return _productCount;
        }

        public override bool ProductsExistForPrimaryLevelSearchOption(int searchOptionId)
        {
            return ProductsExist(new List<int> { searchOptionId });
        }

        public override bool ProductsExistForPrimaryLevelSearchOptions(List<int> searchOptionIdList)
        {
            return ProductsExist(searchOptionIdList);
        }
    }
}
