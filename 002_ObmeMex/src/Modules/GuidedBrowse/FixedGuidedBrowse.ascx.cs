/*
 * Renders a guided browse over one category's search options as HTML fragments placed into the
 * page's literal controls. OnInit reads the query string (selected option ids, browse id, index
 * selection, segment page, group index) into fields. OnLoad then orders the configured search
 * groups and builds, in order, an initial index (a letter bar or an option list), the page
 * segments for the chosen letter, the next group's options, the results in two columns, and the
 * page title from a template. State is shared through fields: _orderedGuidedBrowseSearchGroups
 * must be filled before any group lookup, and _browseSearchOptionInformation, set while segments
 * are rendered, is later read by the title and the breadcrumb. The class also supplies breadcrumb
 * and content metadata to the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using System.Linq;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Web.Dto.GuidedBrowser;
using VerticalPlatform.Core.Templating;
using MelraDex.Web;
using ObmeMex.BreadCrumb;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using MelraDex.Web.Services.Common;
using MelraDex.Web.Services;
using VerticalPlatform.Extensibility;

namespace ObmeMex.Modules.GuidedBrowse
{
    public partial class FixedGuidedBrowse : ModuleBase, IBreadcrumbProvider, IContentMetadataProvider
    {
        /// <summary>
        /// True only after RenderFixedGuidedBrowse has found no browse info, a disabled browse or
        /// no search groups. It stays false before OnLoad runs.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }
        #region OnLoad/OnInit
        /// <summary>
        /// Runs after OnInit has read the query string. The whole load step is timed, and the
        /// elapsed milliseconds are logged under "Load".
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            var st = new Stopwatch();
            st.Start();

            base.OnLoad(e);
            // Rendering runs before UpdateDependentModules, so _isEmpty, the title and the literal
            // contents are already set when that call is made.
            RenderFixedGuidedBrowse();

            UpdateDependentModules();

            st.Stop();
            LogTime((int)st.ElapsedMilliseconds, "Load");
        }

		/// <summary>
		/// Query string values are read here rather than in OnLoad, so every field that rendering
		/// depends on is filled before OnLoad begins. The step is timed and logged under "Init".
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			var st = new Stopwatch();
			st.Start();

			base.OnInit(e);
            ReadParametersFromQueryString();

			st.Stop();
			LogTime((int)st.ElapsedMilliseconds, "Init");
		}
        #endregion
        #region RenderFixedGuidedBrowse
        private void RenderFixedGuidedBrowse()
        {
            // _fixedGuidedBrowseInfo is null when "fgbid" was missing or not numeric. All three
            // conditions must hold, or nothing is rendered and the module reports itself as empty.
            if (_fixedGuidedBrowseInfo != null && _fixedGuidedBrowseInfo.FixedGuidedBrowse.Enabled && _fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
            {
                _fixedGuidedBrowseDisplay = FixedGuidedBrowseFactory.GetFixedGuidedBrowseDisplay(_fixedGuidedBrowseInfo);
                // This must come first: every later step reads _orderedGuidedBrowseSearchGroups,
                // and GetInitialIndexGuidedBrowseSearchGroup calls Last() on it, which would throw
                // on an empty collection. The guard above ensures at least one group is present.
                PopulateGuidedBrowseSearchGroups();
                RenderInitialIndex();
                // This step sets _browseSearchOptionInformation, so it must run before
                // BuildPageTitle and before GetBreadcrumb is called.
                RenderCurrentOptionsSegments();
                RenderNextLevelOptions();
                RenderResults();
                BuildPageTitle();
            }
            else
            {
                _isEmpty = true;
            }
        }
        #endregion
        #region ReadParametersFromQueryString
        /// <summary>
        /// Reads five keys: "soids" (option ids), "fgbid" (browse id), "gbmis" (index selection),
        /// "gbspi" (segment page) and "gbcgi" (group index). For example, soids=12,abc,7 gives
        /// _selectedOptions [12, 7]. Unparsable entries are dropped, while order and duplicates are
        /// kept. Missing keys leave the field defaults: an empty selection and indexes of 0.
        /// </summary>
        private void ReadParametersFromQueryString()
        {
            var selectedOptions = Request.QueryString["soids"];
            if (!string.IsNullOrEmpty(selectedOptions))
            {
                foreach (var soId in selectedOptions.Split(new[] { ',' }))
                {
                    int selectedOptionId;
                    if (int.TryParse(soId, out selectedOptionId))
                    {
                        _selectedOptions.Add(selectedOptionId);
                    }
                }
            }

            int fixedGuidedBrowseId;
            // A missing or non-numeric "fgbid" leaves _fixedGuidedBrowseInfo null.
            // RenderFixedGuidedBrowse then marks the module empty, and GetContentMetadata returns
            // null.
            if (int.TryParse(Request.QueryString["fgbid"], out fixedGuidedBrowseId))
            {
                _fixedGuidedBrowseInfo = _searchCategoryService.GetFixedGuidedBrowseInformationForPublicPage(fixedGuidedBrowseId);
            }
            // Links built by this class put "all", "num" or a single letter here. When the key is
            // absent the value stays empty, which is not "all" and matches no index anchor.
            if (!string.IsNullOrEmpty(Request.QueryString["gbmis"]))
            {
                _mainIndexSelection = Request.QueryString["gbmis"];
            }
            var optionSegmentPageIndexString = Request.QueryString["gbspi"];
            int intValue = 0;
            // TryParse leaves the field at 0 when the value is absent or invalid, so the first
            // segment page is assumed.
            if (int.TryParse(optionSegmentPageIndexString, out intValue))
            {
                _optionSegmentPageIndex = intValue;
            }
            var currentGroupIndexString = Request.QueryString["gbcgi"];
            int groupIndexValue = 0;
            if (int.TryParse(currentGroupIndexString, out groupIndexValue))
            {
                _currentGroupIndex = groupIndexValue;
            }
        }

        #endregion

        #region RenderInitialIndex
        /// <summary>
        /// For an alphabetical group, writes the A–Z letter bar into alphabeticalIndex. For any
        /// other list type, writes the group's option list into currentOptionsSegments.
        /// RenderCurrentOptionsSegments writes that same literal only for alphabetical groups, so
        /// the two never both write it. When a method writes nothing, the matching container is
        /// hidden.
        /// </summary>
        private void RenderInitialIndex()
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
                    if (searchGroup.ListType == ListType.Alphabetical)
                    {
                        BuildAlphabeticalIndexHtml(htmlWriter, searchGroup);
                        if (!string.IsNullOrEmpty(stringWriter.ToString()))
                        {
                            alphabeticalIndex.Text = stringWriter.ToString();
                        }
                        else
                        {
                            guidedBrowseAlphabeticalIndex.Visible = false;
                        }
                    }
                    else
                    {
                        BuildOptionListIndexHtml(htmlWriter, searchGroup);
                        if (!string.IsNullOrEmpty(stringWriter.ToString()))
                        {
                            currentOptionsSegments.Text = stringWriter.ToString();
                        }
                        else
                        {
                            guidedBrowseCurrentOptionsSegments.Visible = false;
                        }
                    }
                }
            }
        }
        #endregion
        #region RenderCurrentOptionSegments
        /// <summary>
        /// Only alphabetical groups get segment links, and only when a specific letter or "num" is
        /// selected. For other list types this method changes nothing, so the option list from
        /// RenderInitialIndex stays in place. An empty selection still reaches
        /// BuildCurrentOptionsSegmentsHtml, with an empty selection text.
        /// </summary>
        private void RenderCurrentOptionsSegments()
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
                    if (searchGroup.ListType == ListType.Alphabetical)
                    {
                        if (_mainIndexSelection != "all")
                        {
                            BuildCurrentOptionsSegmentsHtml(htmlWriter, searchGroup);
                            if (!string.IsNullOrEmpty(stringWriter.ToString()))
                            {
                                currentOptionsSegments.Text = stringWriter.ToString();
                            }
                            else
                            {
                                guidedBrowseCurrentOptionsSegments.Visible = false;
                            }
                        }
                        else
                        {
                            guidedBrowseCurrentOptionsSegments.Visible = false;
                        }
                    }
                }
            }
        }
        #endregion
        #region RenderNextLevelOptions
        /// <summary>
        /// The "all" view lists every segment in the results area instead, so no next-level options
        /// are built for it. When the output is empty, for example because the initial group is the
        /// last one, the container is hidden.
        /// </summary>
        private void RenderNextLevelOptions()
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_mainIndexSelection != "all")
                    {
                        BuildNextLevelOptionsHtml(htmlWriter);
                    }
                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        nextLevelOptions.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseNextLevelOptions.Visible = false;
                    }
                }
            }
        }
        #endregion
        #region RenderResults
        /// <summary>
        /// Alphabetical groups show either the "all" overview of every letter's segments or the
        /// options of the current segment. Mega-menu groups show results for the first selected
        /// option that belongs to the group, or all of the group's options when none does. Other
        /// list types write nothing, which hides the results container.
        /// </summary>
        private void RenderResults()
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
                    if (searchGroup.ListType == ListType.Alphabetical)
                    {
                        if (_mainIndexSelection == "all")
                        {
                            BuildAllOptionAlpharbeticalHtml(htmlWriter);
                        }
                        else
                        {
                            BuildResultsHtml(htmlWriter);
                        }
                    }
                    else if (searchGroup.ListType == ListType.MegaMenu)
                    {
                        var searchOptions = _searchCategoryService.GetGuidedBrowseOptions(searchGroup);
                        var selectedOptionId = 0;
                        // Ids are checked in query-string order, and the first one found among the
                        // group's options wins. For example, with selections [12, 7] and a group
                        // containing option 7, selectedOptionId becomes 7.
                        foreach (var searchOptionId in _selectedOptions)
                        {
                            if (searchOptions.Where(o => o.Id == searchOptionId).Count() > 0)
                            {
                                selectedOptionId = searchOptions.Where(o => o.Id == searchOptionId).FirstOrDefault().Id;
                                break;
                            }
                        }
                        // 0 serves as the "none found" marker, which assumes that option ids are
                        // positive.
                        if (selectedOptionId > 0)
                        {
                            BuildSelectedOptionHtml(htmlWriter, selectedOptionId);
                        }
                        else
                        {
                            BuildAllOptionsHtml(htmlWriter);
                        }
                    }
                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        results.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseResults.Visible = false;
                    }
                }
            }
        }
        #endregion
        #region BuildOptionListHtml
        /// <summary>
        /// Writes a ul with "All", "#" and one anchor per letter A–Z. When the group being indexed
        /// is the next-level group (as called from BuildNextLevelOptionsHtml), the links carry
        /// _currentGroupIndex + 1, so following one moves the browse to that group. For example,
        /// index 0 gives links with 1. From RenderInitialIndex the indexed group is the initial
        /// group itself, so the ids differ and the index is not advanced.
        /// </summary>
        private void BuildAlphabeticalIndexHtml(HtmlTextWriter htmlWriter, GuidedBrowseSearchGroup searchGroup)
        {
            var nextLevelGuidedBrowseSearchGroup = GetNextLevelGuidedBrowseSearchGroup();
            var groupIndex = _currentGroupIndex;
            if (nextLevelGuidedBrowseSearchGroup != null && nextLevelGuidedBrowseSearchGroup.Id == searchGroup.Id)
            {
                groupIndex++;
            }

            var tagCss = string.Empty;

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // The CSS key matches the link key, so the anchor gets "active" when "gbmis" selected
            // it.
            tagCss = GetAnchorTagCss("all");
            RenderAnchorTag(htmlWriter, "All", BuildAlphabeticalIndexLink("all", groupIndex), tagCss);
            htmlWriter.RenderEndTag(); // </li>
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            tagCss = GetAnchorTagCss("num");
            // The anchor shows "#", but its link and CSS key use "num", the value that
            // PrepareKeyedOptionSegments and GenerateIndexLink also use for non-letter names.
            RenderAnchorTag(htmlWriter, '#'.ToString(), BuildAlphabeticalIndexLink("num", groupIndex), tagCss);
            htmlWriter.RenderEndTag(); // </li>
            foreach (var letterChar in ALPHABET.ToCharArray())
            {
                var letterTag = letterChar.ToString(CultureInfo.InvariantCulture);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                var link = BuildAlphabeticalIndexLink(letterTag, groupIndex);
                tagCss = GetAnchorTagCss(letterTag);
                RenderAnchorTag(htmlWriter, letterTag, link, tagCss);
                htmlWriter.RenderEndTag(); // </li>
            }
            htmlWriter.RenderEndTag(); // </ul>
        }

        /// <summary>
        /// Lists the group's enabled options sorted by name under an h5 holding the group name.
        /// Unless this is the last ordered group, links carry _currentGroupIndex + 1, so picking an
        /// option advances to the next group. With no enabled options nothing is written, and the
        /// caller hides the container.
        /// </summary>
        private void BuildOptionListIndexHtml(HtmlTextWriter htmlWriter, GuidedBrowseSearchGroup searchGroup)
        {
            var searchOptions = _searchCategoryService.GetGuidedBrowseOptions(searchGroup);
            var orderedEnabledSearchOptions = new SearchOptionCollection();
            orderedEnabledSearchOptions.AddRange(searchOptions.Where(x => x.Enabled).OrderBy(x => x.Name).ToList());
            var groupIndex = _currentGroupIndex;
            if (_orderedGuidedBrowseSearchGroups.Last().Id != searchGroup.Id)
            {
                groupIndex = _currentGroupIndex + 1;
            }
            if (orderedEnabledSearchOptions.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guided_browse_index");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                htmlWriter.Write(searchGroup.Name);
                htmlWriter.RenderEndTag();
                BuildSearchOptionsListHtml(orderedEnabledSearchOptions, htmlWriter, groupIndex, true);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Fetches the page segments for the selected letter and stores the one whose PageIndex
        /// equals "gbspi" in _browseSearchOptionInformation. That value is null when no segment
        /// matches, and BuildPageTitle and GetBreadcrumb read it. The value is stored even when the
        /// list is hidden. A list is drawn only when there are at least two segments, since a
        /// single segment needs no paging.
        /// </summary>
        private void BuildCurrentOptionsSegmentsHtml(HtmlTextWriter htmlWriter, GuidedBrowseSearchGroup searchGroup)
        {
            BrowseSearchOptionInformationCollection browseInfoCollection = GetGuidedBrowseInfo(_mainIndexSelection, searchGroup);
            _browseSearchOptionInformation = browseInfoCollection.Where(x => x.PageIndex == _optionSegmentPageIndex).FirstOrDefault();
            if (browseInfoCollection.Count > 1)
            {
                BuildCurrentOptionsSegmentsListHtml(browseInfoCollection, htmlWriter);
            }
            else
            {
                guidedBrowseCurrentOptionSegmentsTitle.Visible = false;
                guidedBrowseCurrentOptionsSegments.Visible = false;
            }
        }

        /// <summary>
        /// One anchor is written per segment, and the segment on the current page gets the
        /// "selected_segment" class. Href and title are added before RenderBeginTag because
        /// HtmlTextWriter attaches pending attributes to the next tag opened.
        /// </summary>
        private void BuildCurrentOptionsSegmentsListHtml(BrowseSearchOptionInformationCollection browseInfoCollection, HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (BrowseSearchOptionInformation browseInfo in browseInfoCollection)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateSegmentLink(browseInfo));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, GenerateSegmentName(browseInfo));
                if (browseInfo.PageIndex == _optionSegmentPageIndex)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected_segment");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
                }
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateSegmentName(browseInfo));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Fetches every option of the initial group, filtered by the current selections. It
        /// buckets the options by first character, cuts each bucket into pages of GetPageSize()
        /// items recorded as begin/end pairs, then regroups and renders them as the "all" overview.
        /// When there are no options at all, nothing is written and RenderResults hides the
        /// results.
        /// </summary>
        private void BuildAllOptionAlpharbeticalHtml(HtmlTextWriter htmlWriter)
        {
            var browseInfoCollection = new BrowseSearchOptionInformationCollection();
            var pageSize = GetPageSize();
            var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
            var selectedOptions = StringHelper.GetCommaSeparatedString(_selectedOptions);

            SearchOptionCollection options;
            // IncludeAllOptions chooses between a query keyed by the underlying SearchGroupId and
            // one keyed by the guided browse group's own Id.
            if (searchGroup.IncludeAllOptions)
            {
                options = _searchCategoryService.GetFixedGuidedBrowseAllSegmentSearchGroupSearchOptions(_fixedGuidedBrowseInfo.Category.Id, searchGroup.SearchGroupId, selectedOptions);
            }
            else
            {
                options = _searchCategoryService.GetFixedGuidedBrowseAllSegmentGuidedBrowseSearchGroupSearchOptions(_fixedGuidedBrowseInfo.Category.Id, searchGroup.Id, selectedOptions);
            }

            var optionsByName = new Dictionary<char, SearchOptionCollection>();
            // Every key "#" and A–Z is seeded beforehand, so the lookups below never miss a
            // bucket.
            foreach (var letterChar in ("#" + ALPHABET).ToCharArray())
            {
                optionsByName.Add(letterChar, new SearchOptionCollection());
            }

            foreach (var option in options)
            {
                // Names are bucketed by their upper-cased first character. Anything that is not a
                // letter from A to Z goes to "#".
                var initialCharactor = option.Name.ToUpperInvariant()[0];
                if (char.IsLetter(initialCharactor) && optionsByName.ContainsKey(initialCharactor))
                {
                    optionsByName[initialCharactor].Add(option);
                }
                else
                {
                    optionsByName['#'].Add(option);
                }
            }

            foreach (var searchOption in optionsByName)
            {
                var optionCount = searchOption.Value.Count;
                if (optionCount > 0)
                {
                    var firstLastOptions = new SearchOptionCollection();

                    // Collects the first and last option of each page. For pageSize 50 and 120
                    // options, x=1 takes item 0, x=50 takes 49, x=51 takes 50, x=100 takes 99 and
                    // x=101 takes 100. The step below then adds item 119, giving
                    // [0,49,50,99,100,119], which is read in pairs as pages (0–49), (50–99) and
                    // (100–119).
                    for (int x = 1; x < optionCount; x++)
                    {
                        if (x % pageSize == 0 || x % pageSize == 1)
                        {
                            firstLastOptions.Add(searchOption.Value[x - 1]);
                        }
                    }
                    if (optionCount % pageSize != 0 || optionCount % pageSize != 1)
                    {
                        firstLastOptions.Add(searchOption.Value[optionCount - 1]);
                    }
                    // Page numbering restarts at 0 for each bucket. SelectedBrowseIndex is
                    // provisional, because PrepareKeyedOptionSegments overwrites both values.
                    var pageIndex = 0;
                    for (int x = 0; x < firstLastOptions.Count; x += 2)
                    {
                        var brouseInfo = new BrowseSearchOptionInformation();
                        brouseInfo.PageIndex = pageIndex;
                        brouseInfo.ResultsPerPage = pageSize;
                        brouseInfo.SelectedBrowseIndex = searchOption.Key.ToString();
                        brouseInfo.SearchGroupId = searchGroup.SearchGroupId;
                        brouseInfo.BeginSearchOption = firstLastOptions[x];
                        // An odd number of boundaries means the last page holds one option, so it
                        // begins and ends with the same option. For example, 51 options give
                        // [0,49,50], and the final page is (50–50). A bucket of one option yields
                        // a single self-paired page.
                        if (firstLastOptions.Count <= x + 1)
                        {
                            brouseInfo.EndSearchOption = firstLastOptions[x];
                        }
                        else
                        {
                            brouseInfo.EndSearchOption = firstLastOptions[x + 1];
                        }
                        browseInfoCollection.Add(brouseInfo);
                        pageIndex++;
                    }
                }
            }
            if (browseInfoCollection.Count > 0)
            {
                // Regrouping by each segment's begin option renumbers the pages and sets "num" for
                // non-letter keys, so the generated links match the index keys used elsewhere.
                var segmentsByName = PrepareKeyedOptionSegments(browseInfoCollection);
                BuildAllOptionAlpharbeticalListHtml(segmentsByName, htmlWriter);
            }
        }

        /// <summary>
        /// Used for a mega-menu group when no selected option belongs to it. With selections, every
        /// option id of the group is sent as primary and the selections as secondary, and the
        /// service's filtered list is shown. Without selections, the group's options are shown as
        /// returned, with no Enabled filter or sorting applied here.
        /// </summary>
        private void BuildAllOptionsHtml(HtmlTextWriter htmlWriter)
        {
            var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
            var searchGroupOptions = _searchCategoryService.GetGuidedBrowseOptions(searchGroup);
            var options = new SearchOptionCollection();

            if (_selectedOptions.Count > 0)
            {
                var primaryOptionIdValues = StringHelper.GetCommaSeparatedString(searchGroupOptions, x => x.Id);
                var secondaryOptionQueryValues = StringHelper.GetCommaSeparatedString(_selectedOptions);

                options = _searchCategoryService.GetSecondarySearchOptionsFilteredByPrimaryOptions(_fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, primaryOptionIdValues, secondaryOptionQueryValues, _considerShowInMatrixSetting);
            }
            else
            {
                options = searchGroupOptions;
            }

            BuildResultsListHtml(options, htmlWriter);
        }

        /// <summary>
        /// From RenderResults the Count check always holds, since selectedOptionId is found only
        /// among _selectedOptions. Only that one option is sent as primary. An empty service result
        /// writes nothing, which hides the results container.
        /// </summary>
        private void BuildSelectedOptionHtml(HtmlTextWriter htmlWriter, int selectedOptionId)
        {
            var options = new SearchOptionCollection();
            if (_selectedOptions.Count > 0)
            {
                var primaryOptionIdValues = selectedOptionId.ToString(CultureInfo.InvariantCulture);
                var secondaryOptionQueryValues = StringHelper.GetCommaSeparatedString(_selectedOptions);

                options = _searchCategoryService.GetSecondarySearchOptionsFilteredByPrimaryOptions(_fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, primaryOptionIdValues, secondaryOptionQueryValues, _considerShowInMatrixSetting);
                if (options.Count > 0)
                {
                    BuildResultsListHtml(options, htmlWriter);
                }
            }
        }

        /// <summary>
        /// Writes an "all_segment_index" anchor with the given label and link, followed by the
        /// two-column result list. With no options it writes nothing at all.
        /// </summary>
        private void BuildAllOptionSegmentListHtml(HtmlTextWriter htmlWriter, SearchOptionCollection searchOptions, string lable, string link)
        {
            if (searchOptions.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, lable);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "all_segment_index");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(lable);
                htmlWriter.RenderEndTag();

                BuildResultsListHtml(searchOptions, htmlWriter);
            }
        }

        /// <summary>
        /// Regroups segments by the upper-cased first character of each begin option. Letters get
        /// their own key and anything else goes under '#' with SelectedBrowseIndex "num". PageIndex
        /// is renumbered within each key. For example, segments beginning "Alpha", "axe" and "3D"
        /// give 'A' with pages 0 and 1, and '#' with page 0. The passed objects are modified in
        /// place.
        /// </summary>
        private Dictionary<char, BrowseSearchOptionInformationCollection> PrepareKeyedOptionSegments(BrowseSearchOptionInformationCollection browseInfoCollection)
        {
            var segmentsByKey = new Dictionary<char, BrowseSearchOptionInformationCollection>();

            foreach (var browseInfo in browseInfoCollection)
            {
                var initialCharactor = browseInfo.BeginSearchOption.Name[0];
                if (!char.IsLetter(initialCharactor))
                {
                    if (!segmentsByKey.ContainsKey('#'))
                    {
                        segmentsByKey.Add('#', new BrowseSearchOptionInformationCollection());
                    }
                    browseInfo.PageIndex = segmentsByKey['#'].Count;
                    browseInfo.SelectedBrowseIndex = "num";
                    segmentsByKey['#'].Add(browseInfo);
                }
                else
                {
                    if (!segmentsByKey.ContainsKey(char.ToUpper(initialCharactor, CultureInfo.InvariantCulture)))
                    {
                        segmentsByKey.Add(char.ToUpper(initialCharactor, CultureInfo.InvariantCulture), new BrowseSearchOptionInformationCollection());
                    }
                    browseInfo.PageIndex = segmentsByKey[char.ToUpper(initialCharactor, CultureInfo.InvariantCulture)].Count;
                    browseInfo.SelectedBrowseIndex = char.ToUpper(initialCharactor, CultureInfo.InvariantCulture).ToString();
                    segmentsByKey[char.ToUpper(initialCharactor, CultureInfo.InvariantCulture)].Add(browseInfo);
                }
            }

            return segmentsByKey;
        }

        /// <summary>
        /// For each key, writes an anchor that jumps to that letter's index (page 0), then a ul of
        /// its segment links.
        /// </summary>
        private void BuildAllOptionAlpharbeticalListHtml(Dictionary<char, BrowseSearchOptionInformationCollection> browseInfoByName, HtmlTextWriter htmlWriter)
        {
            foreach (KeyValuePair<char, BrowseSearchOptionInformationCollection> segment in browseInfoByName)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateIndexLink(segment.Key));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, segment.Key.ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "all_segment_index");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(segment.Key.ToString());
                htmlWriter.RenderEndTag();
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (BrowseSearchOptionInformation browseInfo in segment.Value)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateSegmentLink(browseInfo));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, GenerateSegmentName(browseInfo));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(GenerateSegmentName(browseInfo));
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderEndTag();
                }
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// For an alphabetical group, fetches the primary options of the current segment page from
        /// the service, passing the letter, page index, page size and selections. Otherwise it
        /// takes all of the group's options. When options are selected, the shown list becomes the
        /// secondary options filtered through those primaries. With no selection, the primary
        /// options are shown directly.
        /// </summary>
        private void BuildResultsHtml(HtmlTextWriter htmlWriter)
        {
            SearchOptionCollection orderedEnabledSecondaryOptions = new SearchOptionCollection();
            SearchOptionCollection primaryOptions = new SearchOptionCollection();
            var categoryId = _fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId;
            var searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
            var currentSelectedOptionValues = StringHelper.GetCommaSeparatedString(_selectedOptions);

            if (searchGroup.ListType == ListType.Alphabetical)
            {
                var pageSize = GetPageSize();
                primaryOptions = _searchCategoryService.GetSearchOptionsSegment(categoryId, pageSize, _mainIndexSelection, _optionSegmentPageIndex, searchGroup, currentSelectedOptionValues, _considerShowInMatrixSetting);
            }
            else
            {
                primaryOptions = _searchCategoryService.GetGuidedBrowseOptions(searchGroup);
            }
            if (_selectedOptions.Count > 0)
            {
                var primaryOptionIdValues = StringHelper.GetCommaSeparatedString(primaryOptions, x => x.Id);
                var secondaryOptionIdValues = currentSelectedOptionValues;
                orderedEnabledSecondaryOptions = _searchCategoryService.GetSecondarySearchOptionsFilteredByPrimaryOptions(categoryId, primaryOptionIdValues, secondaryOptionIdValues, _considerShowInMatrixSetting);
            }
            else
            {
                orderedEnabledSecondaryOptions = primaryOptions;
            }

            BuildResultsListHtml(orderedEnabledSecondaryOptions, htmlWriter);
        }
        /// <summary>
        /// Splits the options into two columns, the first holding the extra item when the count is
        /// odd. For example, 5 options give listCount 3: items 0–2 in result_column1 and 3–4 in
        /// result_column2. With 0 options, two empty ul elements are still written, so the output
        /// is not empty and RenderResults keeps the container visible.
        /// </summary>
        private void BuildResultsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            int listCount;
            if (searchOptions.Count % 2 > 0)
            {
                listCount = searchOptions.Count / 2 + 1;
            }
            else
            {
                listCount = searchOptions.Count / 2;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column1");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul); // <ul - result_column1>
            for (int x = 0; x < listCount; x++)
            {
                // The title attribute gets the decoded, tag-stripped name. The anchor text below
                // writes the generated name as it is. Each GenerateResultName call loads every
                // selected option from the service again.
                var name = Server.HtmlDecode(GenerateResultName(searchOptions[x]));
                name = StringHelper.RemoveHtmlTags(name); // second clean up in case other tags remain behind
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li); // <li>
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[x]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, name);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[x]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag(); // </li>
            }
            htmlWriter.RenderEndTag(); // </ul - result_column1>

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column2");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul); // <ul - result_column2>
            for (int x = listCount; x < searchOptions.Count; x++)
            {
                var name = Server.HtmlDecode(GenerateResultName(searchOptions[x]));
                name = StringHelper.RemoveHtmlTags(name); // second clean up in case other tags remain behind
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li); // <li>
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[x]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, name);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[x]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag(); // </li>
            }
            htmlWriter.RenderEndTag(); // </ul - result_column2>
        }

        /// <summary>
        /// Uses the group after the initial one. A mega-menu group becomes an h5 plus its enabled
        /// options sorted by name, with links keeping _currentGroupIndex. Any other type becomes an
        /// h5 plus a letter bar, whose links advance the group index. When the initial group is
        /// last, nothing is written and the container is hidden.
        /// </summary>
        private void BuildNextLevelOptionsHtml(HtmlTextWriter htmlWriter)
        {
            GuidedBrowseSearchGroup nextLevelGroup = GetNextLevelGuidedBrowseSearchGroup();
            if (nextLevelGroup != null)
            {
                if (nextLevelGroup.ListType == ListType.MegaMenu)
                {
                    var searchOptions = _searchCategoryService.GetGuidedBrowseOptions(nextLevelGroup);
                    var orderedEnabledSearchOptions = new SearchOptionCollection();
                    orderedEnabledSearchOptions.AddRange(searchOptions.Where(x => x.Enabled).OrderBy(x => x.Name).ToList());

                    if (orderedEnabledSearchOptions.Count > 0)
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                        htmlWriter.Write(nextLevelGroup.Name);
                        htmlWriter.RenderEndTag();
                        BuildSearchOptionsListHtml(orderedEnabledSearchOptions, htmlWriter, _currentGroupIndex, false);
                    }
                }
                else
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                    htmlWriter.Write(nextLevelGroup.Name);
                    htmlWriter.RenderEndTag();
                    BuildAlphabeticalIndexHtml(htmlWriter, nextLevelGroup);
                }
            }
        }
        /// <summary>
        /// Options with no products for the combined selection are skipped entirely. Initial lists
        /// use "search_option" and next-level lists use "next_level_option", and either gets "
        /// active" when the option is already selected. Each link keeps the current segment page
        /// and swaps the option into the selection.
        /// </summary>
        private void BuildSearchOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter, int groupIndex, bool isInitialList)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var searchOption in searchOptions)
            {
                if (ProductsExist(searchOption.Id))
                {
                    string cssClass = "next_level_option";
                    if (isInitialList)
                    {
                        cssClass = "search_option";
                    }
                    if (_selectedOptions.Where(o => o.Equals(searchOption.Id)).Count() > 0)
                    {
                        cssClass += " active";
                    }
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateNextOptionLink(searchOption, groupIndex, _optionSegmentPageIndex));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(searchOption.Name);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }
            htmlWriter.RenderEndTag();
        }
        #endregion
        #region GenerateLinks
        /// <summary>
        /// The link carries the segment's index key and its PageIndex, with the group index passed
        /// as 1.
        /// </summary>
        private string GenerateSegmentLink(BrowseSearchOptionInformation browseInfo)
        {
            return BuildIndexLink(browseInfo.SelectedBrowseIndex, 1, browseInfo.PageIndex);
        }
        /// <summary>
        /// A letter links to itself, and any other character links to "num". Both links open page 0
        /// and keep the current group index.
        /// </summary>
        private string GenerateIndexLink(char selectedCharactor)
        {
            var link = string.Empty;
            if (char.IsLetter(selectedCharactor))
            {
                link = BuildIndexLink(selectedCharactor.ToString(), _currentGroupIndex, 0);
            }
            else
            {
                link = BuildIndexLink("num", _currentGroupIndex, 0);
            }
            return link;
        }
        /// <summary>
        /// Builds "/pfu/{fixed url id}/soids/{option ids}/{category name}/{option names}", using
        /// the selection that GetCurerntOptionsList merges with this option. The fixed URL and the
        /// category are fetched again on each call, so once per result item.
        /// </summary>
        private string GenerateResultLink(SearchOption searchOption)
        {
            var searchOptionIds = GetCurerntOptionsList(searchOption.Id);
            var fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, _fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId);
            var category = _categoryService.GetById(_fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId);
            return "/pfu/" + fixedUrl.Id + "/" + "soids" + "/" + UrlHelper.GenerateSelectedOptionsString(searchOptionIds) + "/" +
                           UrlHelper.RemoveSpecialCharacters(category.Name) + "/" + UrlHelper.GenerateSelectedOptionNamesString(searchOptionIds);
        }
        /// <summary>
        /// Uses the first word of the begin option's name and, when the end option differs by id, "
        /// - " plus the end option's first word. segmentLabel stays empty, so each part keeps a
        /// trailing space: "Acme Tools" to "Zeta Parts" gives "Acme  - Zeta ".
        /// </summary>
        private string GenerateSegmentName(BrowseSearchOptionInformation browseInfo)
        {
            string segmentLink = string.Empty;
            string segmentLabel = string.Empty;
            if (browseInfo.BeginSearchOption.Id == browseInfo.EndSearchOption.Id)
            {
                segmentLink = browseInfo.BeginSearchOption.Name.Split(' ')[0].ToString() + " " + segmentLabel;
            }
            else
            {
                segmentLink = browseInfo.BeginSearchOption.Name.Split(' ')[0].ToString() + " " + segmentLabel
                + " - " + browseInfo.EndSearchOption.Name.Split(' ')[0].ToString() + " " + segmentLabel;
            }
            return segmentLink;
        }
        /// <summary>
        /// Names a result by passing the selected options, plus this option when it is not already
        /// among them, to the browse's naming rule. The result is wrapped in the prefix and suffix.
        /// Trim removes the padding spaces when either is empty: prefix "Buy", rule result "Red
        /// Widgets" and an empty suffix give "Buy Red Widgets".
        /// </summary>
        private string GenerateResultName(SearchOption searchOption)
        {
            string finalCategoryName = string.Empty;
            var searchValues = new SearchOptionCollection();
            foreach (var soId in _selectedOptions)
            {
                var option = _searchCategoryService.GetSearchOption(soId);
                searchValues.Add(option);
            }
            if (searchValues.FirstOrDefault(s => s.Id == searchOption.Id) == null) // combo searching
            {
                searchValues.Add(searchOption);
            }
            finalCategoryName = _searchCategoryService.BuildCategoryName(_fixedGuidedBrowseInfo.FixedGuidedBrowse.NamingRule, searchValues);
            return (_fixedGuidedBrowseInfo.FixedGuidedBrowse.Prefix + " " + finalCategoryName + " " + _fixedGuidedBrowseInfo.FixedGuidedBrowse.Suffix).Trim();
        }
        /// <summary>
        /// Starts with the new option and keeps each selected option whose search group does not
        /// contain it, so a new pick replaces any selection from the same group. The list is sorted
        /// ascending. For example, selections [7 (group A), 12 (group B)] and new option 9 in group
        /// A give [9, 12]. If the new id is already selected, it appears once.
        /// </summary>
        private List<int> GetCurerntOptionsList(int newOptionId)
        {
            var list = new List<int>();
            list.Add(newOptionId);
            foreach (var optionId in _selectedOptions)
            {
                var option = _searchCategoryService.GetSearchOption(optionId);
                if (_searchCategoryService.GetSearchOptionsBySearchGroupId(option.SearchGroupId).FirstOrDefault(so => so.Id == newOptionId) == null)
                {
                    list.Add(optionId);
                }
            }
            list.Sort();
            return list;
        }
        #endregion
        #region UpdateIndex
        /// <summary>
        /// Returns "index_letter", plus " active" when the label key equals the current index
        /// selection. For example, "B" with gbmis=B gives "index_letter active".
        /// </summary>
        private string GetAnchorTagCss(string tagLabel)
        {
            var regularCss = "index_letter";
            if (_mainIndexSelection == tagLabel)
            {
                regularCss += " " + "active";
            }
            return regularCss;
        }
        /// <summary>
        /// Unlike the other anchors in this class, the label here goes through WriteEncodedText.
        /// The class attribute is added only when classes is non-empty.
        /// </summary>
        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Group and segment indexes are passed only when options are selected, and then the
        /// segment is reset to 0 so a new letter opens on its first page. With no selection, both
        /// reach BuildIndexLink as null and become empty strings.
        /// </summary>
        private string BuildAlphabeticalIndexLink(string indexSelection, int currentGroupIndex)
        {
            int? groupIndex = null;
            int? segmentIndex = null;
            if (_selectedOptions.Count > 0)
            {
                groupIndex = currentGroupIndex;
                segmentIndex = 0;
            }
            return BuildIndexLink(indexSelection, groupIndex, segmentIndex);
        }

        /// <summary>
        /// A null index becomes an empty string before it is passed to UrlHelper. The current
        /// selection is carried unchanged.
        /// </summary>
        private string BuildIndexLink(string indexSelection, int? groupIndex, int? segmentIndex)
        {
            var fgb = _fixedGuidedBrowseInfo.FixedGuidedBrowse;
            var currentGroupIndex = string.Empty;
            var currentSegmentIndex = string.Empty;
            if (groupIndex.HasValue)
            {
                currentGroupIndex = groupIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (segmentIndex.HasValue)
            {
                currentSegmentIndex = segmentIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            return UrlHelper.GetFixedGuidedBrowseUrl(fgb.Id, indexSelection, currentGroupIndex, currentSegmentIndex, UrlHelper.GenerateSelectedOptionsString(_selectedOptions));
        }

        /// <summary>
        /// Builds the same kind of URL as BuildIndexLink, but keeps the current index selection and
        /// replaces the selection with the merged list from GetCurerntOptionsList.
        /// </summary>
        private string GenerateNextOptionLink(SearchOption searchOption, int? groupIndex, int? segmentIndex)
        {
            var searchOptionIds = GetCurerntOptionsList(searchOption.Id);

            var fgb = _fixedGuidedBrowseInfo.FixedGuidedBrowse;
            var currentGroupIndex = string.Empty;
            var currentSegmentIndex = string.Empty;
            if (groupIndex.HasValue)
            {
                currentGroupIndex = groupIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (segmentIndex.HasValue)
            {
                currentSegmentIndex = segmentIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            return UrlHelper.GetFixedGuidedBrowseUrl(fgb.Id, _mainIndexSelection, currentGroupIndex, currentSegmentIndex, UrlHelper.GenerateSelectedOptionsString(searchOptionIds));
        }
        #endregion
        #region Populate/GetGuidedBrowseSearchGroups
        private void PopulateGuidedBrowseSearchGroups()
        {
            // Groups are ordered by navigation level First, Second and then Third, keeping source
            // order within each level. Groups at any other level are left out. AddRange appends,
            // so this method must run only once per request.
            _orderedGuidedBrowseSearchGroups.AddRange(_fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.First).Select(x => x.GuidedBrowseSearchGroup));
            _orderedGuidedBrowseSearchGroups.AddRange(_fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.Second).Select(x => x.GuidedBrowseSearchGroup));
            _orderedGuidedBrowseSearchGroups.AddRange(_fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Where(gb => gb.GuidedBrowseSearchGroup.NavigationLevel == NavigationLevel.Third).Select(x => x.GuidedBrowseSearchGroup));
        }

        /// <summary>
        /// Falls back to the last group when _currentGroupIndex is past the end. A mega-menu group
        /// at the current index gives way to the group after it, if there is one. For example,
        /// [Mega, Alpha] with index 0 gives Alpha, and with index 5 also Alpha. A mega-menu group
        /// in the last position is returned as is.
        /// </summary>
        private GuidedBrowseSearchGroup GetInitialIndexGuidedBrowseSearchGroup()
        {
            GuidedBrowseSearchGroup searchGroup = _orderedGuidedBrowseSearchGroups.Last();
            if (_orderedGuidedBrowseSearchGroups.Count > _currentGroupIndex)
            {
                searchGroup = _orderedGuidedBrowseSearchGroups[_currentGroupIndex];
                if (searchGroup.ListType == ListType.MegaMenu && _orderedGuidedBrowseSearchGroups.Count > _currentGroupIndex + 1)
                {
                    searchGroup = _orderedGuidedBrowseSearchGroups[_currentGroupIndex + 1];
                }
            }
            return searchGroup;
        }

        /// <summary>
        /// For example, for [Mega, Alpha, Beta] with index 0, the initial group is Alpha and the
        /// result is Beta.
        /// </summary>
        private GuidedBrowseSearchGroup GetNextLevelGuidedBrowseSearchGroup()
        {
            GuidedBrowseSearchGroup nextSearchGroup = null;
            GuidedBrowseSearchGroup searchGroup = GetInitialIndexGuidedBrowseSearchGroup();
            var isMatch = false;

            // The result is the group right after the match, or null when the match is last.
            foreach (var guidedBrowseSearchGroup in _orderedGuidedBrowseSearchGroups)
            {
                if (isMatch)
                {
                    nextSearchGroup = guidedBrowseSearchGroup;
                    break;
                }
                if (guidedBrowseSearchGroup.Id == searchGroup.Id)
                {
                    isMatch = true;
                }
            }
            return nextSearchGroup;
        }
        private int GetPageSize()
        {
            // A configured SegmentSize overrides DEFAULT_SEGMENT_SIZE.
            if (_fixedGuidedBrowseInfo.FixedGuidedBrowse.SegmentSize.HasValue)
            {
                return _fixedGuidedBrowseInfo.FixedGuidedBrowse.SegmentSize.Value;
            }
            return DEFAULT_SEGMENT_SIZE;
        }
        #endregion

        /// <summary>
        /// pageNumber holds the page size, not a page number. With two or more selections, the
        /// multi-option query gets the ids as a comma-separated string. Otherwise the single-option
        /// query gets the first id, or 0 when nothing is selected.
        /// </summary>
        private BrowseSearchOptionInformationCollection GetGuidedBrowseInfo(string selectedText, GuidedBrowseSearchGroup searchGroup)
        {
            var fixedGuidedBrowse = _fixedGuidedBrowseInfo.FixedGuidedBrowse;
            var categoryId = fixedGuidedBrowse.CategoryId;
            var pageNumber = GetPageSize();
            var currentOptionIds = StringHelper.GetCommaSeparatedString(_selectedOptions);
            BrowseSearchOptionInformationCollection browseInfoCollection = new BrowseSearchOptionInformationCollection();
            if (_selectedOptions.Count > 1)
            {
                browseInfoCollection = _searchCategoryService.GetFixedGuidedBrowseSearchInformation(categoryId, pageNumber, selectedText, searchGroup, currentOptionIds, _considerShowInMatrixSetting);
            }
            else
            {
                browseInfoCollection = _searchCategoryService.GetBrowseSearchInformation(categoryId, pageNumber, selectedText, searchGroup, _selectedOptions.Count > 0 ? _selectedOptions[0] : 0, _considerShowInMatrixSetting);
            }
            return browseInfoCollection;
        }

        #region BuildPageTitle
        /// <summary>
        /// Builds a GuidedBrowseDetail context containing one entry for the segmented group and one
        /// per selected option, then renders the title template with it. The template comes from
        /// the browse's content parameter, else the site parameter, else the default script. The
        /// result goes to the page title with apostrophes removed, and to this module's Title
        /// unchanged.
        /// </summary>
        private void BuildPageTitle()
        {
            var guidedBrowseDetail = new GuidedBrowseDetail();
            guidedBrowseDetail.FixedGuidedBrowse = _fixedGuidedBrowseInfo.FixedGuidedBrowse;
            guidedBrowseDetail.Category = _fixedGuidedBrowseInfo.Category;
            var paramDetail = new GuidedBrowseSearchGroupDetail();
            var segmentedGroupInfo = GetInitialIndexGuidedBrowseSearchGroup();
            var segmentedGroup = _searchCategoryService.GetSearchGroup(segmentedGroupInfo.SearchGroupId);
            if (segmentedGroup != null)
            {
                // Finds the configured guided browse group that wraps this search group, matched
                // by SearchGroupId.
                var guidedBrowseSearchGroup = _fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == segmentedGroup.Id)
                    .GuidedBrowseSearchGroup;
                var label = string.Empty;
                // With no current segment, the label is "All" for the "all" view and empty
                // otherwise.
                if (_browseSearchOptionInformation == null)
                {
                    if (_mainIndexSelection == "all")
                    {
                        label = "All";
                    }
                }
                else
                {
                    // Compares first words, not ids. For example, "Acme Tools" to "Zeta Parts"
                    // gives "Acme - Zeta", and "Acme Tools" to "Acme Parts" gives "Acme". Unlike
                    // GenerateSegmentName, no trailing spaces are added.
                    var beginOption = _browseSearchOptionInformation.BeginSearchOption.Name.Split(' ')[0].ToString();
                    var endOption = _browseSearchOptionInformation.EndSearchOption.Name.Split(' ')[0].ToString();
                    if (beginOption == endOption)
                    {
                        label = beginOption;
                    }
                    else
                    {
                        label = beginOption + " - " + endOption;
                    }
                }
                paramDetail = new GuidedBrowseSearchGroupDetail
                                  {
                                      SearchGroupId = segmentedGroup.Id,
                                      SearchGroup = segmentedGroup, 
                                      GuidedBrowseSearchGroup = guidedBrowseSearchGroup, 
                                      SearchOption = label,
                                  };

                guidedBrowseDetail.GroupDetails.Add(paramDetail);
            }
            // Each selected option adds its group and option name in query-string order, so the
            // template can name every active filter.
            foreach (var soId in _selectedOptions)
            {
                var option = _searchCategoryService.GetSearchOption(soId);
                var searchGroup = _searchCategoryService.GetSearchGroup(option.SearchGroupId);
                var guidedBrowseSearchGroup = _fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == searchGroup.Id)
                    .GuidedBrowseSearchGroup;

                paramDetail = new GuidedBrowseSearchGroupDetail
                {
                    SearchGroupId = searchGroup.Id,
                    SearchGroup = searchGroup,
                    GuidedBrowseSearchGroup = guidedBrowseSearchGroup,
                    SearchOption = option.Name
                };

                guidedBrowseDetail.GroupDetails.Add(paramDetail);
            }

            var pageTitle = string.Empty;
            // Title template precedence: the browse's own content parameter, then the site-wide
            // parameter, then the built-in default script.
            var titleParameter = _fixedGuidedBrowseInfo.ContentParameters.FirstOrDefault(x => x.ContentParameterType == "FixedGuidedBrowse.ModuleTitleRule");
            if (titleParameter != null && !string.IsNullOrEmpty(titleParameter.ContentParameterValue))
            {
                pageTitle = titleParameter.ContentParameterValue;
            }

            if (string.IsNullOrWhiteSpace(pageTitle))
            {
                SiteParameter moduleTitleRule = _siteService.GetSiteParameter(_fixedGuidedBrowseInfo.Category.SiteId, ParameterType.FixedGuidedBrowseModuleTitleRule);
                if (moduleTitleRule != null && !string.IsNullOrEmpty(moduleTitleRule.ParameterValue))
                {

                    pageTitle = moduleTitleRule.ParameterValue;
                }
            }

            if (string.IsNullOrWhiteSpace(pageTitle))
            {
                pageTitle = ScriptingContent.GetGuidedBrowseModuleTitleScript();
            }

            var p = new Processor();

            // A template that fails to process is replaced by the default script, and the error is
            // logged. The retry runs inside the catch block, so an error from the default script
            // is not caught here.
            try
            {
                var env = new Hashtable();
                env.Add("context", guidedBrowseDetail);
                _title = p.Process(pageTitle, env);
            }
            catch (TemplateProcessException ex)
            {
                var env = new Hashtable();
                env.Add("context", guidedBrowseDetail);
                pageTitle = ScriptingContent.GetGuidedBrowseModuleTitleScript();
                _title = p.Process(pageTitle, env);
                Log.Error(ex);
            }
            
            // Apostrophes are stripped only from the page title. The module's Title keeps the
            // processed text as it is.
            SiteContext.Current.CurrentPage.Title = _title.Replace("'", string.Empty);
            Title = _title;
        }
        #endregion

        /// <summary>
        /// Builds one slot per ordered group set to 0, fills in the current selections (a later
        /// selection in the same group replaces an earlier one), then puts the candidate in its own
        /// group's slot. The non-zero ids are checked with the display object. For example, with
        /// selection 7 in G1, candidate 9 in G2 checks [7, 9], while candidate 8 in G1 checks [8].
        /// </summary>
        private bool ProductsExist(int searchOptionId)
        {
            var exist = false;
            var selectedOptions = new Dictionary<int, int>();
            foreach (var group in _orderedGuidedBrowseSearchGroups)
            {
                selectedOptions.Add(group.SearchGroupId, 0);
            }
            foreach (var soId in _selectedOptions)
            {
                var so = _searchCategoryService.GetSearchOption(soId);
                selectedOptions[so.SearchGroupId] = soId;
            }
            var option = _searchCategoryService.GetSearchOption(searchOptionId);
            selectedOptions[option.SearchGroupId] = searchOptionId;
            var searchOptionIds = selectedOptions.Where(s => s.Value > 0).Select(o => o.Value).ToList();
            if (_fixedGuidedBrowseDisplay.ProductsExist(searchOptionIds))
            {
                exist = true;
            }
            return exist;
        }

        #region IBreadcrumbProvider Members
        /// <summary>
        /// When a segment is current, the breadcrumb gets its begin option id, segment link and the
        /// processed title. Otherwise the info stays empty. This depends on OnLoad having already
        /// set those fields. Links are appended to the shared _breadCrumb, so each call adds them
        /// again.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            var breadCrumbManager = new BreadcrumbManager(Request, Response);
            SearchOptionSegmentInformation info = new SearchOptionSegmentInformation();
            if (_browseSearchOptionInformation != null)
            {
                info.OptionSegmentKey = _browseSearchOptionInformation.BeginSearchOption.Id;
                info.NavigationUrl = GenerateSegmentLink(_browseSearchOptionInformation);
                info.Title = _title;
            }
            Category category = _categoryService.GetById(_fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId);
            breadCrumbManager.PopulateBreadcrumbItems(category, info);
            _breadCrumb.NavigationLinkList.AddRange(breadCrumbManager.GetNavigationLinks());
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }
        #endregion
        #region IContentMetadataProvider Members
        /// <summary>
        /// Returns the fixed guided browse's own metadata. When that metadata has no NoIndex value,
        /// the category's NoIndex for the current page is used instead, if it has one. Returns null
        /// when no browse info or no groups were loaded.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata metadata = null;
            if (_fixedGuidedBrowseInfo != null && _fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
            {
                metadata = ServiceFactory.CreateService<ContentService>().GetContentMetadata((int)ContentType.FixedGuidedBrowse, _fixedGuidedBrowseInfo.FixedGuidedBrowse.Id);
                if (metadata != null && string.IsNullOrWhiteSpace(metadata.NoIndex))
                {
                    ContentMetadata categoryMetadata = _contentService.GetContentMetadata((int)ContentType.Category, _fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, SiteContext.Current.CurrentPage.Id);
                    if (categoryMetadata != null && !string.IsNullOrWhiteSpace(categoryMetadata.NoIndex))
                    {
                        metadata.NoIndex = categoryMetadata.NoIndex;
                    }
                }
            }
            return metadata;
        }
        #endregion
        #region Private Properties
        private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Used as the page size for segments when the browse sets no SegmentSize.
        /// </summary>
        private const int DEFAULT_SEGMENT_SIZE = 50;
        private FixedGuidedBrowseInformation _fixedGuidedBrowseInfo;
        /// <summary>
        /// Set by BuildCurrentOptionsSegmentsHtml to the segment matching "gbspi". It stays null
        /// for the "all" view, for non-alphabetical groups and when no segment matches.
        /// </summary>
        private BrowseSearchOptionInformation _browseSearchOptionInformation;
        private FixedGuidedBrowseDisplay _fixedGuidedBrowseDisplay;
        /// <summary>
        /// Both indexes come from the query string and stay 0 when absent.
        /// </summary>
        private int _optionSegmentPageIndex;
        private int _currentGroupIndex;
        private bool _isEmpty;
        /// <summary>
        /// The services are created once per control instance, when its fields are initialized.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Holds "all", "num", a single letter or empty, taken from "gbmis".
        /// </summary>
        private string _mainIndexSelection = string.Empty;
        /// <summary>
        /// Filled once by PopulateGuidedBrowseSearchGroups, and indexed by _currentGroupIndex.
        /// </summary>
        private GuidedBrowseSearchGroupCollection _orderedGuidedBrowseSearchGroups = new GuidedBrowseSearchGroupCollection();
        /// <summary>
        /// Selected option ids, in query-string order.
        /// </summary>
        private List<int> _selectedOptions = new List<int>();
        /// <summary>
        /// Empty until BuildPageTitle runs. GetBreadcrumb reads it.
        /// </summary>
        private string _title = string.Empty;
        /// <summary>
        /// Passed to every service query that filters options, and read once per control instance
        /// from configuration.
        /// </summary>
        private bool _considerShowInMatrixSetting = Configuration.ConsiderShowInMatrixSetting;
        #endregion
    }
}
