/*
 * Decides whether products exist for a set of search options in a fixed guided browse by matching
 * text against option permutations that the constructor loads once. Each permutation string gets a
 * leading comma and is searched for the selected ids written as comma-joined text with a trailing
 * comma. The single-option check builds the same pattern for one id. The instance reports empty
 * when the guided browse has no permutations.
 */
#region using directives

using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Processing.Search;
using VerticalPlatform.Core.Business;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Parameters;
using VerticalPlatform.Core.Data.Entities.Parameters;

#endregion

namespace ObmeMex.Modules.GuidedBrowse
{
    /// <summary>
    /// Represents a static fixed<see cref="VerticalPlatform.Core.Data.Entities.GuidedBrowse"/> 
    /// with a <see cref="VerticalPlatform.Core.Data.Entities.GuidedBrowseSearchGroup"/>.
    /// </summary>
    public class StaticFixedGuidedBrowse : FixedGuidedBrowseDisplay
    {
        private SearchCategoryService _searchCategoryService =
            ServiceFactory.CreateService<SearchCategoryService>();

        /// <summary>
        /// Loaded once in the constructor. Every ProductsExist check reads this collection and
        /// makes no further service calls.
        /// </summary>
        private FixedGuidedBrowsePermutationCollection _optionPermutations;
        private bool _isEmpty;

        #region common properties

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #endregion

        public StaticFixedGuidedBrowse(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
            : base(fixedGuidedBrowseInfo)
        {
            _optionPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutationsByfixedGuidedBrowseId(
                fixedGuidedBrowseInfo.FixedGuidedBrowse.Id);

            if (_optionPermutations.Count == 0)
            {
                // No permutations means no selection can have products.
                _isEmpty = true;
            }
        }

        #region ProductsExist methods

        public override bool ProductsExist(List<int> searchOptionIds)
        {
            bool productsExist = false;
            // The joined ids plus a trailing comma are searched as one substring, so the ids match
            // only as that exact run of text within a permutation.
            string searchOptionIdString = StringHelper.GetCommaSeparatedString(searchOptionIds) + ",";

            // The leading comma added to each permutation lets its first entry match. For example,
            // "3,8,12," becomes ",3,8,12,", which contains ",3,8,".
            if (_optionPermutations.Where(o => ("," + o.SearchOptionPermutation).Contains(
                "," + searchOptionIdString)).FirstOrDefault() != null)
            {
                productsExist = true;
            }

            return productsExist;
        }

        public override bool ProductsExistForPrimaryLevelSearchOption(int searchOptionId)
        {
            bool productsExist = false;

            // The trailing comma stops a prefix match at the end: option 5 searches "5," and does
            // not match "56,". A leading comma likewise stops a match inside a longer id such as "15,".
            if (_optionPermutations.Where(o => ("," + o.SearchOptionPermutation).Contains(
                "," + searchOptionId.ToString(CultureInfo.InvariantCulture) + ",")).FirstOrDefault() != null)
            {
                productsExist = true;
            }

            return productsExist;
        }

        public override bool ProductsExistForPrimaryLevelSearchOptions(List<int> searchOptionIdList)
        {
            // The list case uses the same substring rule as ProductsExist.
            return ProductsExist(searchOptionIdList);
        }

        #endregion
    }
}
