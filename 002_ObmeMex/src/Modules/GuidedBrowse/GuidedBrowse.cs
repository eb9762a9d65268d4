/*
 * Renders a guided-browse module for an ASP.NET Web Forms page, driven entirely by query-string
 * parameters. During Init it reads the guided browse id, the selected option ids, the index
 * letter, the segment page index and the group index. During Load it fills four literal regions
 * (alphabetical index, option segments, results, next-level options) and then builds the page
 * title. Each region is written through an HtmlTextWriter into a StringWriter, and a region whose
 * output is empty is hidden. The fields carry state between these steps, and every link built here
 * writes the current selection back into a URL, so each click reloads the module with new
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Linq;
using System.Globalization;
using MelraDex.Web.Providers;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Templating;
using MelraDex.Web;
using VerticalPlatform.Extensibility;
using ObmeMex.BreadCrumb;
using VerticalPlatform.Core.Web.Dto.GuidedBrowser;
using Page = VerticalPlatform.Core.Data.Entities.Page;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;

namespace ObmeMex.Modules.GuidedBrowse
{
    using Page = VerticalPlatform.Core.Data.Entities.Page;

    /// <summary>
    /// Besides rendering, the module supplies breadcrumb items through IBreadcrumbProvider and a
    /// no-index metadata value through IContentMetadataProvider, both based on the category of the
    /// loaded guided browse.
    /// </summary>
    public class GuidedBrowse : MelraDex.Web.UI.ModuleBase, IBreadcrumbProvider, IContentMetadataProvider
    {
        /// <summary>
        /// Service instances are created once per module instance and shared by all the render and
        /// link methods below.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

        /// <summary>
        /// Set only by ReadParametersFromQueryString when "gbid" parses and the starting method is
        /// All or Selected. While it stays null, OnLoad renders nothing and marks the module empty.
        /// </summary>
        private GuidedBrowseInformation _guidedBrowseInfo;
        /// <summary>
        /// Assigned in BuildCurrentOptionsSegmentsHtml to the segment whose PageIndex equals
        /// _optionSegmentPageIndex. It stays null in "all" mode, when no segment matches, or when
        /// that method never runs. BuildPageTitle and GetBreadcrumb both read it afterwards.
        /// </summary>
        private BrowseSearchOptionInformation _browseSearchOptionInformation;
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Value of "gbmis": "all", "num" or a single letter. It is compared with exact,
        /// case-sensitive string equality throughout, so "a" never matches the "A" link.
        /// </summary>
        private string _mainIndexSelection = string.Empty;
        /// <summary>
        /// Value of "gbspi"; it selects which segment of the current index letter is shown and
        /// defaults to 0.
        /// </summary>
        private int _optionSegmentPageIndex;
        /// <summary>
        /// Value of "gbcgi"; it is the position of the current search group in
        /// _guidedBrowseInfo.GuidedBrowseSearchGroups and defaults to 0.
        /// </summary>
        private int _currentGroupIndex;
        /// <summary>
        /// Ids from "soids" in query order. Entries that do not parse as int are dropped, so
        /// "12,abc,7" yields [12, 7].
        /// </summary>
        List<int> _selectedOptions = new List<int>();
        /// <summary>
        /// Used only with the Selected starting method: holds the first "soids" id that belongs to
        /// the pre-segmented first group, and 0 means none. It is passed to every segment service
        /// call and carried into segment and index links.
        /// </summary>
        private int _searchOptionListSelection = 0;
        private bool _isEmpty = false;
        /// <summary>
        /// Filled by BuildPageTitle and later reused as the breadcrumb segment title, so
        /// GetBreadcrumb sees an empty string if called before Load.
        /// </summary>
        private string _title = string.Empty;
        /// <summary>
        /// Read from configuration once per instance and passed unchanged to every service call
        /// that filters options.
        /// </summary>
        private bool _considerShowInMatrixSetting = MelraDex.Web.Configuration.ConsiderShowInMatrixSetting;

        /// <summary>
        /// Each HtmlGenericControl wraps the Literal declared after it. Hiding the container
        /// removes the whole region, while the Literal receives the generated HTML.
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

        /// <summary>
        /// True only when Load found no guided browse to render.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// The render calls run only when Init loaded a guided browse. Their order matters:
        /// RenderCurrentOptionsSegments sets _browseSearchOptionInformation, which BuildPageTitle
        /// reads afterwards. UpdateDependentModules and the timing log run in both branches.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            base.OnLoad(e);

            if (_guidedBrowseInfo != null)
            {
                RenderAlphabeticalIndex();
                // Must stay before BuildPageTitle, because this call sets the current segment the
                // title is built from.
                RenderCurrentOptionsSegments();
                RenderResults();
                RenderNextLevelOptions();

                BuildPageTitle();
            }
            else
            {
                _isEmpty = true;
            }

            UpdateDependentModules();

            watch.Stop();
            LogTime((int) watch.ElapsedMilliseconds, "Load");
        }

        /// <summary>
        /// Query parameters are read here, before Load, so the fields are already set when OnLoad
        /// and the base class load logic run. The elapsed milliseconds are logged under "Init".
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            base.OnInit(e);

            ReadParametersFromQueryString();

            watch.Stop();
            LogTime((int) watch.ElapsedMilliseconds, "Init");
        }

        /// <summary>
        /// Parses all query-string parameters into fields. Missing or unparsable numbers leave the
        /// field defaults (0, empty string, null) in place. The only exception thrown here is a 404
        /// when the requested guided browse has no GuidedBrowse entity.
        /// </summary>
        private void ReadParametersFromQueryString()
        {
            int guidedBrowseId;
            int optionSegmentPageIndex;
            int currentGroupIndex;
            string selectedOption = Request.QueryString["soids"];
            if (!string.IsNullOrEmpty(selectedOption))
            {
                foreach (string selectedOptionId in selectedOption.Split(new char[] { ',' }))
                {
                    int intSelectedOption;
                    if (int.TryParse(selectedOptionId, out intSelectedOption))
                    {
                        _selectedOptions.Add(intSelectedOption);
                    }
                }
            }

            // Without a numeric "gbid", _guidedBrowseInfo stays null, and the rest of this method
            // still sets the index and paging fields.
            if (int.TryParse(Request.QueryString["gbid"], out guidedBrowseId))
            {
                GuidedBrowseInformation guidedBrowseInfo = _searchCategoryService.GetEnabledGuidedBrowseInformationById(guidedBrowseId);

                // A null GuidedBrowse is turned into a page-not-found response, not an empty
                // module.
                if (guidedBrowseInfo.GuidedBrowse == null)
                {
                    throw new PageNotFoundException(404, "Guided browse not found", 404);
                }

                // A starting method other than All or Selected matches no case, which leaves
                // _guidedBrowseInfo null and the module empty.
                switch (guidedBrowseInfo.GuidedBrowse.StartingMethod)
                {
                    case GuidedBrowseStartingMethod.All:
                        _guidedBrowseInfo = guidedBrowseInfo; break;
                    // In Selected mode, the first search group is the pre-segmented list. The
                    // first "soids" id found among that group's options becomes
                    // _searchOptionListSelection. For example, with soids 7,12 and a group
                    // containing option 12 but not 7, the selection is 12.
                    case GuidedBrowseStartingMethod.Selected:
                        if (guidedBrowseInfo.GuidedBrowse != null && guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                        {
                            GuidedBrowseSearchGroup preSegmentedGuidedBrowseGroup = guidedBrowseInfo.GuidedBrowseSearchGroups[0].GuidedBrowseSearchGroup;
                            SearchOptionCollection searchOptionCollection = _searchCategoryService.GetSearchOptionsBySearchGroupId(preSegmentedGuidedBrowseGroup.SearchGroupId);

                            foreach (int searchOptionId in _selectedOptions)
                            {
                                if (searchOptionCollection.FirstOrDefault(x => x.Id == searchOptionId) != null)
                                {
                                    _searchOptionListSelection = searchOptionId;
                                    break;
                                }
                            }
                        }
                        // Drops the pre-segmented group, so index 0 of GuidedBrowseSearchGroups
                        // now refers to the group that is segmented alphabetically. Every later
                        // access by index, including _currentGroupIndex, is relative to this
                        // shortened list.
                        guidedBrowseInfo.GuidedBrowseSearchGroups.RemoveAt(0);

                        _guidedBrowseInfo = guidedBrowseInfo; break;
                }
            }

            // An empty "gbmis" keeps the default empty selection, which matches none of the index
            // links.
            if (!string.IsNullOrEmpty(Request.QueryString["gbmis"]))
            {
                _mainIndexSelection = Request.QueryString["gbmis"];
            }

            string strOptionSegmentPageIndex = Request.QueryString["gbspi"];
            optionSegmentPageIndex = 0;
            // int.TryParse sets the out value to 0 on failure, but the field is assigned only on
            // success, so a bad value leaves the default 0.
            if (int.TryParse(strOptionSegmentPageIndex, out optionSegmentPageIndex))
            {
                _optionSegmentPageIndex = optionSegmentPageIndex;
            }

            string strCurrentGroupIndex = Request.QueryString["gbcgi"];
            currentGroupIndex = 0;
            if (int.TryParse(strCurrentGroupIndex, out currentGroupIndex))
            {
                _currentGroupIndex = currentGroupIndex;
            }
        }

        /// <summary>
        /// In All mode the index is hidden directly. Otherwise the alphabet list is written, and
        /// any empty output hides the region through the check below.
        /// </summary>
        private void RenderAlphabeticalIndex()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_guidedBrowseInfo.GuidedBrowse.StartingMethod == GuidedBrowseStartingMethod.All)
                    {
                        guidedBrowseAlphabeticalIndex.Visible = false;
                    }
                    else
                    {
                        BuildAlphabeticalIndexHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        ltlAlphabeticalIndex.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseAlphabeticalIndex.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// In "all" mode every segment is listed in the results region instead, so the segment
        /// strip is hidden.
        /// </summary>
        private void RenderCurrentOptionsSegments()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_mainIndexSelection == "all")
                    {
                        guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                    else
                    {
                        BuildCurrentOptionsSegmentsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        ltlCurrentOptionsSegments.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The results region serves two modes: in "all" mode it lists every segment grouped by its
        /// first character, and otherwise it lists the options of the current segment.
        /// </summary>
        private void RenderResults()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_mainIndexSelection == "all")
                    {
                        BuildAllOptionSegmentsHtml(htmlWriter);
                    }
                    else
                    {
                        BuildResultsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        ltlResults.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseResults.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// No next-level options are offered while the "all" overview is shown.
        /// </summary>
        private void RenderNextLevelOptions()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_mainIndexSelection == "all")
                    {
                        guidedBrowseNextLevelOptions.Visible = false;
                    }
                    else
                    {
                        BuildNextLevelOptionsHtml(htmlWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        ltlNextLevelOptions.Text = stringWriter.ToString();
                    }
                    else
                    {
                        guidedBrowseNextLevelOptions.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one list with 28 links: "All", "#" (which selects "num"), then A to Z. Each link
        /// resets group and page to 0, and the link matching _mainIndexSelection gets the "active"
        /// class.
        /// </summary>
        private void BuildAlphabeticalIndexHtml(HtmlTextWriter htmlWriter)
        {
            string linkCssClass = string.Empty;

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            linkCssClass = GetAnchorTagCss("all");
            RenderAnchorTag(htmlWriter, "All", GetGuidedBrowseUrlFromAlphabeticalIndexLinks("all"), linkCssClass);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            linkCssClass = GetAnchorTagCss("num");
            RenderAnchorTag(htmlWriter, '#'.ToString(), GetGuidedBrowseUrlFromAlphabeticalIndexLinks("num"), linkCssClass);
            htmlWriter.RenderEndTag();

            foreach (char alphabet in "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray())
            {
                string selectedIndex = alphabet.ToString(CultureInfo.InvariantCulture);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                string link = GetGuidedBrowseUrlFromAlphabeticalIndexLinks(selectedIndex);
                linkCssClass = GetAnchorTagCss(selectedIndex);
                RenderAnchorTag(htmlWriter, selectedIndex, link, linkCssClass);

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Fetches the segments for the current index letter in group 0, records the one at
        /// _optionSegmentPageIndex, and writes the group heading. The segment list is shown only
        /// when there are at least two segments.
        /// </summary>
        private void BuildCurrentOptionsSegmentsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null && _guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
            {
                GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[0];

                int categoryId = _guidedBrowseInfo.GuidedBrowse.CategoryId;
                int pageSize = _guidedBrowseInfo.GuidedBrowse.PageSize;

                var browseInfoCollection = _searchCategoryService.GetBrowseSearchInformation(categoryId, pageSize, _mainIndexSelection, guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, _searchOptionListSelection, _considerShowInMatrixSetting);
                // Null when "gbspi" points past the last segment, in which case the title gets no
                // segment range.
                _browseSearchOptionInformation = browseInfoCollection.FirstOrDefault(x => x.PageIndex == _optionSegmentPageIndex);

                RenderCurrentOptionSegmentsTitle(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);

                // With zero or one segment the strip is hidden. The heading stays visible only in
                // Selected mode, where it labels the pre-selected list.
                if (browseInfoCollection.Count > 1)
                {
                    BuildCurrentOptionsSegmentsListHtml(browseInfoCollection, htmlWriter);
                }
                else
                {
                    if (_guidedBrowseInfo.GuidedBrowse.StartingMethod != GuidedBrowseStartingMethod.Selected)
                    {
                        guidedBrowseCurrentOptionSegmentsTitle.Visible = false;
                    }

                    guidedBrowseCurrentOptionsSegments.Visible = false;
                }
            }
        }

        /// <summary>
        /// Writes the group heading into its own literal. A group with neither name nor description
        /// produces no HTML, and the literal is hidden.
        /// </summary>
        private void RenderCurrentOptionSegmentsTitle(GuidedBrowseSearchGroup guidedBrowseSearchGroup)
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    RenderSearchGroupHeading(guidedBrowseSearchGroup, htmlWriter);

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        ltlCurrentOptionSegmentsTitle.Text = stringWriter.ToString();
                    }
                    else
                    {
                        ltlCurrentOptionSegmentsTitle.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each segment becomes a list item linking to that segment's page. The current one is
        /// marked "selected_segment". GenerateSegmentName is called twice per item, and each call
        /// looks up the selected option when _searchOptionListSelection is positive.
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
        /// Builds the "all" overview only for group index 0. It makes 27 service calls, one for
        /// "num" and one per letter A to Z, and concatenates the results into the first collection.
        /// </summary>
        private void BuildAllOptionSegmentsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null && _guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0 && _currentGroupIndex == 0)
            {
                GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[0];
                RenderCurrentOptionSegmentsTitle(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);
                
                int categoryId = _guidedBrowseInfo.GuidedBrowse.CategoryId;
                int pageSize = _guidedBrowseInfo.GuidedBrowse.PageSize;

                var browseInfoCollection = _searchCategoryService.GetBrowseSearchInformation(categoryId, pageSize, "num", guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, _searchOptionListSelection, _considerShowInMatrixSetting);

                foreach (char alphabet in "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray())
                {
                    browseInfoCollection.AddRange(_searchCategoryService.GetBrowseSearchInformation(categoryId, pageSize, alphabet.ToString(CultureInfo.InvariantCulture), guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, _searchOptionListSelection, _considerShowInMatrixSetting));
                }

                if (browseInfoCollection.Count > 0)
                {
                    // The combined segments are re-keyed by first character before rendering,
                    // because the service pages were numbered per call.
                    Dictionary<char, BrowseSearchOptionInformationCollection> optionSegmentsByName = PrepareKeyedOptionSegments(browseInfoCollection);
                    BuildAllOptionSegmentsListHtml(optionSegmentsByName, htmlWriter);
                }
            }
        }

        /// <summary>
        /// Groups segments by the first character of their begin option name. Letters are
        /// upper-cased with the invariant culture, and everything else goes under '#'. PageIndex is
        /// rewritten to the segment's position in its bucket, and SelectedBrowseIndex to the letter
        /// or "num", so GenerateSegmentLink reopens that letter at that page. Example: begin names
        /// "apple", "Avocado", "3M" give 'A' with pages 0 and 1, and '#' with page 0.
        /// </summary>
        private Dictionary<char, BrowseSearchOptionInformationCollection> PrepareKeyedOptionSegments(BrowseSearchOptionInformationCollection browseInfoCollection)
        {
            Dictionary<char, BrowseSearchOptionInformationCollection> optionSegmentsByName = new Dictionary<char, BrowseSearchOptionInformationCollection>();

            foreach (BrowseSearchOptionInformation browseInfo in browseInfoCollection)
            {
                char firstCharacter = browseInfo.BeginSearchOption.Name[0];
                // char.IsLetter also accepts non-ASCII letters, so a name starting with 'É' gets
                // its own 'É' bucket and not '#'.
                if (!char.IsLetter(firstCharacter))
                {
                    if (!optionSegmentsByName.ContainsKey('#'))
                    {
                        optionSegmentsByName.Add('#', new BrowseSearchOptionInformationCollection());
                    }
                    browseInfo.PageIndex = optionSegmentsByName['#'].Count;
                    browseInfo.SelectedBrowseIndex = "num";

                    optionSegmentsByName['#'].Add(browseInfo);
                }
                else
                {
                    if (!optionSegmentsByName.ContainsKey(char.ToUpper(firstCharacter, CultureInfo.InvariantCulture)))
                    {
                        optionSegmentsByName.Add(char.ToUpper(firstCharacter, CultureInfo.InvariantCulture), new BrowseSearchOptionInformationCollection());
                    }
                    browseInfo.PageIndex = optionSegmentsByName[char.ToUpper(firstCharacter, CultureInfo.InvariantCulture)].Count;
                    browseInfo.SelectedBrowseIndex = char.ToUpper(firstCharacter, CultureInfo.InvariantCulture).ToString();

                    optionSegmentsByName[char.ToUpper(firstCharacter, CultureInfo.InvariantCulture)].Add(browseInfo);
                }
            }

            return optionSegmentsByName;
        }

        /// <summary>
        /// For each bucket, writes an anchor with the key that links to that letter's index page,
        /// followed by a list of the bucket's segments. All of these segments use the plain
        /// "segment" class, since no segment is current in this view.
        /// </summary>
        private void BuildAllOptionSegmentsListHtml(Dictionary<char, BrowseSearchOptionInformationCollection> browseInfoByName, HtmlTextWriter htmlWriter)
        {
            foreach (KeyValuePair<char, BrowseSearchOptionInformationCollection> keyValue in browseInfoByName)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateIndexLink(keyValue.Key));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, keyValue.Key.ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "all_segment_index");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(keyValue.Key.ToString());
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                foreach (BrowseSearchOptionInformation browseInfo in keyValue.Value)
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
        /// If a group exists after the current one, its enabled options are listed with links that
        /// advance to that group. Otherwise, when the list holds at least two groups, the current
        /// group's options are listed again with links that stay on it. Example: with 3 groups and
        /// current index 2, index 3 does not exist, so group 2 is re-listed. With 1 group, nothing
        /// is written.
        /// </summary>
        private void BuildNextLevelOptionsHtml(HtmlTextWriter htmlWriter)
        {
            int nextGroupIndex = _currentGroupIndex + 1;
            if (_guidedBrowseInfo.GuidedBrowse != null)
            {
                if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > nextGroupIndex)
                {
                    GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[nextGroupIndex];

                    SearchOptionCollection searchOptions = _searchCategoryService.GetGuidedBrowseOptions(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);
                    SearchOptionCollection result = new SearchOptionCollection();
                    // Only enabled options are shown, ordered by Name with the default string
                    // comparer.
                    result.AddRange(searchOptions.Where(x=>x.Enabled).OrderBy(x=>x.Name).ToList());

                    if (result.Count > 0)
                    {
                        RenderSearchGroupHeading(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, htmlWriter);
                        BuildNextLevelOptionsListHtml(result, htmlWriter);
                    }
                }
                else if (_guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 1)
                {
                    GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[_currentGroupIndex];

                    SearchOptionCollection searchOptions = _searchCategoryService.GetGuidedBrowseOptions(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup);

                    SearchOptionCollection result = new SearchOptionCollection();
                    result.AddRange(searchOptions.Where(x => x.Enabled).OrderBy(x => x.Name).ToList());

                    if (result.Count > 0)
                    {
                        RenderSearchGroupHeading(guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, htmlWriter);
                        BuildCurrentLevelOptionsListHtml(result, htmlWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Every link moves _currentGroupIndex forward by one and keeps the index letter and
        /// segment page.
        /// </summary>
        private void BuildNextLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (SearchOption searchOption in searchOptions)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateNextOptionLink(searchOption));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "next_level_option");

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(searchOption.Name);
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Same layout as the next-level list, but options already in "soids" also get
        /// "selected_segment", and links keep the current group index.
        /// </summary>
        private void BuildCurrentLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (SearchOption searchOption in searchOptions)
            {
                string cssClasses = "next_level_option";

                if (_selectedOptions.Contains(searchOption.Id))
                {
                    cssClasses += " " + "selected_segment";
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateCurrentOptionLink(searchOption));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClasses);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(searchOption.Name);
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Lists the options of the current segment from group 0, paged by the index letter and
        /// "gbspi". When "soids" has ids, the service filters the secondary options by both the
        /// segment's option ids and the selected ids. The results are rendered in two columns.
        /// </summary>
        private void BuildResultsHtml(HtmlTextWriter htmlWriter)
        {
            if (_guidedBrowseInfo.GuidedBrowse != null && _guidedBrowseInfo.GuidedBrowseSearchGroups.Count > _currentGroupIndex)
            {
                SearchOptionCollection searchOptions;
                GuidedBrowseSearchGroupInformation guidedBrowseSearchGroupInfo = _guidedBrowseInfo.GuidedBrowseSearchGroups[0];

                int categoryId = _guidedBrowseInfo.GuidedBrowse.CategoryId;
                int pageSize = _guidedBrowseInfo.GuidedBrowse.PageSize;

                searchOptions = _searchCategoryService.GetSearchOptionsSegment(categoryId, pageSize, _mainIndexSelection, _optionSegmentPageIndex, guidedBrowseSearchGroupInfo.GuidedBrowseSearchGroup, _searchOptionListSelection, _considerShowInMatrixSetting);

                SearchOptionCollection result = new SearchOptionCollection();
                if (_selectedOptions.Count > 0)
                {
                    // Both id sets are handed to the service as comma-separated strings built by
                    // StringHelper.
                    string primaryOptionString = StringHelper.GetCommaSeparatedString(searchOptions, x => x.Id);
                    string secondaryOptionString = StringHelper.GetCommaSeparatedString(_selectedOptions);

                    result = _searchCategoryService.GetSecondarySearchOptionsFilteredByPrimaryOptions(categoryId, primaryOptionString, secondaryOptionString, _considerShowInMatrixSetting);
                }
                else
                {
                    result = searchOptions;
                }

                BuildResultsListHtml(result, htmlWriter);
            }
        }

        /// <summary>
        /// Splits the options into two lists, and the first one gets the extra item when the count
        /// is odd. Example: 5 options give 3 and 2, 4 give 2 and 2, and 0 give two empty lists.
        /// </summary>
        private void BuildResultsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
            int segmentCountForSecondColumn;

            if (searchOptions.Count % 2 > 0)
            {
                segmentCountForSecondColumn = (searchOptions.Count / 2) + 1;
            }
            else
            {
                segmentCountForSecondColumn = searchOptions.Count / 2;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column1");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            for (int firstColumnCount = 0; firstColumnCount < segmentCountForSecondColumn; firstColumnCount++)
            {
                // The title attribute gets the HTML-decoded, tag-stripped name, which AddAttribute
                // encodes. The link text is written unencoded with Write. GenerateResultName runs
                // twice per item, each time with several service calls.
                var unencodedResultTitle = HttpUtility.HtmlDecode(GenerateResultName(searchOptions[firstColumnCount]));
                unencodedResultTitle = StringHelper.RemoveHtmlTags(unencodedResultTitle);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[firstColumnCount]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, unencodedResultTitle);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[firstColumnCount]));
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column2");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            // The second column starts at the index where the first column stopped and runs to the
            // end of the list.
            for (int secondColumnCount = segmentCountForSecondColumn; secondColumnCount < searchOptions.Count; secondColumnCount++)
            {
                var unencodedResultTitle = HttpUtility.HtmlDecode(GenerateResultName(searchOptions[secondColumnCount]));
                unencodedResultTitle = StringHelper.RemoveHtmlTags(unencodedResultTitle);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GenerateResultLink(searchOptions[secondColumnCount]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, unencodedResultTitle);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(GenerateResultName(searchOptions[secondColumnCount]));
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Links to the site's "BrowseCategory" page at group 0 and this segment's letter and page.
        /// Only _searchOptionListSelection is carried over as the selected option, so other "soids"
        /// ids are not kept in the link.
        /// </summary>
        private string GenerateSegmentLink(BrowseSearchOptionInformation browseInfo)
        {
            string link;

            Page page = _siteService.GetPage(SiteId, "BrowseCategory");
            string webViewerSegment = GenerateNavigateUrl(ContentType.Page, page.Id);
            string selectedOptions = null;

            if (_searchOptionListSelection > 0)
            {
                selectedOptions = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
            }

            link = UrlBuilder.GetGuidedBrowseUrl(webViewerSegment, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, browseInfo.SelectedBrowseIndex, 0, browseInfo.PageIndex, selectedOptions);

            return link;
        }

        /// <summary>
        /// Letters keep their own key, and '#' maps to "num". The link keeps the current group
        /// index but resets the segment page to 0.
        /// </summary>
        private string GenerateIndexLink(char selectedCharactor)
        {
            string link = string.Empty;

            Page page = _siteService.GetPage(SiteId, "BrowseCategory");
            string webViewerSegment = GenerateNavigateUrl(ContentType.Page, page.Id);
            string selectedOptions = null;

            if (_searchOptionListSelection > 0)
            {
                selectedOptions = _searchOptionListSelection.ToString(CultureInfo.InvariantCulture);
            }

            if (Char.IsLetter(selectedCharactor))
            {
                link = UrlBuilder.GetGuidedBrowseUrl(webViewerSegment, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, selectedCharactor.ToString(), _currentGroupIndex, 0, selectedOptions);
            }
            else
            {
                link = UrlBuilder.GetGuidedBrowseUrl(webViewerSegment, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, "num", _currentGroupIndex, 0, selectedOptions);
            }

            return link;
        }

        /// <summary>
        /// The option is merged into the current selection by GetCurerntOptionsList, the group
        /// index moves forward by one, and the letter and page are kept.
        /// </summary>
        private string GenerateNextOptionLink(SearchOption searchOption)
        {
            List<int> selectableOptions = GetCurerntOptionsList(searchOption.Id);
            Page page = _siteService.GetPage(SiteId, "BrowseCategory");
            string webViewerSegment = GenerateNavigateUrl(ContentType.Page, page.Id);
            string link = UrlBuilder.GetGuidedBrowseUrl(webViewerSegment, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, _mainIndexSelection, _currentGroupIndex + 1, _optionSegmentPageIndex, UrlHelper.GenerateSelectedOptionsString(selectableOptions));

            return link;
        }

        /// <summary>
        /// Same as GenerateNextOptionLink, except that the group index stays the same, so the shown
        /// list is re-rendered with the new selection.
        /// </summary>
        private string GenerateCurrentOptionLink(SearchOption searchOption)
        {
            List<int> selectableOptions = GetCurerntOptionsList(searchOption.Id);
            Page page = _siteService.GetPage(SiteId, "BrowseCategory");
            string webViewerSegment = GenerateNavigateUrl(ContentType.Page, page.Id);
            string link = UrlBuilder.GetGuidedBrowseUrl(webViewerSegment, _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, _mainIndexSelection, _currentGroupIndex, _optionSegmentPageIndex, UrlHelper.GenerateSelectedOptionsString(selectableOptions));

            return link;
        }

        /// <summary>
        /// Builds a path under the category's fixed URL from the "pfu" and "soids" segments, the
        /// fixed URL id, the merged option ids, the category name without special characters, and
        /// the option names.
        /// </summary>
        private string GenerateResultLink(SearchOption searchOption)
        {
            List<int> selectableOptions = GetCurerntOptionsList(searchOption.Id);
            FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, _guidedBrowseInfo.Category.Id);
            string link = "/" + "pfu" + "/" + fixedUrl.Id + "/" + "soids" + "/" + UrlHelper.GenerateSelectedOptionsString(selectableOptions) + "/" + UrlHelper.RemoveSpecialCharacters(_guidedBrowseInfo.Category.Name) + "/" + UrlHelper.GenerateSelectedOptionNamesString(selectableOptions);

            return link;
        }

        /// <summary>
        /// Uses only the first space-separated word of each option name, followed by the selected
        /// option's name. Example: begin "Alpha Beta", end "Delta X", selection "Steel" gives
        /// "Alpha Steel - Delta Steel". With no selection, a trailing space remains after each
        /// word.
        /// </summary>
        private string GenerateSegmentName(BrowseSearchOptionInformation browseInfo)
        {
            string name = string.Empty;
            string selectedOptionName = string.Empty;
            if (_searchOptionListSelection > 0)
            {
                selectedOptionName = _searchCategoryService.GetSearchOption(_searchOptionListSelection).Name;
            }

            if (browseInfo.BeginSearchOption.Id == browseInfo.EndSearchOption.Id)
            {
                name = browseInfo.BeginSearchOption.Name.Split(new char[] { ' ' })[0].ToString() + " " + selectedOptionName;
            }
            else
            {
                name = browseInfo.BeginSearchOption.Name.Split(new char[] { ' ' })[0].ToString() + " " + selectedOptionName + " - " + browseInfo.EndSearchOption.Name.Split(new char[] { ' ' })[0].ToString() + " " + selectedOptionName;
            }

            return name;
        }

        /// <summary>
        /// Builds the link title from every "soids" option plus this option, through the service's
        /// title builder. The guided browse information is fetched again by id, not taken from
        /// _guidedBrowseInfo. Prefix and suffix are added, and Trim removes the spaces left when
        /// either one is empty.
        /// </summary>
        private string GenerateResultName(SearchOption searchOption)
        {
            string resultName = string.Empty;
            SearchOptionCollection linkCollection = new SearchOptionCollection();
            foreach (int optionId in _selectedOptions)
            {
                SearchOption option = _searchCategoryService.GetSearchOption(optionId);
                linkCollection.Add(option);
            }
            linkCollection.Add(searchOption);

            GuidedBrowseInformation guidedBrowseInfo = _searchCategoryService.GetGuidedBrowseInformationById(_guidedBrowseInfo.GuidedBrowse.Id);
            resultName = _searchCategoryService.BuildGuidedBrowseLinkTitle(guidedBrowseInfo, linkCollection);

            return (_guidedBrowseInfo.GuidedBrowse.Prefix + " " + resultName + " " + _guidedBrowseInfo.GuidedBrowse.Suffix).Trim();
        }

        /// <summary>
        /// Starts with the new option and keeps each current selection only if its search group
        /// does not contain the new option. A new choice therefore replaces any earlier choice from
        /// the same group. The list is sorted ascending so equal selections produce the same URL.
        /// Example: soids 5,9 where 5 and 6 share a group, new 6 gives [6, 9].
        /// </summary>
        private List<int> GetCurerntOptionsList(int newOptionId)
        {
            List<int> selectableOptions = new List<int>();
            selectableOptions.Add(newOptionId);

            foreach (int optionId in _selectedOptions)
            {
                SearchOption searchOption = _searchCategoryService.GetSearchOption(optionId);
                if (_searchCategoryService.GetSearchOptionsBySearchGroupId(searchOption.SearchGroupId).FirstOrDefault(so => so.Id == newOptionId) == null)
                {
                    selectableOptions.Add(optionId);
                }
            }

            selectableOptions.Sort();

            return selectableOptions;
        }

        private void RenderSearchGroupHeading(GuidedBrowseSearchGroup guidedBrowseSearchGroup, HtmlTextWriter htmlWriter)
        {
            // Writes nothing unless the group has a name or a description. Each non-empty part is
            // written unencoded, the name in an h5 and the description in a span.
            if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name) || !string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guidedBrowseHeading");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                    htmlWriter.Write(guidedBrowseSearchGroup.Name);
                    htmlWriter.RenderEndTag();
                }

                if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.Write(guidedBrowseSearchGroup.Description);
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Every index link gets "index_letter". The one whose label exactly equals
        /// _mainIndexSelection, such as "all", "num" or "B", also gets "active".
        /// </summary>
        private string GetAnchorTagCss(string tagLabel)
        {
            string linkCssClass = "index_letter";

            if (_mainIndexSelection == tagLabel)
            {
                linkCssClass += " " + "active";
            }

            return linkCssClass;
        }

        /// <summary>
        /// The label is HTML-encoded, and the class attribute is omitted when classes is empty.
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
        /// Index links always reset group and segment page to 0. The list selection is passed as a
        /// string even when it is "0".
        /// </summary>
        private string GetGuidedBrowseUrlFromAlphabeticalIndexLinks(string mainIndexSelection)
        {
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            Page page = siteService.GetPage(SiteId, "BrowseCategory");

            return UrlBuilder.GetGuidedBrowseUrl(GenerateNavigateUrl(ContentType.Page, page.Id), _guidedBrowseInfo.GuidedBrowse.Id, _guidedBrowseInfo.Category.Id, mainIndexSelection, 0, 0, _searchOptionListSelection.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds a template context from the guided browse, its category and one detail per
        /// relevant search group, then renders the title template. The template comes from the
        /// "GuidedBrowse.ModuleTitleRule" content parameter, then the site parameter, then the
        /// built-in default. Blank values fall through to the next source.
        /// </summary>
        private void BuildPageTitle()
        {
            GuidedBrowseInformation guidedBrowseInfo = _searchCategoryService.GetGuidedBrowseInformationById(_guidedBrowseInfo.GuidedBrowse.Id);
            GuidedBrowseDetail context = new GuidedBrowseDetail();
            context.GuidedBrowse = guidedBrowseInfo.GuidedBrowse;
            context.Category = guidedBrowseInfo.Category;
            // This index refers to the list fetched again by id, which still holds the
            // pre-segmented group. That is why Selected uses 1 here while the render methods use
            // 0.
            int segmentedSearcGroupIndex = -1;

            switch (guidedBrowseInfo.GuidedBrowse.StartingMethod)
            {
                case GuidedBrowseStartingMethod.All:
                    segmentedSearcGroupIndex = 0; break;
                case GuidedBrowseStartingMethod.Selected:
                    segmentedSearcGroupIndex = 1; break;
            }

            if (segmentedSearcGroupIndex >= 0 && guidedBrowseInfo.GuidedBrowseSearchGroups.Count > segmentedSearcGroupIndex)
            {
                SearchGroup segmentedGroup = _searchCategoryService.GetSearchGroup(guidedBrowseInfo.GuidedBrowseSearchGroups[segmentedSearcGroupIndex].GuidedBrowseSearchGroup.SearchGroupId);
                // Looks up the guided-browse settings of the segmented group by matching its
                // SearchGroupId.
                GuidedBrowseSearchGroup segmentedGuidedBrowseGroup = guidedBrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == segmentedGroup.Id).GuidedBrowseSearchGroup;

                string option = string.Empty;
                // The option label is "All" in "all" mode when no segment is current, and empty
                // when no segment is current otherwise. With a segment, it is the first word of
                // the begin and end options. Example: "Acme Corp" and "Brown Ltd" give "Acme -
                // Brown", and equal first words give a single word.
                if (_browseSearchOptionInformation == null)
                {
                    if (_mainIndexSelection == "all")
                    {
                        option = "All";
                    }
                }
                else
                {
                    string firstOption = _browseSearchOptionInformation.BeginSearchOption.Name.Split(new char[] { ' ' })[0].ToString();
                    string secondOption = _browseSearchOptionInformation.EndSearchOption.Name.Split(new char[] { ' ' })[0].ToString();
                    if (firstOption == secondOption)
                    {
                        option = firstOption;
                    }
                    else
                    {
                        option = firstOption + " " + "-" + " " + secondOption;
                    }
                }

                GuidedBrowseSearchGroupDetail searchGroupDetail = new GuidedBrowseSearchGroupDetail();
                searchGroupDetail.SearchGroupId = segmentedGroup.Id;
                searchGroupDetail.SearchGroup = segmentedGroup;
                searchGroupDetail.GuidedBrowseSearchGroup = segmentedGuidedBrowseGroup;
                searchGroupDetail.SearchOption = option;
                context.GroupDetails.Add(searchGroupDetail);
            }

            // Adds one detail per "soids" id, carrying that option's group and name. The segmented
            // group's detail, if added above, comes before these.
            foreach (int optionId in _selectedOptions)
            {
                SearchOption option = _searchCategoryService.GetSearchOption(optionId);
                SearchGroup group = _searchCategoryService.GetSearchGroup(option.SearchGroupId);
                GuidedBrowseSearchGroup guidedBrowseGroup = guidedBrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == group.Id).GuidedBrowseSearchGroup;
                GuidedBrowseSearchGroupDetail searchGroupDetail = new GuidedBrowseSearchGroupDetail();
                searchGroupDetail.SearchGroupId = group.Id;
                searchGroupDetail.SearchGroup = group;
                searchGroupDetail.GuidedBrowseSearchGroup = guidedBrowseGroup;
                searchGroupDetail.SearchOption = option.Name;
                context.GroupDetails.Add(searchGroupDetail);
            }

            string template = string.Empty;
            ContentParameter moduleTitleRuleParameter = guidedBrowseInfo.ContentParameters.FirstOrDefault(x => x.ContentParameterType == "GuidedBrowse.ModuleTitleRule");
            if (moduleTitleRuleParameter != null && !string.IsNullOrEmpty(moduleTitleRuleParameter.ContentParameterValue))
            {
                template = moduleTitleRuleParameter.ContentParameterValue;
            }
            if (string.IsNullOrWhiteSpace(template))
            {
                VerticalPlatform.Core.Data.Entities.Parameters.SiteParameter scriptParameter = _siteService.GetSiteParameter(guidedBrowseInfo.Category.SiteId, VerticalPlatform.Core.Data.Entities.ParameterType.SiteGuidedBrowseModuleTitleScript);

                if (scriptParameter != null && !string.IsNullOrEmpty(scriptParameter.ParameterValue))
                {
                    template = scriptParameter.ParameterValue;
                }
            }
            if (string.IsNullOrWhiteSpace(template))
            {
                template = ScriptingContent.GetGuidedBrowseModuleTitleScript();
            }

            Processor processor = new Processor();

            // A TemplateProcessException from a configured template is logged, and the default
            // script is rendered instead. An error in the default script is not caught.
            try
            {
                Hashtable data = new Hashtable();
                data.Add("context", context);

                _title = processor.Process(template, data);
            }
            catch (TemplateProcessException ex)
            {
                Hashtable defaultData = new Hashtable();
                defaultData.Add("context", context);
                template = ScriptingContent.GetGuidedBrowseModuleTitleScript();
                _title = processor.Process(template, defaultData);

                Log.Error(ex);
            }

            // Always remove leading and trailing whitespaces
            _title = StringHelper.RemoveLeadingAndTrailingWhitespaces(_title, '-');
            // Apostrophes are removed only from the page title. The module Title and _title keep
            // them.
            SiteContext.Current.CurrentPage.Title = _title.Replace("'", string.Empty);
            Title = _title;
        }

        /// <summary>
        /// Uses _title and the current segment, so it gives full results only after Load. With no
        /// current segment, an empty segment info is passed to the manager. The links are appended
        /// to the field's list, so each call adds to what earlier calls added.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            BreadcrumbManager breadCrumbManager = new BreadcrumbManager(Request, Response);

            SearchOptionSegmentInformation optionSegmentInfo = new SearchOptionSegmentInformation();
            if (_browseSearchOptionInformation != null)
            {
                optionSegmentInfo.OptionSegmentKey = _browseSearchOptionInformation.BeginSearchOption.Id;
                optionSegmentInfo.NavigationUrl = GenerateSegmentLink(_browseSearchOptionInformation);
                optionSegmentInfo.Title = _title;
            }

            breadCrumbManager.PopulateBreadcrumbItems(_guidedBrowseInfo.Category, optionSegmentInfo);
            _breadCrumb.NavigationLinkList.AddRange(breadCrumbManager.GetNavigationLinks());
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        /// <summary>
        /// Returns null unless a guided browse with a category was loaded and metadata for that
        /// category and the current page has a non-blank NoIndex. Only NoIndex is copied into the
        /// returned object.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata contentMetadata = null;
            ContentService contentService = ServiceFactory.CreateService<ContentService>();
            if (_guidedBrowseInfo != null && _guidedBrowseInfo.Category != null)
            {
                ContentMetadata metaTag = contentService.GetContentMetadata((int)ContentType.Category, _guidedBrowseInfo.Category.Id, SiteContext.Current.CurrentPage.Id);
                if (metaTag != null && !string.IsNullOrWhiteSpace(metaTag.NoIndex))
                {
                    contentMetadata = new ContentMetadata()
                    {
                        NoIndex = metaTag.NoIndex
                    };
                }
            }
            return contentMetadata;
        }
    }
}
