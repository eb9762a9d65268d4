/*
 * Renders one prebuilt guided browse page from query-string state: OnInit reads the selected
 * option IDs, the guided browse, the letter index, the segment page and the group index into
 * fields, and OnLoad turns them into four HTML fragments (letter index, option segments, results,
 * next-level options) plus a page title. Each Render method writes into its own buffer and hides
 * its container when nothing was written. BuildCurrentOptionsSegmentsHtml stores the chosen
 * segment in _prebuiltGuidedBrowseInfo, which BuildPageTitle and GetBreadcrumb read afterwards, so
 * the render steps must run before the title is built. GetBreadcrumb also reads the title. Every
 * link carries the state forward through UrlBuilder.GetGuidedBrowseUrl or a fixed "/pfu/" path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Templating;
using VerticalPlatform.Core.Web.Dto.GuidedBrowser;
using VerticalPlatform.Extensibility;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using PrebuiltGuidedBrowseEntity = VerticalPlatform.Core.Data.Entities.PrebuiltGuidedBrowse;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;


namespace ObmeMex.Modules.GuidedBrowse
{
    /// <summary>
    /// UI for displaying/collecting precreated guided browse options
    /// </summary>
    public partial class PrebuiltGuidedBrowse : ModuleBase, IBreadcrumbProvider, IContentMetadataProvider
    {
        #region Fields

        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Guided browse loaded from "gbid". For a Ranged browse its first search group has already
        /// been removed, so index 0 here is the group after the range group. Stays null when "gbid"
        /// is missing or not an integer, and OnLoad then marks the module empty.
        /// </summary>
        private GuidedBrowseInformation _guidedBrowseInfo;
        /// <summary>
        /// Segment whose RangeIndex matches _optionSegmentPageIndex for the current letter. It is
        /// set only by BuildCurrentOptionsSegmentsHtml and stays null when none matches or when
        /// that method does not run, for example when "all" is chosen.
        /// </summary>
        private PrebuiltGuidedBrowseEntity _prebuiltGuidedBrowseInfo;
        private FixedUrl _categoryFixedUrl;
        /// <summary>
        /// Letter-index choice from "gbmis": "all", "num" (sent to the service as "#"), a letter,
        /// or empty when the parameter is absent.
        /// </summary>
        private string _mainIndexSelection = string.Empty;
        /// <summary>
        /// RangeIndex of the chosen option segment from "gbspi". It defaults to 0, which is the
        /// first segment.
        /// </summary>
        private int _optionSegmentPageIndex;
        /// <summary>
        /// Index into _guidedBrowseInfo.GuidedBrowseSearchGroups from "gbcgi", counted after any
        /// Ranged group removal. It defaults to 0.
        /// </summary>
        private int _currentGroupIndex;
        /// <summary>
        /// ID of the selected option that belongs to the Ranged starting group, or 0 when there is
        /// none. Callers test it with "&gt; 0" before using _previousSelection.
        /// </summary>
        private int _searchOptionListSelection;
        /// <summary>
        /// Option IDs from "soids" in query-string order, duplicates kept. _selectedSearchOptions
        /// holds the matching entities at the same positions.
        /// </summary>
        private List<int> _selectedOptions = new List<int>();
        private List<SearchOption> _selectedSearchOptions = new List<SearchOption>();
        /// <summary>
        /// Entity for _searchOptionListSelection. It is set together with that field, so it is
        /// non-null whenever the field is above 0, which GenerateSegmentName relies on.
        /// </summary>
        private SearchOption _previousSelection;
        private string _browseCategoryPage;
        /// <summary>
        /// Set only when no guided browse was loaded or the loaded one is not prebuilt.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Filled by BuildPageTitle. GetBreadcrumb reuses it, so it is empty if the breadcrumb is
        /// requested before OnLoad has run.
        /// </summary>
        private string _title = string.Empty;
        #endregion Fields

        #region Controls

        /// <summary>
        /// Each fragment has a container, whose Visible flag the render methods turn off, and a
        /// Literal that receives the generated HTML.
        /// </summary>
        protected HtmlGenericControl guidedBrowseCurrentOptionSegmentsTitle;
        protected Literal ltlCurrentOptionSegmentsTitle;
        protected HtmlGenericControl guidedBrowseAlphabeticalIndex;
        protected Literal ltlAlphabeticalIndex;
        protected HtmlGenericControl guidedBrowseCurrentOptionsSegments;
        protected Literal ltlCurrentOptionsSegments;
        protected HtmlGenericControl guidedBrowseNextLevelOptions;
        protected Literal ltlNextLevelOptions;
        protected HtmlGenericControl guidedBrowseResults;
        protected Literal ltlResults;

        #endregion Controls

        #region Properties

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #endregion Properties

        #region Methods

        // Protected Methods

        protected override void OnLoad(EventArgs e)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            base.OnLoad(e);

            // Only prebuilt guided browses are rendered. A null _guidedBrowseInfo also lands in
            // the else branch.
            if (_guidedBrowseInfo != null && _guidedBrowseInfo.GuidedBrowse.Prebuilt)
            {
                // Order matters: RenderCurrentOptionsSegments sets _prebuiltGuidedBrowseInfo, and
                // BuildPageTitle must come after it to include the chosen segment in the title.
                RenderAlphabeticalIndex();
                RenderCurrentOptionsSegments();
                RenderResults();
                RenderNextLevelOptions();
                BuildPageTitle(); 
            }
            else
            {
                // Reported through IsEmpty so the host can treat the module as having no content.
                _isEmpty = true;
            }

            UpdateDependentModules();

            stopwatch.Stop();
            // Elapsed milliseconds for the whole load phase, including the service calls made by
            // the render methods.
            this.LogTime((int)(stopwatch.ElapsedMilliseconds), "Load", null);
        }

        /// <summary>
        /// Query-string state is read during Init so every field is ready before OnLoad renders.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            base.OnInit(e);
            ReadParametersFromQueryString();
            stopwatch.Stop();
            this.LogTime((int)(stopwatch.ElapsedMilliseconds), "Init", null);
        }

        // Private Methods

        private void ReadParametersFromQueryString()
        {
            // "soids" is a comma-separated list. Entries that do not parse are skipped, so
            // "12,abc,7" yields the IDs 12 and 7, and an empty or missing value leaves both lists
            // empty.
            string optionIds = Request.QueryString["soids"];
            if (!string.IsNullOrEmpty(optionIds))
            {
                foreach (var item in optionIds.Split(','))
                {
                    int optionId = 0;
                    bool convertResult = int.TryParse(item, out optionId);
                    if (convertResult)
                    {
                        _selectedOptions.Add(optionId);
                        // Each parsed ID gets its entity looked up here, keeping _selectedOptions
                        // and _selectedSearchOptions in step.
                        _selectedSearchOptions.Add(_searchCategoryService.GetSearchOption(optionId));
                    }
                }

            }
            int guidedBrowseId;
            // Without a valid "gbid" no guided browse is loaded, but the later parameters are
            // still read.
            bool result = int.TryParse(Request.QueryString["gbid"], out guidedBrowseId);

            if (result)
            {
                var guidedBrowseInfo = _searchCategoryService.GetEnabledGuidedBrowseInformationById(guidedBrowseId);

                // An ID that resolves to no enabled guided browse ends the request as a 404.
                if (guidedBrowseInfo.GuidedBrowse == null)
                {
                    throw new PageNotFoundException(404, "Guided browse not found", 404);
                }

                // UnRanged keeps all groups. Ranged treats group 0 as the range-selection group
                // and drops it after reading the selection.
                switch (guidedBrowseInfo.GuidedBrowse.StartingMethod)
                {
                    case GuidedBrowseStartingMethod.UnRanged:
                        _guidedBrowseInfo = guidedBrowseInfo;
                        break;
                    // For Ranged, the option chosen in the first group becomes the range selection
                    // that filters segment lookups and appears in segment names.
                    case GuidedBrowseStartingMethod.Ranged:
                        if (guidedBrowseInfo.GuidedBrowse != null)
                        {
                            if (guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                            {
                                GuidedBrowseSearchGroup searchGroup = guidedBrowseInfo.GuidedBrowseSearchGroups[0].GuidedBrowseSearchGroup;
                                SearchOptionCollection searchOptionsWithinGroup = _searchCategoryService.GetSearchOptionsBySearchGroupId(searchGroup.SearchGroupId);
                                // Takes the first selected ID, in query-string order, that belongs
                                // to the first group. Later IDs from that group are ignored for
                                // this purpose.
                                foreach (var item in _selectedOptions)
                                {
                                    if (searchOptionsWithinGroup.FirstOrDefault(x => x.Id == item) != null)
                                    {
                                        _searchOptionListSelection = item;
                                        _previousSelection = _searchCategoryService.GetSearchOption(item);
                                        break;
                                    }
                                }
                            }
                        }
                        // After removal, every index into GuidedBrowseSearchGroups, including
                        // _currentGroupIndex and the [0] lookups, refers to the groups after the
                        // range group.
                        guidedBrowseInfo.GuidedBrowseSearchGroups.RemoveAt(0);
                        _guidedBrowseInfo = guidedBrowseInfo;
                        break;
                }

                // GenerateResultLink needs this fixed URL of the category for every result link.
                _categoryFixedUrl = _fixedUrlService.GetFixedUrl(ContentType.SearchCategory, _guidedBrowseInfo.Category.Id);
            }

            // An empty or missing "gbmis" keeps the empty default.
            if (!string.IsNullOrEmpty(Request.QueryString["gbmis"]))
            {
                _mainIndexSelection = Request.QueryString["gbmis"];
            }

            int pageIndex;
            // A non-integer "gbspi" leaves the page index at 0.
            result = int.TryParse(Request.QueryString["gbspi"], out pageIndex);
            if (result)
            {
                _optionSegmentPageIndex = pageIndex;
            }

            int groupIndex;
            // A non-integer "gbcgi" leaves the group index at 0.
            result = int.TryParse(Request.QueryString["gbcgi"], out groupIndex);
            if (result)
            {
                _currentGroupIndex = groupIndex;
            }

            // generate shared url data
            VerticalPlatform.Core.Data.Entities.Page browseCategoryPage = _siteService.GetPage(this.SiteId, "BrowseCategory");
            // Base URL passed to UrlBuilder.GetGuidedBrowseUrl by every guided browse link on this
            // control. It is resolved from the site page named "BrowseCategory".
            _browseCategoryPage = this.GenerateNavigateUrl(ContentType.UrlNode, browseCategoryPage.Id);
        }

        #region Render Methods

        /// <summary>
        /// Letter index shown only for Ranged browses, rendered as a list of anchors.
        /// </summary>
        private void RenderAlphabeticalIndex()
        {
            using (StringWriter content = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(content))
                {

                    // UnRanged writes nothing, so the buffer stays empty and the container is
                    // hidden twice, which has no further effect.
                    if (_guidedBrowseInfo.GuidedBrowse.StartingMethod == GuidedBrowseStartingMethod.UnRanged)
                    {
                        guidedBrowseAlphabeticalIndex.Visible = false;
                    }
                    else
                    {
                        // build HTML string
                        BuildAlphabeticalIndexHtml(htmlWriter);
                    }

                    // BuildAlphabeticalIndexHtml writes nothing when no letters have segments, and
                    // that case also hides the container.
                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        // display generate HTML
                        ltlAlphabeticalIndex.Text = content.ToString();
                    }
                    else
                    {
                        guidedBrowseAlphabeticalIndex.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Segment list for the current letter. Hidden when "all" is chosen because the results
        /// then show every segment.
        /// </summary>
        private void RenderCurrentOptionsSegments()
        {
            using (StringWriter content = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(content))
                {
                    // Skipping the build here also leaves _prebuiltGuidedBrowseInfo null, so the
                    // title falls back to "All".
                    if (_mainIndexSelection == "all")
                    {
                        guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                    else
                    {
                        // build HTML string
                        BuildCurrentOptionsSegmentsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        // display generate HTML
                        ltlCurrentOptionsSegments.Text = content.ToString();
                    }
                    else
                    {
                        guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Results area: with "all" it lists every segment grouped by letter, otherwise the search
        /// options inside the chosen segment.
        /// </summary>
        private void RenderResults()
        {
            using (StringWriter content = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(content))
                {
                    // "all" needs only the range selection, not the other selected options.
                    if (_mainIndexSelection == "all")
                    {
                        // build HTML string that does not require preselected search terms
                        BuildAllOptionSegmentsHtml(htmlWriter);
                    }
                    else
                    {
                        // build HTML string of the results for the selected segment
                        BuildResultsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        // display generate HTML
                        ltlResults.Text = content.ToString();
                    }
                    else
                    {
                        guidedBrowseResults.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Follow-up option list for the next search group, hidden when "all" is chosen.
        /// </summary>
        private void RenderNextLevelOptions()
        {
            using (StringWriter content = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(content))
                {
                    if (_mainIndexSelection == "all")
                    {
                        guidedBrowseNextLevelOptions.Visible = false;
                    }
                    else
                    {
                        // build HTML string
                        BuildNextLevelOptionsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        // display generate HTML
                        ltlNextLevelOptions.Text = content.ToString();
                    }
                    else
                    {
                        guidedBrowseNextLevelOptions.Visible = false;
                    }
                }
            }
        }

        #endregion Render Methods

        #region Build HTML Methods

        /// <summary>
        /// Letters are the distinct StartCharacter values of segments that contain at least one
        /// option, filtered by the range selection. They keep the order the service returns them
        /// in.
        /// </summary>
        private void BuildAlphabeticalIndexHtml(HtmlTextWriter htmlWriter)
        {
            // The selection is passed as text even when it is 0, giving "0" when no range option
            // is selected.
            List<string> segments = _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, _searchOptionListSelection.ToString(CultureInfo.InvariantCulture))
                .Where(x => x.AllSearchOptionIds != string.Empty).Select(x => x.StartCharacter).Distinct().ToList();

            // Don't display anything if we don't have enough options to display
            if (segments.Count > 0)
            {
                string styling = string.Empty;

                // open unordered list
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                #region "All" link

                // open list item
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                // "All" is always the first link whenever at least one letter exists. It is marked
                // active when _mainIndexSelection is "all".
                styling = GetAnchorTagCss("all");
                RenderAnchorTag(htmlWriter, "All", GetGuidedBrowseUrlFromAlphabeticalIndexLinks("all"), styling);
                // close list item
                htmlWriter.RenderEndTag();

                #endregion

                #region "Number index" link

                // "#" stands for segments that start with a non-letter. Its link uses the query
                // value "num", and GetAnchorTagCss compares against "num".
                if (segments.Contains('#'.ToString()))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    styling = GetAnchorTagCss("num");
                    RenderAnchorTag(htmlWriter, '#'.ToString(), GetGuidedBrowseUrlFromAlphabeticalIndexLinks("num"), styling);

                    // close list item
                    htmlWriter.RenderEndTag();
                    // Removed so the loop below does not render "#" a second time.
                    segments.Remove('#'.ToString());
                }

                #endregion
                #region others link

                // Each remaining letter links with itself as the "gbmis" value. GetAnchorTagCss
                // compares case-sensitively, so "b" in the URL would not mark "B" active.
                foreach (var segment in segments)
                {
                    // open list item
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    string url = GetGuidedBrowseUrlFromAlphabeticalIndexLinks(segment);
                    styling = GetAnchorTagCss(segment);
                    RenderAnchorTag(htmlWriter, segment, url, styling);

                    // close list item
                    htmlWriter.RenderEndTag();
                }
                #endregion
                // close unordered list
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Looks up the segments for the current letter, records the chosen one for the title and
        /// breadcrumb, renders the group heading, and lists segments only when there is more than
        /// one.
        /// </summary>
        private void BuildCurrentOptionsSegmentsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null)
            {
                if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                {
                    // evaluate current search group
                    GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[0];

                    // An empty string asks the service for segments without a range filter. A
                    // selection such as 42 becomes "42".
                    string preSelectOptionString = string.Empty;
                    if (_searchOptionListSelection > 0)
                    {
                        preSelectOptionString = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
                    }

                    // "num" in the URL maps to the "#" bucket the service stores non-letter
                    // segments under.
                    string alphaIndex = _mainIndexSelection;
                    if (_mainIndexSelection == "num")
                    {
                        alphaIndex = "#";
                    }

                    // get current guided browse index
                    PrebuiltGuidedBrowseCollection browseInfoCollection = _searchCategoryService.GetPrebuiltGuidedBrowseSearchInformation(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, alphaIndex, preSelectOptionString);
                    // A RangeIndex that matches no segment leaves this null, and the title then
                    // has no segment text.
                    _prebuiltGuidedBrowseInfo = browseInfoCollection.FirstOrDefault(x => x.RangeIndex == _optionSegmentPageIndex);

                    // render title
                    RenderCurrentOptionSegmentsTitle(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);
                    
                    // for generating currently displayed option segments
                    if (browseInfoCollection.Count > 1)
                    {
                        // render list
                        BuildCurrentOptionsSegmentsListHtml(browseInfoCollection, htmlWriter);
                    }
                    else
                    {
                        // With a single segment or none there is nothing to choose. The heading
                        // stays visible only for Ranged browses, where it still labels the range
                        // group's results.
                        if (_guidedBrowseInfo.GuidedBrowse.StartingMethod != GuidedBrowseStartingMethod.Ranged)
                        {
                            guidedBrowseCurrentOptionSegmentsTitle.Visible = false;
                        }
                        guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the group heading into its own Literal, separate from the segment list. An empty
        /// heading hides only the Literal, not its container.
        /// </summary>
        private void RenderCurrentOptionSegmentsTitle(GuidedBrowseSearchGroup guidedBrowseSearchGroup)
        {
            // start output
            using (StringWriter content = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(content))
                {

                    // build HTML string
                    RenderSearchGroupHeading(guidedBrowseSearchGroup, htmlWriter);

                    if (!string.IsNullOrEmpty(content.ToString()))
                    {
                        // display generate HTML
                        ltlCurrentOptionSegmentsTitle.Text = content.ToString();
                    }
                    else
                    {
                        ltlCurrentOptionSegmentsTitle.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// One anchor per segment, with the one matching _optionSegmentPageIndex styled
        /// "selected_segment".
        /// </summary>
        private void BuildCurrentOptionsSegmentsListHtml(PrebuiltGuidedBrowseCollection browseInfoCollection, HtmlTextWriter htmlWriter)
        {
            // open unordered list
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (PrebuiltGuidedBrowseEntity option in browseInfoCollection)
            {
                // open list item
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                // HtmlTextWriter applies pending attributes to the next RenderBeginTag. They are
                // added after the li opens so they land on the anchor and not on the li.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateSegmentLink(option));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, GenerateSegmentName(option));
                // Only one segment can match because the comparison is against a single page
                // index.
                if (option.RangeIndex == _optionSegmentPageIndex)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected_segment");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
                }
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateSegmentName(option));
                htmlWriter.RenderEndTag();

                // close list item
                htmlWriter.RenderEndTag();
            }

            // close unordered list
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Shown only at group index 0. Deeper group indexes with "all" render nothing here, and
        /// the results container is then hidden.
        /// </summary>
        private void BuildAllOptionSegmentsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null)
            {
                // The heading is rendered even when the service returns no segments afterwards.
                if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0 && _currentGroupIndex == 0)
                {
                    // evaluate current search group
                    GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[0];

                    // render title
                    RenderCurrentOptionSegmentsTitle(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);

                    string preSelectOptionString = string.Empty;
                    if (_searchOptionListSelection > 0)
                    {
                        preSelectOptionString = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
                    }
                    // All segments for every letter, filtered only by the range selection.
                    PrebuiltGuidedBrowseCollection browseInfoCollection = _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, preSelectOptionString);

                    // bail if there are no segments that match
                    if (browseInfoCollection.Count > 0)
                    {
                        // now split out to first alpha values
                        Dictionary<char, PrebuiltGuidedBrowseCollection> browseInfoByName = PrepareKeyedOptionSegments(browseInfoCollection);

                        // render alpha index segments
                        BuildAllOptionSegmentsListHtml(browseInfoByName, htmlWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Groups option segments by the first character of their name and prepares them into a dictionary
        /// </summary>
        /// <param name="browseInfoCollection"></param>
        /// <returns></returns>
        private Dictionary<char, PrebuiltGuidedBrowseCollection> PrepareKeyedOptionSegments(PrebuiltGuidedBrowseCollection browseInfoCollection)
        {
            Dictionary<char, PrebuiltGuidedBrowseCollection> browseInfoByName = new Dictionary<char, PrebuiltGuidedBrowseCollection>();
            foreach (PrebuiltGuidedBrowseEntity option in browseInfoCollection)
            {
                char startChar = option.StartCharacter[0];

                // Keys are upper-cased so "a" and "A" segments share one list. StartCharacter
                // values "a", "A", "b" give 'A' with two segments and 'B' with one. StartCharacter
                // must be non-empty, because [0] throws on an empty string.
                if (!browseInfoByName.ContainsKey(Char.ToUpper(startChar, CultureInfo.InvariantCulture)))
                {
                    browseInfoByName.Add(Char.ToUpper(startChar, CultureInfo.InvariantCulture), new PrebuiltGuidedBrowseCollection());
                }
                browseInfoByName[Char.ToUpper(startChar, CultureInfo.InvariantCulture)].Add(option);
            }
            return browseInfoByName;
        }

        /// <summary>
        /// For each letter key: an anchor for the letter followed by a list of its segments, all
        /// styled "segment" because nothing is selected in "all" mode.
        /// </summary>
        private void BuildAllOptionSegmentsListHtml(Dictionary<char, PrebuiltGuidedBrowseCollection> browseInfoByName, HtmlTextWriter htmlWriter)
        {
            // Letters appear in the dictionary's enumeration order, not sorted.
            foreach (KeyValuePair<char, PrebuiltGuidedBrowseCollection> kvp in browseInfoByName)
            {
                // show letter index link
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateIndexLink(kvp.Key));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, kvp.Key.ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "all_segment_index");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(kvp.Key.ToString());
                htmlWriter.RenderEndTag();

                // open unordered list
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                // Segment links from GenerateSegmentLink reset the group index to 0 and jump to
                // the segment's own letter and page.
                foreach (PrebuiltGuidedBrowseEntity option in kvp.Value)
                {
                    // open list item
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateSegmentLink(option));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, GenerateSegmentName(option));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(GenerateSegmentName(option));
                    htmlWriter.RenderEndTag();

                    // close list item
                    htmlWriter.RenderEndTag();
                }

                // close unordered list
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Erroneous naming, in actuality this generates the LEVEL 2 option list
        /// </summary>
        /// <param name="htmlWriter"></param>
        private void BuildNextLevelOptionsHtml(HtmlTextWriter htmlWriter)
        {
            // With groups [A, B] and _currentGroupIndex 0, next is 1 and group B is offered as the
            // next level. With index 1 there is no next group, so group B is shown again as the
            // current level with its selection marked.
            int next = _currentGroupIndex + 1;
            if (_guidedBrowseInfo.GuidedBrowse != null)
            {
                // Only the branch below renders a "next" list. Its links advance the group index
                // by one.
                if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > next)
                {
                    
                    // evaluate current search group
                    GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[next];

                    // list the search options associated with the search group
                    SearchOptionCollection searchOptions = _searchCategoryService.GetGuidedBrowseOptions(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);

                    // Disabled options are dropped and the rest are sorted by name. When none
                    // remain, neither heading nor list is written, and the container is hidden.
                    SearchOptionCollection searchOptionsSorted = new SearchOptionCollection();
                    searchOptionsSorted.AddRange(searchOptions.Where(x => x.Enabled == true).OrderBy(x => x.Name).ToList());

                    if (searchOptionsSorted.Count > 0)
                    {
                        // render title
                        RenderSearchGroupHeading(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, htmlWriter);

                        // render list
                        BuildNextLevelOptionsListHtml(searchOptionsSorted, htmlWriter);
                    }
                }
                else
                {
                    // With a single group there is no other group to combine with, so nothing is
                    // written and the container is hidden.
                    if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 1)
                    {
                        // evaluate current search group
                        GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[_currentGroupIndex];

                        // list the search options associated with the search group
                        SearchOptionCollection searchOptions = _searchCategoryService.GetGuidedBrowseOptions(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);

                        // Same filtering and ordering as the next-level branch, applied to the
                        // group at the current index.
                        SearchOptionCollection searchOptionsSorted = new SearchOptionCollection();
                        searchOptionsSorted.AddRange(searchOptions.Where(x => x.Enabled == true).OrderBy(x => x.Name).ToList());
                        
                        if (searchOptionsSorted.Count > 0)
                        {
                            // render title
                            RenderSearchGroupHeading(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, htmlWriter);

                            // render list
                            BuildCurrentLevelOptionsListHtml(searchOptionsSorted, htmlWriter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists only options that would still lead to a non-empty segment at the current letter
        /// and page when combined with the current selection.
        /// </summary>
        private void BuildNextLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            string alphaIndex = _mainIndexSelection;
            if (_mainIndexSelection == "num")
            {
                alphaIndex = "#";
            }

            // open unordered list
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (var searchOption in searchOptions)
            {
                // The candidate replaces any selected option from its own group. If 42 is the
                // candidate and the selection is 17 (other group) and 90 (same group), the set
                // becomes 42 and 17.
                List<int> checkId = new List<int>() { searchOption.Id };
                checkId.AddRange(_selectedSearchOptions.Where(x => x.SearchGroupId != searchOption.SearchGroupId).Select(x => x.Id));
                checkId.Sort();
                string combinedIds = StringHelper.GetCommaSeparatedString(checkId, x => x);

                // Sorting makes the key the same whatever order the options were selected in, so
                // 17 and 42 always map to the same segment lookup.
                var entries = _searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, alphaIndex, combinedIds, _optionSegmentPageIndex);

                if (entries != null)
                {
                    // A missing segment or one with no options hides the candidate, so users are
                    // never offered a dead end.
                    if (entries.AllSearchOptionIds != string.Empty)
                    {
                        // open list item
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateNextOptionLink(searchOption));
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "next_level_option");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(searchOption.Name);
                        htmlWriter.RenderEndTag();

                        // close list item
                        htmlWriter.RenderEndTag();
                    }
                }
            }

            // close unordered list
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Same filtering as BuildNextLevelOptionsListHtml, but links keep the current group index
        /// and already selected options get an extra class.
        /// </summary>
        private void BuildCurrentLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            string alphaIndex = _mainIndexSelection;
            if (_mainIndexSelection == "num")
            {
                alphaIndex = "#";
            }

            // open unordered list
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (var searchOption in searchOptions)
            {
                // Built the same way as in BuildNextLevelOptionsListHtml: the candidate plus
                // selections from other groups, sorted.
                List<int> checkId = new List<int>() { searchOption.Id };
                checkId.AddRange(_selectedSearchOptions.Where(x => x.SearchGroupId != searchOption.SearchGroupId).Select(x => x.Id));
                checkId.Sort();
                string hello = StringHelper.GetCommaSeparatedString(checkId, x => x);

                var entry = _searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, alphaIndex, hello, _optionSegmentPageIndex);

                if (entry != null)
                {
                    if (entry.AllSearchOptionIds != string.Empty)
                    {
                        // open list item
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                        string styles = "next_level_option";
                        // A selected option gets the class "next_level_option selected_segment",
                        // so it can be styled as the current choice.
                        if (_selectedOptions.Contains(searchOption.Id))
                        {
                            styles = styles + " " + "selected_segment";
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateCurrentOptionLink(searchOption));
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, styles);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(searchOption.Name);
                        htmlWriter.RenderEndTag();
                        
                        // close list item
                        htmlWriter.RenderEndTag();
                    }
                }
            }

            // close unordered list
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Loads the segment identified by the letter, the page index and the full selected-ID
        /// string, then lists the options it contains.
        /// </summary>
        private void BuildResultsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null)
            {
                if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > _currentGroupIndex)
                {
                    string optionIds = string.Empty;
                    // The IDs keep query-string order and are not sorted here, unlike the ID
                    // strings built for candidates. An empty selection sends an empty string.
                    if (_selectedOptions.Count > 0)
                    {
                        optionIds = StringHelper.GetCommaSeparatedString(_selectedOptions, x => x);
                    }

                    string alphaIndex = _mainIndexSelection;
                    if (_mainIndexSelection == "num")
                    {
                        alphaIndex = "#";
                    }

                    // The segment lookup uses the same letter mapping and page index as the
                    // segment list.
                    PrebuiltGuidedBrowseEntity entry = _searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.PrebuiltRanged, _guidedBrowseInfo.GuidedBrowse.Id, alphaIndex, optionIds, _optionSegmentPageIndex);

                    // For generating results
                    SearchOptionCollection result = new SearchOptionCollection();
                    // With no segment, the result stays empty but is still rendered.
                    if (entry != null)
                    {
                        result.AddRange(_searchCategoryService.GetSearchOptions(entry.AllSearchOptionIds).OrderBy(s => s.Name));
                    }
                
                    // Even an empty result writes two ul elements, so the buffer is non-empty and
                    // the results container stays visible.
                    BuildResultsListHtml(result, htmlWriter);
                }
            }
        }

        private void BuildResultsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            // set-up
            int splitLimit;
            // The first column gets the extra item on odd counts: 5 options split 3 and 2, 4
            // options split 2 and 2, and 0 options leave both lists empty.
            if (searchOptions.Count % 2 > 0)
            {
                splitLimit = (searchOptions.Count / 2) + 1;
            }
            else
            {
                splitLimit = (searchOptions.Count / 2);
            }

            // column 1
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column1");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < splitLimit; i++)
            {
                // The title attribute uses a decoded, tag-stripped name. The link body writes the
                // name from GenerateResultName as returned.
                string displayName = Server.HtmlDecode(GenerateResultName(searchOptions[i]));
                displayName = VerticalPlatform.Core.Helpers.StringHelper.RemoveHtmlTags(displayName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[i]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, displayName);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[i]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();

            // column 2
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column2");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            // Continues from splitLimit, so every option appears in exactly one column.
            for (int i = splitLimit; i < searchOptions.Count; i++)
            {
                string displayName = Server.HtmlDecode(GenerateResultName(searchOptions[i]));
                displayName = VerticalPlatform.Core.Helpers.StringHelper.RemoveHtmlTags(displayName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[i]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, displayName);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[i]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
        }

        #endregion Build HTML Methods

        #region Generate Link Methods

        /// <summary>
        /// Links keep the range selection, reset the group index to 0 and open the segment's own
        /// letter and RangeIndex.
        /// </summary>
        private string GenerateSegmentLink(PrebuiltGuidedBrowseEntity browseInfo)
        {
            string optionIds = null;
            if (_searchOptionListSelection > 0)
            {
                optionIds = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
            }

            // "#" is sent as "num", the same value the letter index uses.
            string alpha = browseInfo.StartCharacter;
            if (alpha == '#'.ToString())
            {
                alpha = "num";
            }

            // optionIds is null when there is no range selection.
            return UrlBuilder.GetGuidedBrowseUrl(
                _browseCategoryPage, 
                _guidedBrowseInfo.GuidedBrowse.Id, 
                _guidedBrowseInfo.Category.Id, 
                alpha, 
                new int?(0), 
                new int?(browseInfo.RangeIndex),
                optionIds
            );
        }

        /// <summary>
        /// Links from the letter headings in "all" mode go to that letter's first segment page
        /// while keeping the current group index.
        /// </summary>
        private string GenerateIndexLink(char selectedCharactor)
        {
            string optionIds = null;
            if (_searchOptionListSelection > 0)
            {
                optionIds = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
            }

            string result = string.Empty;
            // A non-letter key, such as '#' or a digit, links to the "num" bucket.
            if (char.IsLetter(selectedCharactor))
            {
                result = UrlBuilder.GetGuidedBrowseUrl(
                    _browseCategoryPage, 
                    _guidedBrowseInfo.GuidedBrowse.Id, 
                    _guidedBrowseInfo.Category.Id, 
                    selectedCharactor.ToString(), 
                    new int?(_currentGroupIndex), 
                    new int?(0),
                    optionIds
                );
            }
            else
            {
                result = UrlBuilder.GetGuidedBrowseUrl(
                    _browseCategoryPage, 
                    _guidedBrowseInfo.GuidedBrowse.Id, 
                    _guidedBrowseInfo.Category.Id, 
                    "num", 
                    new int?(_currentGroupIndex), 
                    new int?(0),
                    optionIds
                );
            }

            return result;
        }

        /// <summary>
        /// Link that adds the option to the selection, replacing any option from the same group,
        /// and moves to the next search group.
        /// </summary>
        private string GenerateNextOptionLink(SearchOption searchOption)
        {
            // get list of current search options including the new one
            SearchOptionCollection currentOptions = GetCurerntOptionsList(searchOption);

            // The new option comes first in the string, followed by the retained selections.
            string newOptionIds = UrlHelper.GenerateSelectedOptionsString(currentOptions);

            return UrlBuilder.GetGuidedBrowseUrl
            (
                _browseCategoryPage,
                _guidedBrowseInfo.GuidedBrowse.Id,
                 _guidedBrowseInfo.Category.Id,
                 _mainIndexSelection,
                 new int?(_currentGroupIndex + 1),
                 new int?(this._optionSegmentPageIndex),
                 newOptionIds
            );
        }

        /// <summary>
        /// Same as GenerateNextOptionLink except the group index stays, so choosing an option in
        /// the current-level list swaps the selection in place.
        /// </summary>
        private string GenerateCurrentOptionLink(SearchOption searchOption)
        {
            // get list of current search options including the new one
            SearchOptionCollection currentOptions = GetCurerntOptionsList(searchOption);

            string newOptionIds = UrlHelper.GenerateSelectedOptionsString(currentOptions);

            return UrlBuilder.GetGuidedBrowseUrl
            (
                _browseCategoryPage,
                _guidedBrowseInfo.GuidedBrowse.Id,
                 _guidedBrowseInfo.Category.Id,
                 _mainIndexSelection,
                 new int?(_currentGroupIndex),
                 new int?(this._optionSegmentPageIndex),
                 newOptionIds
            );
        }

        /// <summary>
        /// Result links leave the guided browse for the category's fixed-URL search page. The path
        /// has the form "/pfu/{fixed URL ID}/soids/{option IDs}/{category name}/{option names}".
        /// </summary>
        private string GenerateResultLink(SearchOption searchOption)
        {
            // get list of current search options including the new one
            SearchOptionCollection currentOptions = GetCurerntOptionsList(searchOption);

            // _categoryFixedUrl is set only when "gbid" was valid, which OnLoad requires before
            // any result is rendered.
            return
                "/pfu/" +
                _categoryFixedUrl.Id +
                "/" +
                
                "soids" +
                "/" +
                UrlHelper.GenerateSelectedOptionsString(currentOptions) +
                "/" +
                
                UrlHelper.RemoveSpecialCharacters(_guidedBrowseInfo.Category.Name) +
                "/" +
                UrlHelper.GenerateSelectedOptionNamesString(currentOptions);
        }

        #endregion Generate Link Methods

        /// <summary>
        /// Builds a segment label from the first word of each boundary option's name, each followed
        /// by the range selection's name.
        /// </summary>
        private string GenerateSegmentName(PrebuiltGuidedBrowseEntity browseInfo)
        {
            string result = string.Empty;
            string previousName = string.Empty;
            // Without a range selection the suffix is empty and the label keeps its inner spaces,
            // for example "Alpha  - Delta ".
            if (_searchOptionListSelection > 0)
            {
                previousName = _previousSelection.Name;
            }

            // A one-option segment shows a single name. With start "Alpha One", end "Delta Two"
            // and range selection "Widgets", the label is "Alpha Widgets - Delta Widgets".
            if (browseInfo.StartSearchOptionId == browseInfo.EndSearchOptionId)
            {
                result = browseInfo.StartSearchOptionName.Split(new char[] { ' ' })[0].ToString() + " " + previousName;
            }
            else
            {
                result = browseInfo.StartSearchOptionName.Split(new char[] { ' ' })[0].ToString() + " " + previousName + " - "
                    + browseInfo.EndSearchOptionName.Split(new char[] { ' ' })[0].ToString() + " " + previousName;
            }

            return result;
        }

        /// <summary>
        /// Appends the result option to all current selections, without removing same-group
        /// options, and lets the service build the title text.
        /// </summary>
        private string GenerateResultName(SearchOption searchOption)
        {
            SearchOptionCollection searchOptions = new SearchOptionCollection();
            searchOptions.AddRange(_selectedSearchOptions);
            searchOptions.Add(searchOption);

            string titleInfo = _searchCategoryService.BuildGuidedBrowseLinkTitle(_guidedBrowseInfo, searchOptions);
            // Trim removes the outer spaces left when the prefix or suffix is empty.
            return (_guidedBrowseInfo.GuidedBrowse.Prefix + " " + titleInfo + " " + _guidedBrowseInfo.GuidedBrowse.Suffix).Trim();
        }

        /// <summary>
        /// returns list of current options with the exclusion of options from the same search group as new search option
        /// </summary>
        /// <param name="newSearchOption"></param>
        /// <returns></returns>
        private SearchOptionCollection GetCurerntOptionsList(SearchOption newSearchOption)
        {
            // The new option is placed first. With selections 17 (group A) and 90 (group B),
            // adding 55 from group B gives 55 then 17.
            SearchOptionCollection newOptions = new SearchOptionCollection();
            newOptions.Add(newSearchOption);
            newOptions.AddRange(_selectedSearchOptions.Where(s => s.SearchGroupId != newSearchOption.SearchGroupId));

            return newOptions;
        }

        /// <summary>
        /// Generates heading UI for big displays
        /// </summary>
        private void RenderSearchGroupHeading(GuidedBrowseSearchGroup guidedBrowseSearchGroup, HtmlTextWriter htmlWriter)
        {
            // Nothing is written when both name and description are empty. Callers that check for
            // empty output then hide their container.
            if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name) || !string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guidedBrowseHeading");
                htmlWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Div);

                if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name))
                {
                    htmlWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.H5);
                    htmlWriter.Write(guidedBrowseSearchGroup.Name);
                    htmlWriter.RenderEndTag();
                }

                if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
                {
                    htmlWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Span);
                    htmlWriter.Write(guidedBrowseSearchGroup.Description);
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// With _mainIndexSelection "B", the label "B" gets "index_letter active" and every other
        /// label gets "index_letter".
        /// </summary>
        private string GetAnchorTagCss(string tagLabel)
        {
            string styling = "index_letter";
            if (_mainIndexSelection == tagLabel)
            {
                styling = styling + " " + "active";
            }
            return styling;
        }

        /// <summary>
        /// Writes one anchor. The class attribute is left out when classes is empty.
        /// </summary>
        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // Unlike the other anchors in this control, the label here goes through
            // WriteEncodedText.
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Letter-index links reset the group index and segment page to 0. They pass the range
        /// selection as text, so "0" is sent when none is selected.
        /// </summary>
        private string GetGuidedBrowseUrlFromAlphabeticalIndexLinks(string mainIndexSelection)
        {
            return UrlBuilder.GetGuidedBrowseUrl(_browseCategoryPage, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id,
                        mainIndexSelection, 0, 0, _searchOptionListSelection.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Collects the guided browse, the segmented group with the chosen segment text, and one
        /// entry per selected option into a GuidedBrowseDetail, then runs a title template over it.
        /// </summary>
        private void BuildPageTitle()
        {
            // Fetched again here rather than reusing _guidedBrowseInfo, whose group list may have
            // had its first entry removed.
            var guidedbrowseInfo = _searchCategoryService.GetGuidedBrowseInformationById(_guidedBrowseInfo.GuidedBrowse.Id);

            GuidedBrowseDetail guidedBrowseInfo = new GuidedBrowseDetail();
            guidedBrowseInfo.GuidedBrowse = guidedbrowseInfo.GuidedBrowse;
            guidedBrowseInfo.Category = guidedbrowseInfo.Category;

            // find the correct index into the search group collection
            int groupCollectionIndex = -1;
            // Mirrors ReadParametersFromQueryString, which treats group 0 of a Ranged browse as
            // the range group. Index 1 therefore picks the group whose segments are shown. Any
            // other starting method adds no segment detail.
            switch (guidedbrowseInfo.GuidedBrowse.StartingMethod)
            {
                case GuidedBrowseStartingMethod.UnRanged:
                    groupCollectionIndex = 0;
                    break;
                case GuidedBrowseStartingMethod.Ranged:
                    groupCollectionIndex = 1;
                    break;
            }

            // generate current group information
            if (groupCollectionIndex >= 0 && guidedbrowseInfo.GuidedBrowseSearchGroups.Count > groupCollectionIndex)
            {
                // get current group state
                SearchGroup segmentedGroup = _searchCategoryService.GetSearchGroup(guidedbrowseInfo.GuidedBrowseSearchGroups[groupCollectionIndex].GuidedBrowseSearchGroup.SearchGroupId);

                // get current guided browse search group record
                GuidedBrowseSearchGroup guidedBrowseSearchGroup = guidedbrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == segmentedGroup.Id).GuidedBrowseSearchGroup;

                // get the current selected option segment, which is the search option string of options in this group plus the option segment string
                string searchOptionString = string.Empty;
                // A chosen segment yields "start" or "start - end" using full option names, unlike
                // the first-word labels in GenerateSegmentName.
                if (_prebuiltGuidedBrowseInfo != null)
                {
                    // option segment selected
                    string start = _prebuiltGuidedBrowseInfo.StartSearchOptionName;
                    string end = _prebuiltGuidedBrowseInfo.EndSearchOptionName;
                    if (start == end)
                    {
                        searchOptionString = start;
                    }
                    else
                    {
                        searchOptionString = start + " - " + end;
                    }
                }
                else
                {
                    // "All" on Alphabetical Index
                    if (_mainIndexSelection == "all")
                    {
                        searchOptionString = "All";
                    }
                }

                // The segment detail is added before the per-option details, so templates see it
                // first in GroupDetails.
                GuidedBrowseSearchGroupDetail segmentDetail = new GuidedBrowseSearchGroupDetail();
                segmentDetail.SearchGroupId = segmentedGroup.Id;
                segmentDetail.SearchGroup = segmentedGroup;
                segmentDetail.GuidedBrowseSearchGroup = guidedBrowseSearchGroup;
                segmentDetail.SearchOption = searchOptionString;

                guidedBrowseInfo.GroupDetails.Add(segmentDetail);
            }

            // Every selected ID is looked up again, including the range selection, so each
            // selected option contributes its own detail.
            foreach (var optionId in _selectedOptions)
            {
                // generate information about this option
                SearchOption searchOption = _searchCategoryService.GetSearchOption(optionId);
                SearchGroup currentSearchGroup = _searchCategoryService.GetSearchGroup(searchOption.SearchGroupId);
                // Each selected option's group must be one of the guided browse's groups.
                // Otherwise FirstOrDefault returns null and reading GuidedBrowseSearchGroup
                // throws.
                GuidedBrowseSearchGroup guidedBrowseSearchGroup = guidedbrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == currentSearchGroup.Id).GuidedBrowseSearchGroup;

                GuidedBrowseSearchGroupDetail segmentDetail = new GuidedBrowseSearchGroupDetail();
                segmentDetail.SearchGroupId = currentSearchGroup.Id;
                segmentDetail.SearchGroup = currentSearchGroup;
                segmentDetail.GuidedBrowseSearchGroup = guidedBrowseSearchGroup;
                segmentDetail.SearchOption = searchOption.Name;

                guidedBrowseInfo.GroupDetails.Add(segmentDetail);
            }
            string contentParameter = string.Empty;

            // Title rule order: the guided browse's own "GuidedBrowse.ModuleTitleRule", then the
            // site default, then the built-in script.
            ContentParameter parameter = _guidedBrowseInfo.ContentParameters.FirstOrDefault(x => x.ContentParameterType == "GuidedBrowse.ModuleTitleRule");

            if (parameter != null && !string.IsNullOrEmpty(parameter.ContentParameterValue))
            {
                contentParameter = parameter.ContentParameterValue;
            }

            // Whitespace-only values count as missing at each step.
            if (string.IsNullOrWhiteSpace(contentParameter))
            {
                // show the static default title for dynamic after search results
                SiteParameter siteParameter = _siteService.GetSiteParameter(_guidedBrowseInfo.Category.SiteId, ParameterType.CatSearchModuleTitleRuleDefault);

                if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
                {
                    contentParameter = siteParameter.ParameterValue;
                }
            }

            // The built-in script is the last resort, so contentParameter is set whenever
            // processing starts.
            if (string.IsNullOrWhiteSpace(contentParameter))
            {
                // show the static Page title
                contentParameter = ScriptingContent.GetGuidedBrowseModuleTitleScript();
            }

            Processor processor = new Processor();

            // The template receives the assembled detail under the key "context".
            try
            {
                Hashtable data = new Hashtable();

                data.Add("context", guidedBrowseInfo);

                _title = processor.Process(contentParameter, data);
            }
            catch (TemplateProcessException e)
            {
                // A failing custom rule falls back to the built-in script and the error is logged.
                // A failure in the fallback itself is not caught here.
                Hashtable data = new Hashtable();

                data.Add("context", guidedBrowseInfo);
                contentParameter = ScriptingContent.GetGuidedBrowseModuleTitleScript();
                _title = processor.Process(contentParameter, data);


                Log.Error(e);
            }

            _title = StringHelper.RemoveLeadingAndTrailingWhitespaces(_title, '-');
            // Apostrophes are stripped only from the page title. The module Title and the
            // breadcrumb keep the processed text.
            SiteContext.Current.CurrentPage.Title = _title.Replace("'", string.Empty);
            Title = _title;
        }

        #region IBreadcrumbProvider Members
        /// <summary>
        /// Builds the trail from the category plus, when a segment was chosen, an item for that
        /// segment. It relies on _prebuiltGuidedBrowseInfo and _title from OnLoad.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);

            SearchOptionSegmentInformation searchOptionSegment = new SearchOptionSegmentInformation();
            // Without a chosen segment an empty segment object is passed, for example when "all"
            // is chosen or the page index matches no segment.
            if (_prebuiltGuidedBrowseInfo != null)
            {
                searchOptionSegment.OptionSegmentKey = _prebuiltGuidedBrowseInfo.StartSearchOptionId;
                searchOptionSegment.NavigationUrl = this.GenerateSegmentLink(_prebuiltGuidedBrowseInfo);
                searchOptionSegment.Title = this._title;

            }

            // The manager adds the category path and the segment item.
            breadcrumbManager.PopulateBreadcrumbItems(_guidedBrowseInfo.Category, searchOptionSegment);

            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }
        #endregion
        #region IContentMetadataProvider Members
        /// <summary>
        /// Returns null unless the category's metadata for the current page has a non-blank
        /// NoIndex. The result then carries only NoIndex.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata metadata = null;
            ContentService service = ServiceFactory.CreateService<ContentService>();

            if (_guidedBrowseInfo != null && _guidedBrowseInfo.Category != null)
            {
                ContentMetadata contentMetadata = service.GetContentMetadata((int)ContentType.SearchCategory, _guidedBrowseInfo.Category.Id, SiteContext.Current.CurrentPage.Id);

                // Any other metadata fields on the stored record are not carried over.
                if (contentMetadata != null && !string.IsNullOrWhiteSpace(contentMetadata.NoIndex))
                {
                    metadata = new ContentMetadata { NoIndex = contentMetadata.NoIndex };
                }
            }

            return metadata;
        }
        #endregion
        #endregion Methods
    }
}
