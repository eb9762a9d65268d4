/*
 * Builds an HTML index of fixed guided browses for the category named by the "catid" query string,
 * and writes the markup into one literal. OnInit loads the browse definitions listed in that
 * category's FixedGuidedBrowseIndex parameter and reads the inconsistency setting. OnLoad then
 * renders each browse as a ul list: first a header, then either primary-level option combinations
 * with nested secondary lists, or only the secondary level, then a footer. The display object for
 * the browse being rendered sits in a field that the product-existence checks read. The last
 * rendered category feeds GetContentMetadata.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;

namespace ObmeMex.Modules.GuidedBrowse
{
    /// <summary>
    /// Page module that also supplies content metadata. Most of its state is filled during OnInit
    /// and OnLoad, so it is only meaningful after those events.
    /// </summary>
    public class FixedGuidedBrowseIndex : ModuleBase, IContentMetadataProvider
    {
        /// <summary>
        /// Each module instance gets its own service instances from the factory.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// Browse definitions in the order their ids appear in the category parameter. Entries may
        /// be null when a lookup returns nothing, and the render loop skips those.
        /// </summary>
        private FixedGuidedBrowseInformationCollection _fixedGuidedBrowseInfo = new FixedGuidedBrowseInformationCollection();
        /// <summary>
        /// Display for the browse currently being rendered. It is reassigned per browse, and the
        /// product-existence checks in the primary and option-list renderers read it, so it must be
        /// set before those renderers run.
        /// </summary>
        private FixedGuidedBrowseDisplay _fixedGuidedBrowseDisplay;
        /// <summary>
        /// Category of the last browse that produced output. It stays null when nothing renders,
        /// which makes GetContentMetadata return null.
        /// </summary>
        private Category _category;

        protected Literal ltlFixedGuidedBrowseIndex;

        /// <summary>
        /// Starts false, but every render pass resets it to true and clears it only when at least
        /// one browse produces output.
        /// </summary>
        private bool _isEmpty = false;
        public override bool IsEmpty { get { return _isEmpty; } }

        /// <summary>
        /// determines if the FixedGuidedBrowse index should show inconsistent FGBs
        /// </summary>
        private bool _displayInconsistent;

        /// <summary>
        /// Both steps run in OnInit so the browse list and setting are ready before OnLoad renders.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            PopulateEntitiesFromQueryString();

            PopulateModuleSettings();
        }

        /// <summary>
        /// Times the render and dependent-module update, and logs the elapsed milliseconds under
        /// "Load".
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            base.OnLoad(e);

            RenderFixedGuidedBrowseIndex();

            // Runs after rendering, so dependent modules see the final IsEmpty and literal text.
            UpdateDependentModules();

            stopWatch.Stop();
            LogTime((int)stopWatch.ElapsedMilliseconds, "Load", null);
        }

        /// <summary>
        /// Starts from an empty literal and IsEmpty set to true. A browse is shown only when it is
        /// enabled, has groups, and is either dynamic, marked clean, or allowed by the
        /// DisplayInconsistentFixedGuidedBrowses setting. Its display must also report content.
        /// </summary>
        private void RenderFixedGuidedBrowseIndex()
        {
            _isEmpty = true;
            ltlFixedGuidedBrowseIndex.Text = string.Empty;

            //render a FixedGuidedBrowse for each FixedGuidedBrowse in the FixedGuidedBrowseInformationCollection
            foreach (FixedGuidedBrowseInformation fixedGuidedBrowseInfo
                         in _fixedGuidedBrowseInfo)
            {
                //only render a FixedGuidedBrowse object if it exists and is 'Enabled' and has groups;
                if (fixedGuidedBrowseInfo != null && fixedGuidedBrowseInfo.FixedGuidedBrowse.Enabled && fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                {
                    bool indexEmpty = false;

                    bool displayFixedGuidedBrowse = true;

                    // A static browse that is not clean is hidden unless the module setting allows
                    // inconsistent browses; dynamic browses skip this check.
                    if (!fixedGuidedBrowseInfo.FixedGuidedBrowse.IsDynamic && !_displayInconsistent && !fixedGuidedBrowseInfo.FixedGuidedBrowse.IsClean)
                    {
                        displayFixedGuidedBrowse = false;
                    }

                    if (displayFixedGuidedBrowse)
                    {
                        // Stored in the shared field rather than a local, because the navigation
                        // renderers below query it for product existence.
                        _fixedGuidedBrowseDisplay = FixedGuidedBrowseFactory.GetFixedGuidedBrowseDisplay(fixedGuidedBrowseInfo);

                        indexEmpty = _fixedGuidedBrowseDisplay.IsEmpty;
                    }
                    else
                    {
                        indexEmpty = true;
                    }

                    if (!indexEmpty)
                    {
                        _isEmpty = false;
                        // Overwritten for every browse that renders, so the last one with output
                        // decides the metadata category.
                        _category = fixedGuidedBrowseInfo.Category;

                        using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                        {
                            using (HtmlTextWriter tw = new HtmlTextWriter(stringWriter))
                            {
                                // The header opens the outer ul that RenderListFooter closes, so
                                // the two must stay paired around the level renderers.
                                RenderListHeader(tw, fixedGuidedBrowseInfo);

                                if (PrimaryLevelExists(fixedGuidedBrowseInfo))
                                {
                                    RenderPrimaryNavigationLevel(tw, fixedGuidedBrowseInfo);
                                }
                                else
                                {
                                    // Without a primary level the secondary items go straight into
                                    // the header's ul, and null options mean no prior selection.
                                    RenderSecondaryNavigationLevel(tw, null, fixedGuidedBrowseInfo);
                                }

                                RenderListFooter(tw);

                                // The literal is appended inside the loop, so each index that
                                // renders adds to the text set by the previous one.
                                ltlFixedGuidedBrowseIndex.Text += stringWriter.ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each primary-index group's options are folded one group at a time into a running list of
        /// option combinations, starting from an empty list. One li is written per combination that
        /// has products. It holds a first-level link plus that combination's secondary list.
        /// </summary>
        private void RenderPrimaryNavigationLevel(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            GuidedBrowseSearchGroupInformationCollection firstLevelGrouping = GetPrimaryGuidedBrowseSearchGroup(fixedGuidedBrowseInfo);
            if (firstLevelGrouping.Count > 0)
            {
                //get the combinations of searchoptions
                List<SearchOptionCollection> searchOptionGroupings = new List<SearchOptionCollection>();
                GuidedBrowseSearchGroupCollection guidedBrowseSearchGroups = new GuidedBrowseSearchGroupCollection();

                foreach (GuidedBrowseSearchGroup guidedBrowseSearchGroup in firstLevelGrouping.Select(sgi => sgi.GuidedBrowseSearchGroup))
                {
                    guidedBrowseSearchGroups.Add(guidedBrowseSearchGroup);
                }


                foreach (GuidedBrowseSearchGroupSearchOptionInformation gbsgSoInfo in GuidedBrowseHelper.GetSearchOptions(guidedBrowseSearchGroups))
                {
                    searchOptionGroupings = GuidedBrowseHelper.BuildSearchOptionsPermutations(searchOptionGroupings, gbsgSoInfo.SearchOptions);
                }

                foreach (SearchOptionCollection searchOptions in searchOptionGroupings)
                {
                    // Combinations with no products at the primary level are dropped entirely,
                    // including their secondary lists.
                    if (_fixedGuidedBrowseDisplay.ProductsExistForPrimaryLevelSearchOptions(searchOptions.Select(x=>x.Id).ToList()))
                    {
                        string link = string.Empty;
                        string title = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                        // When deeper levels follow, the link goes to the browse page for the
                        // chosen primary options. Otherwise the combination is already final and
                        // links straight to the product matrix.
                        if (GetSeacondaryGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).Count > 0 || GetJumpPageGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).Count > 0)
                        {
                            link = BuildPrimaryOptionLink(searchOptions, fixedGuidedBrowseInfo);
                        }
                        else
                        {
                            link = BuildMatrixLink(fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, searchOptions);
                        }

                        RenderFirstLevelFGBLink(htmlWriter, title, link, fixedGuidedBrowseInfo);

                        // Writes the secondary list inside the still-open li, so it nests under
                        // its primary link.
                        RenderSecondaryNavigationLevel(htmlWriter, searchOptions, fixedGuidedBrowseInfo);

                        htmlWriter.RenderEndTag();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which groups form the second level. Secondary-index groups come first; jump-page
        /// groups are used only when there is no primary level. With a primary level and no
        /// secondary groups nothing is written. The first chosen group's ListType picks the
        /// renderer.
        /// </summary>
        private void RenderSecondaryNavigationLevel(HtmlTextWriter htmlWriter, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            List<GuidedBrowseSearchGroupInformation> secondaryLevelGrouping = GetSeacondaryGuidedBrowseSearchGroups(fixedGuidedBrowseInfo);
            GuidedBrowseSearchGroupInformation searchGroupInfo = secondaryLevelGrouping.FirstOrDefault();

            if (searchGroupInfo == null)
            {
                if (!PrimaryLevelExists(fixedGuidedBrowseInfo))
                {
                    secondaryLevelGrouping = GetJumpPageGuidedBrowseSearchGroups(fixedGuidedBrowseInfo);
                    searchGroupInfo = secondaryLevelGrouping.FirstOrDefault();
                }
                else
                {
                    return;
                }
            }

            // With a primary level the list nests in its own ul inside the primary li; without
            // one, items go straight into the header's ul.
            if (PrimaryLevelExists(fixedGuidedBrowseInfo))
            {
                //don't add an extra <ul> if there was no primary level, because it's already there from the Header.
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            }

            // Only the first group's type is checked. The option-list renderer gets every chosen
            // group, but the alphabetical renderer uses only the first.
            switch (searchGroupInfo.GuidedBrowseSearchGroup.ListType)
            {
                case ListType.OptionList:
                    // Option lists combine all secondary groups with the primary options, so each
                    // item is a full or partial filter.
                    RenderSearchOptionList(htmlWriter, secondaryLevelGrouping, searchOptions, fixedGuidedBrowseInfo);
                    break;
                case ListType.AlphabeticalIndex:
                    // An alphabetical index lists entries from the first group only.
                    RenderAlphabeticalIndex(htmlWriter, searchGroupInfo, searchOptions, fixedGuidedBrowseInfo);
                    break;
                default:
                    break;
            }

            // Closes the ul only when one was opened above, keeping tags balanced.
            if (PrimaryLevelExists(fixedGuidedBrowseInfo))
            {
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Opens the outer ul with class fgbList. With no primary level it may add an "All" entry
        /// that takes the primary level's place, named after the first secondary group, or the
        /// first jump-page group when there is none.
        /// </summary>
        private void RenderListHeader(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fgbList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            //add an 'all' link to the top of the list for Search Options.
            //this is replacing the Primary level, so only do this if none exists.
            if (!PrimaryLevelExists(fixedGuidedBrowseInfo))
            {
                GuidedBrowseSearchGroupInformation gbsgInfo = GetSeacondaryGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).FirstOrDefault();
                if (gbsgInfo == null)
                {
                    gbsgInfo = GetJumpPageGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).FirstOrDefault();
                }
                //build label for All link
                StringBuilder allLinkTitle = new StringBuilder();
                string link = string.Empty;

                // The title reads "All" plus a space and the group name, e.g. "All Materials" for
                // a group named Materials.
                allLinkTitle.Append("All");
                allLinkTitle.Append(" ");
                if (gbsgInfo != null)
                {
                    allLinkTitle.Append(gbsgInfo.GuidedBrowseSearchGroup.Name);
                }


                // Option-list groups get no "All" entry; the other list types get one linking to
                // the "all" index selection.
                if (gbsgInfo.GuidedBrowseSearchGroup.ListType != ListType.OptionList)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    link = BuildAlphabeticalIndexLink("all", null, fixedGuidedBrowseInfo);
                    RenderAnchorTag(htmlWriter, allLinkTitle.ToString(), link, string.Empty);
                    htmlWriter.RenderEndTag();
                }
            }

        }

        /// <summary>
        /// Writes one li per entry the service returns for the group's alphabetical index. Each
        /// entry is turned into an unsaved option with that name and group, plus any previously
        /// chosen options, only to build the title. The link carries just the entry's first letter.
        /// </summary>
        private void RenderAlphabeticalIndex(HtmlTextWriter htmlWriter, GuidedBrowseSearchGroupInformation secondarySearchGroup, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            foreach (string alphaOption in _searchCategoryService.GetFixedGuidedBrowseAlphabeticalSearchOptionsIndex(secondarySearchGroup.GuidedBrowseSearchGroup.Id))
            {
                //add the option for the current SearchGroup in question to the list of previously selected options
                SearchOptionCollection tmpSearchOptions = new SearchOptionCollection();
                // The option has no id of its own. It is built only so
                // BuildFixedGuidedBrowseLinkTitle can include the entry's name.
                SearchOption so = new SearchOption();
                so.Name = alphaOption;
                so.SearchGroupId = secondarySearchGroup.GuidedBrowseSearchGroup.SearchGroupId;

                tmpSearchOptions.Add(so);

                if (searchOptions != null && searchOptions.Any())
                {
                    tmpSearchOptions.AddRange(searchOptions);
                }

                string title = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, tmpSearchOptions, false);                    
                // Entry "brass" becomes index letter "B"; the invariant culture keeps the
                // upper-casing the same for every page culture.
                string alphaIndex = alphaOption.Substring(0, 1).ToUpper(CultureInfo.InvariantCulture);

                // The link takes the primary options, not tmpSearchOptions, so the synthetic
                // option never enters the URL.
                string link = BuildAlphabeticalIndexLink(alphaIndex, searchOptions, fixedGuidedBrowseInfo);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                RenderAnchorTag(htmlWriter, title, link, string.Empty);

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Reads the boundary options for segments of the browse's SegmentSize and treats them as
        /// start/end pairs. For boundaries [Aa, Fz, Ga, Mz] it writes "Aa - Fz" as segment 0 and
        /// "Ga - Mz" as segment 1.
        /// </summary>
        private void RenderSegmentIndex(HtmlTextWriter htmlWriter, GuidedBrowseSearchGroupInformation secondarySearchGroup, SearchOptionCollection primarySearchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            SearchOptionCollection segmentBoundaries = _searchCategoryService.GetFixedGuidedBrowseSegmentBoundarySearchOptions(secondarySearchGroup.GuidedBrowseSearchGroup.Id, fixedGuidedBrowseInfo.FixedGuidedBrowse.SegmentSize.Value);

            for (int i = 0; i < segmentBoundaries.Count; i += 2)
            {
                SearchOptionCollection tmpSearchOptions = new SearchOptionCollection();
                SearchOption so = new SearchOption();
                // Joins the pair's names as "start - end" for the title; the option has no id.
                so.Name = segmentBoundaries[i].Name + " - " + segmentBoundaries[i + 1].Name;
                so.SearchGroupId = secondarySearchGroup.GuidedBrowseSearchGroup.SearchGroupId;
                tmpSearchOptions.Add(so);

                if (primarySearchOptions != null && primarySearchOptions.Any())
                {
                    tmpSearchOptions.AddRange(primarySearchOptions);
                }

                // i / 2 turns the pair's start position into its segment number: position 0 is
                // segment 0, position 2 is segment 1.
                string link = BuildSegmentIndexLink(i / 2, segmentBoundaries, fixedGuidedBrowseInfo);

                string title = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, tmpSearchOptions, true);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                RenderAnchorTag(htmlWriter, title, link, string.Empty);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Starts the combination list with the primary options as one seed entry when there are
        /// any, then folds in each given group's options. Combinations with no products are
        /// skipped, and the rest become list items.
        /// </summary>
        private void RenderSearchOptionList(HtmlTextWriter htmlWriter, List<GuidedBrowseSearchGroupInformation> secondarySearchGroupList, SearchOptionCollection primarySearchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            List<SearchOptionCollection> searchOptionPermutations = new List<SearchOptionCollection>();
            if (primarySearchOptions != null && primarySearchOptions.Any())
            {
                searchOptionPermutations.Add(primarySearchOptions);
            }

            foreach (GuidedBrowseSearchGroupInformation gbsgInfo in secondarySearchGroupList)
            {
                SearchOptionCollection soc = GuidedBrowseHelper.GetSearchOptions(gbsgInfo.GuidedBrowseSearchGroup);
                searchOptionPermutations = GuidedBrowseHelper.BuildSearchOptionsPermutations(searchOptionPermutations, soc);
            }

            foreach (SearchOptionCollection searchOption in searchOptionPermutations)
            {
                List<int> soids = searchOption.Select(s => s.Id).ToList();
                // Uses the display's general ProductsExist check rather than the primary-level
                // one, because these combinations may include secondary options.
                if (_fixedGuidedBrowseDisplay.ProductsExist(soids))
                {
                    RenderSearchOptionListItem(htmlWriter, searchOption, fixedGuidedBrowseInfo);
                }
            }
        }

        /// <summary>
        /// Writes one li whose target depends on how many groups the combination fills.
        /// </summary>
        private void RenderSearchOptionListItem(HtmlTextWriter htmlWriter, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            string title = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);
            string link = string.Empty;
            // When the combination has one option for every group in the browse, e.g. 3 options
            // and 3 groups, it is final and links to the matrix; a partial one such as 2 of 3 goes
            // to the jump page.
            if (searchOptions.Count == fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Count)
            {
                link = BuildMatrixLink(fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, searchOptions);
            }
            else
            {
                link = BuildOptionListJumpPageLink(searchOptions, fixedGuidedBrowseInfo);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderAnchorTag(htmlWriter, title, link, string.Empty);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Closes the ul opened by RenderListHeader.
        /// </summary>
        private void RenderListFooter(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds a "seg" URL for the browse, with "0" and the segment number as the next parts,
        /// and the ids of the passed options as the selection string.
        /// </summary>
        private string BuildSegmentIndexLink(Int32 segmentIndex, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            VerticalPlatform.Core.Data.Entities.FixedGuidedBrowse fixedGuidedBrowse = fixedGuidedBrowseInfo.FixedGuidedBrowse;
            List<Int32> soids = new List<Int32>();
            if (searchOptions != null && searchOptions.Any())
            {
                soids.AddRange(searchOptions.Select(so => so.Id));
            }

            return UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowse.Id, "seg", "0", segmentIndex.ToString(CultureInfo.InvariantCulture), UrlHelper.GenerateSelectedOptionsString(soids));
        }

        /// <summary>
        /// Prefers a matching regular guided browse, whose URL is rooted at the site's
        /// BrowseCategory page. Otherwise it falls back to the fixed browse URL. indexSelection is
        /// a letter or "all", and the option count is sent as the primaryOptionList part.
        /// </summary>
        private string BuildAlphabeticalIndexLink(string indexSelection, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            string link = string.Empty;
            // Looked up before knowing whether a matching guided browse exists, since only that
            // branch uses the page URL.
            VerticalPlatform.Core.Data.Entities.Page viewCategoryPage = _siteService.GetPage(SiteId, "BrowseCategory");
            string viewCategoryPageUrl = GenerateNavigateUrl(ContentType.Page, viewCategoryPage.Id);

            List<Int32> soids = new List<Int32>();
            if (searchOptions != null)
            {
                soids.AddRange(searchOptions.Select(so => so.Id));
            }

            GuidedBrowseInformation guidedBrowseInfo = GetMatchingGuidedBrowse(fixedGuidedBrowseInfo);
            if (guidedBrowseInfo != null)
            {
                VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse = guidedBrowseInfo.GuidedBrowse;

                string categoryGroup = "0";

                // The count of chosen options, e.g. "2" for two primary options, is passed as the
                // primaryOptionList value.
                string primaryOptionList = soids.Count.ToString(CultureInfo.InvariantCulture);

                // The "all" check ignores case. An "all" link drops the option list, category
                // group and selection, since it covers every entry.
                if (indexSelection.ToLowerInvariant() == "all")
                {
                    link = UrlHelper.GetGuidedBrowseUrl(viewCategoryPageUrl, guidedBrowse.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.CategoryId.ToString(CultureInfo.InvariantCulture), indexSelection, null, null, null);
                }
                else
                {
                    link = UrlHelper.GetGuidedBrowseUrl(viewCategoryPageUrl, guidedBrowse.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.CategoryId.ToString(CultureInfo.InvariantCulture), indexSelection, primaryOptionList, categoryGroup, UrlHelper.GenerateSelectedOptionsString(soids));
                }
            }
            else
            {
                //no GB matches the FGB, so use the Fixed Guided Browse URL format
                VerticalPlatform.Core.Data.Entities.FixedGuidedBrowse fixedGuidedBrowse = fixedGuidedBrowseInfo.FixedGuidedBrowse;

                // Both parts stay empty when there are no chosen options; with options they become
                // "0" and the count, matching the guided browse branch.
                string categoryGroup = string.Empty;
                string primaryOptionList = string.Empty;
                if (soids.Count > 0)
                {
                    categoryGroup = "0";
                    primaryOptionList = soids.Count.ToString(CultureInfo.InvariantCulture);
                }

                link = UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowse.Id, indexSelection, primaryOptionList, categoryGroup, UrlHelper.GenerateSelectedOptionsString(soids));
            }

            return link;
        }

        /// <summary>
        /// A regular guided browse on the same category matches when all of these hold: the first
        /// secondary group (or first jump-page group) is alphabetical, and the guided browse starts
        /// by alphabetical index. It must have the same non-zero group count, its first group must
        /// use that same search group, and it must contain every search group of the fixed browse.
        /// The first match wins; otherwise null.
        /// </summary>
        private GuidedBrowseInformation GetMatchingGuidedBrowse(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            //a GuidedBrowse is canidate to use on the fixed guided browse if it has the same number of groups
            //the format of the groups is the same
            //the content is the same.
            GuidedBrowseInformation guidedBrowseInfo = null;

            GuidedBrowseSearchGroupInformation firstSecondarySearchGroup = GetSeacondaryGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).FirstOrDefault();
            if (firstSecondarySearchGroup == null)
            {
                firstSecondarySearchGroup = GetJumpPageGuidedBrowseSearchGroups(fixedGuidedBrowseInfo).FirstOrDefault();
            }
            // With neither secondary nor jump-page groups no comparison is possible, so null is
            // returned.
            if (firstSecondarySearchGroup != null)
            {
                foreach (GuidedBrowseInformation gbFound in _searchCategoryService.GetGuidedBrowseInformation(fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId))
                {
                    if (firstSecondarySearchGroup.GuidedBrowseSearchGroup.ListType == ListType.AlphabeticalIndex 
                        && gbFound.GuidedBrowse.StartingMethod == GuidedBrowseStartingMethod.ByAlphabeticalIndex 
                        && gbFound.GuidedBrowseSearchGroups.Count > 0 && gbFound.GuidedBrowseSearchGroups.Count == fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Count 
                        && gbFound.GuidedBrowseSearchGroups[0].GuidedBrowseSearchGroup.SearchGroupId == firstSecondarySearchGroup.GuidedBrowseSearchGroup.SearchGroupId)
                    {
                        bool matches = true;
                        // Every search group of the fixed browse must appear in the candidate; one
                        // missing group rejects it. With equal counts, this means both use the
                        // same set of search groups.
                        foreach (GuidedBrowseSearchGroupInformation fixedSearchGroups in fixedGuidedBrowseInfo.GuidedBrowseSearchGroups)
                        {
                            if (gbFound.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == fixedSearchGroups.GuidedBrowseSearchGroup.SearchGroupId) == null)
                            {
                                matches = false;
                                break;
                            }
                        }

                        if (matches)
                        {
                            guidedBrowseInfo = gbFound;
                            break;
                        }
                    }
                }
            }
            return guidedBrowseInfo;
        }
        /// <summary>
        /// Produces a url with for a matrix that contains the passed in search options
        /// </summary>
        /// <param name="categoryId">the categoryId that the matrix should use</param>
        /// <param name="searchOptions"> the list of SearchOptions that should be displayed on the matrix</param>
        private string BuildMatrixLink(Int32 categoryId, SearchOptionCollection searchOptions)
        {
            List<Int32> soids = searchOptions.Select(s => s.Id).ToList();
            Category category = _categoryService.GetById(categoryId);
            FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, categoryId);

            string url = fixedUrl.Url;
            if (searchOptions.Count > 0)
            {
                url = "/pfu/" + fixedUrl.Id + "/" + "soids" + "/" + UrlHelper.GenerateSelectedOptionsString(soids) + "/" + UrlHelper.RemoveSpecialCharacters(category.Name) + "/" + UrlHelper.GenerateSelectedOptionNamesString(soids);
            }
            return url;
        }

        /// <summary>
        /// Builds a jump-page URL under index "A". The count less one goes in the third part, so
        /// two options give "1", followed by "0" and the selected ids.
        /// </summary>
        private string BuildOptionListJumpPageLink(SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            VerticalPlatform.Core.Data.Entities.FixedGuidedBrowse fixedGuidedBrowse = fixedGuidedBrowseInfo.FixedGuidedBrowse;

            List<Int32> soids = searchOptions.Select(o => o.Id).ToList();

            return UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowse.Id, "A", (searchOptions.Count - 1).ToString(CultureInfo.InvariantCulture), "0", UrlHelper.GenerateSelectedOptionsString(soids));          
        }

        /// <summary>
        /// Links a primary combination to the browse's "all" page with fixed values "1" and "0";
        /// the option collection itself is passed to build the selection string.
        /// </summary>
        private string BuildPrimaryOptionLink(SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            return UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, "all", "1", "0", UrlHelper.GenerateSelectedOptionsString(searchOptions));
        }
        /// <summary>
        /// populate the Entities that are contained in the query string.
        /// </summary>
        private void PopulateEntitiesFromQueryString()
        {
            // Nothing is loaded when catid is missing, not an integer, unknown or a search
            // category, so the module then renders empty.
            string categoryIdString = Request.QueryString["catid"];
            Int32 categoryId;

            if (!string.IsNullOrEmpty(categoryIdString) && Int32.TryParse(categoryIdString, out categoryId))
            {
                Category category = _categoryService.GetById(categoryId);
                if (category != null && !category.IsSearchCategory)
                {
                    //get Category Parameter for FixedGuidedBrowseIndex;
                    CategoryParameter cp = _categoryService.GetCategoryParameter(category.Id, ParameterType.FixedGuidedBrowseIndex);
                    if (cp != null && !string.IsNullOrEmpty(cp.ParameterValue))
                    {
                        // The parameter holds browse ids separated by commas. Each id is fetched
                        // and added in list order, and that order is the render order; a repeated
                        // id is added twice.
                        foreach (int fgbId in StringHelper.GetIntegerListFromCommaSeparatedList(cp.ParameterValue))
                        {
                            _fixedGuidedBrowseInfo.Add(_searchCategoryService.GetFixedGuidedBrowseInformationForPublicPage(fgbId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// load the module settings
        /// </summary>
        private void PopulateModuleSettings()
        {
            // Defaults to "False". A value that does not parse as a Boolean leaves
            // _displayInconsistent at false.
            string displayString = GetSetting("DisplayInconsistentFixedGuidedBrowses", "False");

            Boolean display;
            if (Boolean.TryParse(displayString, out display))
            {
                _displayInconsistent = display;
            }
        }

        /// <summary>
        /// Attributes are queued before RenderBeginTag because HtmlTextWriter applies pending
        /// attributes to the next tag it opens. The label is written HTML-encoded as the link text
        /// and also set as the title.
        /// </summary>
        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);

            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }

            textWriter.AddAttribute(HtmlTextWriterAttribute.Title, label);

            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();//</A>
        }

        /// <summary>
        /// Same as RenderAnchorTag except the encoded label sits inside a div within the anchor.
        /// </summary>
        private void RenderPrimaryAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);

            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }

            textWriter.AddAttribute(HtmlTextWriterAttribute.Title, label);

            textWriter.RenderBeginTag(HtmlTextWriterTag.A);

            textWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();//</div>

            textWriter.RenderEndTag();//</A>
        }

        private bool PrimaryLevelExists(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            if (GetPrimaryGuidedBrowseSearchGroup(fixedGuidedBrowseInfo).Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the groups whose navigation level is PrimaryIndex into a new collection, keeping
        /// their order.
        /// </summary>
        private GuidedBrowseSearchGroupInformationCollection GetPrimaryGuidedBrowseSearchGroup(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            var results = new GuidedBrowseSearchGroupInformationCollection();
            var searchGroups = fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.PrimaryIndex);
            foreach (var searchGroup in searchGroups)
            {
                results.Add(searchGroup);
            }

            return results;
        }

        /// <summary>
        /// Groups marked FirstOrSecondaryIndex, in the browse's order; callers use the first one to
        /// decide list type and naming.
        /// </summary>
        private List<GuidedBrowseSearchGroupInformation> GetSeacondaryGuidedBrowseSearchGroups(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            return fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.FirstOrSecondaryIndex).ToList();
        }

        private List<GuidedBrowseSearchGroupInformation> GetJumpPageGuidedBrowseSearchGroups(FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            return fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.JumpPageIndex).ToList();
        }

        /// <summary>
        /// Writes a div.firstLevelLink holding an optional anchor, an optional medium thumbnail,
        /// and a div.firstLevelName with the encoded title. Tags close in reverse order of opening.
        /// </summary>
        private void RenderFirstLevelFGBLink(HtmlTextWriter htmlWriter, string title, string link, FixedGuidedBrowseInformation fixedGuidedBrowseInfo, Boolean renderAsLink = true)
        {
            ContentParameter hasImage = fixedGuidedBrowseInfo.ContentParameters.FirstOrDefault(cp => cp.ContentParameterType == "FixedGuidedBrowse.HasImage");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "firstLevelLink");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (renderAsLink)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            }

            // The image shows only when the browse's HasImage content parameter equals "True"
            // exactly, with that casing.
            if (hasImage != null && hasImage.ContentParameterValue == "True")
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.FixedGuidedBrowse, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, ThumbImagesSize.Medium));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fixedGuidedBrowseImage");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, title);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlWriter.RenderEndTag();
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "firstLevelName");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteEncodedText(title);
            htmlWriter.RenderEndTag();

            if (renderAsLink)
            {
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Returns metadata only to carry the NoIndex value of the last rendered category for the
        /// current page. It returns null when no browse rendered, no metadata exists or NoIndex is
        /// blank, so it must be called after OnLoad.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata contentMetadata = null;

            ContentService contentService = ServiceFactory.CreateService<ContentService>();
            if (_category != null)
            {
                ContentMetadata metadata = contentService.GetContentMetadata((Int32)ContentType.Category, _category.Id, SiteContext.Current.CurrentPage.Id);

                if (metadata != null && !string.IsNullOrWhiteSpace(metadata.NoIndex))
                {
                    contentMetadata = new ContentMetadata { NoIndex = metadata.NoIndex };
                }
            }

            return contentMetadata;
        }
    }
}
