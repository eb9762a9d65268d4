/*
 * Renders an index of a category's enabled prebuilt guided browses as HTML links in a literal, and
 * marks the link that matches the current request as active. OnInit reads the query string into
 * fields: the category, which may be swapped for its linked search category; the current guided
 * browse id; the main index selection; one selected search option; and the browse page URL. OnLoad
 * then writes HTML through an HtmlTextWriter over a StringWriter, sending each guided browse to an
 * alphabetical-index renderer or a search-option-list renderer according to its starting method.
 * Both renderers read those fields through GetAnchorTagCss and the URL helpers, so the query
 * string must be parsed before rendering. IsEmpty becomes true when the category is missing or not
 * browsable, or when no markup is produced.
 */
#region using Directives

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using MelraDex.Web.UI;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Processing;
using VerticalPlatform.Core.Processing.FormSubmit;
using VerticalPlatform.Core.Processing.Search;
using VerticalPlatform.Core.Processing.EntityActions;
using VerticalPlatform.Core.Helpers;

#endregion

namespace ObmeMex.Modules.GuidedBrowse
{
    using GuidedBrowseEntity = VerticalPlatform.Core.Data.Entities.GuidedBrowse;
    using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;

    #region PrebuiltGuidedBrowseIndex

    /// <summary>
    /// This module renders the list of prebuilt guided browses for a category
    /// </summary>
    public class PrebuiltGuidedBrowseIndex : ModuleBase
    {
        private CategoryService _categoryService =
            ServiceFactory.CreateService<CategoryService>();

        private SearchCategoryService _searchCategoryService =
            ServiceFactory.CreateService<SearchCategoryService>();

        /// <summary>
        /// Category from "catid". It becomes the linked search category when catid names a
        /// non-search category whose SearchCategoryId parameter parses as an integer. It stays null
        /// when catid is absent or not an integer.
        /// </summary>
        private Category _category;
        /// <summary>
        /// Left false by default. Only RenderGuidedBrowsePanel sets it to true.
        /// </summary>
        private bool _isEmpty;

        /// <summary>
        /// Raw "gbmis" value, which is null when absent. GetAnchorTagCss compares it with link
        /// labels such as "all", "num" or a start character.
        /// </summary>
        private string _guidedBrowseMainIndexSelection = string.Empty;
        /// <summary>
        /// Id from "gbid". It stays 0 when gbid is absent or not an integer. Only links of the
        /// guided browse with this id can be marked active.
        /// </summary>
        private int _currentGuidedBrowseId;
        /// <summary>
        /// First id in "soids", in query order, that belongs to the first search group of the
        /// current guided browse. It is stored as an invariant string so it compares equal to
        /// labels built with so.Id.ToString(InvariantCulture), and it stays null when nothing
        /// matches.
        /// </summary>
        private string _searchOptionListSelection;
        /// <summary>
        /// URL of the site's "BrowseCategory" page. It is the base for every guided browse link
        /// built by UrlBuilder.
        /// </summary>
        private string _browseCategoryPage;

        protected Literal ltlGuidedBrowseIndex;

        /// <summary>
        /// Gets a value indicating the module is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Runs in OnInit so every field is set before OnLoad renders the links that depend on
            // them.
            PopulateEntitiesFromQueryString();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The measured time covers base.OnLoad, rendering and the dependent module update, and
            // is passed to LogTime in whole milliseconds.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            base.OnLoad(e);
            RenderGuidedBrowsePanel();
            UpdateDependentModules();
            stopwatch.Stop();
            LogTime((int)stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Initializes local members by querying from query string 
        /// </summary>
        private void PopulateEntitiesFromQueryString()
        {
            _guidedBrowseMainIndexSelection = Request.QueryString["gbmis"];

            string categoryIdString = Request.QueryString["catid"];
            if (!string.IsNullOrEmpty(categoryIdString))
            {
                int categoryId;
                if (int.TryParse(categoryIdString, out categoryId))
                {
                    _category = _categoryService.GetById(categoryId);
                    // A normal category is replaced by its search category. For example, if
                    // catid=12 names a non-search category whose parameter value is "40", category
                    // 40 is used. If the parameter is missing or not an integer, category 12 is
                    // kept.
                    if (_category != null && !_category.IsSearchCategory)
                    {
                        var cp = _categoryService.GetCategoryParameter(_category.Id,
                            ParameterType.SearchCategoryId);
                        int searchCategoryId = 0;
                        if (cp != null && int.TryParse(cp.ParameterValue, out searchCategoryId))
                        {
                            _category = _categoryService.GetById(searchCategoryId);
                        }
                    }
                }
            }

            string guidedBrowseIdString = Request.QueryString["gbid"];
            int guidedBrowseId;
            // int.TryParse fails on a null or missing gbid, so the option selection below is
            // parsed only when a valid guided browse id is given.
            if (int.TryParse(guidedBrowseIdString, out guidedBrowseId))
            {
                _currentGuidedBrowseId = guidedBrowseId;
                string selectedOptions = Request.QueryString["soids"];
                var searchOptionIds = new List<int>();
                if (!string.IsNullOrEmpty(selectedOptions))
                {
                    // just check if the text does contain an integer (but can be 
                    // any length - possible case where someone may just try to 
                    // enter incorrectly - does not effect our security)
                    foreach (string searchOptionIdString in selectedOptions.Split(','))
                    {
                        int searchOptionId;
                        // Pieces that are not integers are dropped. For example, "3,x,7" yields
                        // [3, 7].
                        if (int.TryParse(searchOptionIdString, out searchOptionId))
                        {
                            searchOptionIds.Add(searchOptionId);
                        }
                    }

                    // The guided browse is looked up only when soids is non-empty. Only the
                    // options of its first search group are considered.
                    GuidedBrowseInformation guidedBrowseInfo =
                        _searchCategoryService.GetEnabledGuidedBrowseInformationById(guidedBrowseId);

                    if (guidedBrowseInfo.GuidedBrowse != null &&
                        guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                    {
                        GuidedBrowseSearchGroup searchGroup =
                            guidedBrowseInfo.GuidedBrowseSearchGroups[0].GuidedBrowseSearchGroup;
                        SearchOptionCollection searchOptions =
                            _searchCategoryService.GetSearchOptionsBySearchGroupId(searchGroup.SearchGroupId);
                        // The first id in query order that belongs to the group wins. For example,
                        // with soids "9,5" and both ids in the group, the selection is "9".
                        foreach (int searchOptionId in searchOptionIds)
                        {
                            if (searchOptions.FirstOrDefault(x => x.Id == searchOptionId) != null)
                            {
                                _searchOptionListSelection =
                                    searchOptionId.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                }
            }

            // The page is looked up by the name "BrowseCategory" for the current site, and its Id
            // is used directly to build the navigate URL.
            VerticalPlatform.Core.Data.Entities.Page browseCategoryPage = ServiceFactory.CreateService<SiteService>()
                .GetPage(SiteId, "BrowseCategory");
            _browseCategoryPage = GenerateNavigateUrl(ContentType.Page, browseCategoryPage.Id);
        }

        #region RenderGuidedBrowsePanel methods

        /// <summary>
        /// Validates the query string, searches guided browses and renders
        /// controls accordingly.
        /// </summary>
        private void RenderGuidedBrowsePanel()
        {
            // A missing or non-browsable category produces no output and marks the module empty.
            if (_category != null && _searchCategoryService.IsBrowsableCategory(_category.Id))
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // Only guided browses that are both enabled and prebuilt are considered.
                        // Each one writes its own block into the shared htmlWriter.
                        GuidedBrowseCollection guidedBrowseCollection =
                            new GuidedBrowseCollection();

                        // get all guided browses for the category and exclude the guided browses
                        // that are NOT BROWSABLE
                        guidedBrowseCollection.AddRange(
                            _searchCategoryService.GetGuidedBrowsesByCategoryId(_category.Id)
                                .Where(x => x.Enabled && x.Prebuilt));
                        foreach (GuidedBrowseEntity guidedBrowse in guidedBrowseCollection)
                        {
                            // check if guided browse search group exists. if it does,
                            // then render links
                            RenderGuidedBrowsePageLinks(guidedBrowse, htmlWriter);
                        }

                        // The module counts as empty when no guided browse wrote anything, for
                        // example when every browse lacked enabled groups, a supported starting
                        // method, or results to list.
                        if (!string.IsNullOrEmpty(stringWriter.ToString()))
                        {
                            this.ltlGuidedBrowseIndex.Text = stringWriter.ToString();
                        }
                        else
                        {
                            _isEmpty = true;
                        }
                    }
                }
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Render guided browse links
        /// </summary>
        private void RenderGuidedBrowsePageLinks(GuidedBrowseEntity guidedBrowse, HtmlTextWriter htmlWriter)
        {
            // Only enabled search groups of prebuilt type count. Without any, nothing is rendered
            // for this browse.
            GuidedBrowseSearchGroupCollection guidedBrowseSearchGroupCollection =
                new GuidedBrowseSearchGroupCollection();

            guidedBrowseSearchGroupCollection.AddRange(
                _searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(
                    guidedBrowse.Id, GuidedBrowseType.Prebuilt).Where(x => x.Enabled));

            if (guidedBrowseSearchGroupCollection.Count > 0)
            {
                // Starting methods other than these two render nothing.
                switch (guidedBrowse.StartingMethod)
                {
                    case GuidedBrowseStartingMethod.AlphabeticalIndex:
                        RenderAlphabeticalIndexLinks(guidedBrowse, htmlWriter);
                        break;
                    case GuidedBrowseStartingMethod.SearchOptionList:
                        RenderSearchOptionListLinks(guidedBrowse, htmlWriter);
                        break;
                }
            }
        }

        /// <summary>
        /// Renders the guided browse title.
        /// </summary>
        /// <param name="guidedBrowse">The guided browse.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void RenderHeading(GuidedBrowseEntity guidedBrowse, HtmlTextWriter htmlWriter)
        {
            // The class attribute is added before RenderBeginTag so that it attaches to the H3.
            // The name is HTML-encoded.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guided_browse_index_heading");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            htmlWriter.WriteEncodedText(guidedBrowse.Name);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the  guided browse links in html format as an alphabetical index
        /// links.
        /// </summary>
        /// <param name="guidedBrowse">The guided browse.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void RenderAlphabeticalIndexLinks(GuidedBrowseEntity guidedBrowse, HtmlTextWriter htmlWriter)
        {
            // Collects the distinct start characters of the browse's prebuilt results, sorted with
            // the default string comparer, for example ["#", "A", "C"].
            List<string> startCharList = _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(
                GuidedBrowseType.Prebuilt, guidedBrowse.Id, string.Empty)
                .Select(x => x.StartCharacter).Distinct().OrderBy(y => y).ToList();

            // if char start list is empty, the alphabetical index and its
            // content should not be rendered
            if (startCharList.Count > 0)
            {
                // The class carries the browse id, so browse 7 gets "guided_browse_index gb_7".
                string gbDivClass = "guided_browse_index gb_" + guidedBrowse.Id;

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, gbDivClass);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                RenderHeading(guidedBrowse, htmlWriter);

                // render the "ALL" and "#" for items that starts with numeric char
                string classes = string.Empty;
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                // render the "All"
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                // "All" is always the first entry. Its selection value "all" also serves as the
                // CSS label, so it is active when gbmis=all.
                classes = GetAnchorTagCss("all", guidedBrowse.Id);
                RenderAnchorTag(htmlWriter, "All", GetGuidedBrowseUrlFromAlphabeticalIndexLinks(
                    guidedBrowse.Id, "all"), classes);
                htmlWriter.RenderEndTag();

                // render the '#'
                if (startCharList.Contains('#'.ToString()))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    // "#" uses "num" both as its selection value and as its CSS label, so it is
                    // active when gbmis=num.
                    classes = GetAnchorTagCss("num", guidedBrowse.Id);
                    RenderAnchorTag(htmlWriter, '#'.ToString(),
                        GetGuidedBrowseUrlFromAlphabeticalIndexLinks(guidedBrowse.Id, "num"), classes);
                    htmlWriter.RenderEndTag();

                    // Removing "#" keeps the loop below from rendering it a second time as a
                    // letter.
                    startCharList.Remove('#'.ToString());
                }

                // render the A-Z
                foreach (string startChar in startCharList)
                {
                    // Each remaining character is the link text, the selection value and the CSS
                    // label. For example, "B" links with selection "B" and is active when gbmis=B
                    // for this browse.
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    string url = GetGuidedBrowseUrlFromAlphabeticalIndexLinks(guidedBrowse.Id, startChar);
                    classes = GetAnchorTagCss(startChar, guidedBrowse.Id);
                    RenderAnchorTag(htmlWriter, startChar, url, classes);
                    htmlWriter.RenderEndTag();
                }

                // Closes the Ul and then the Div opened above.
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Renders the  guided browse links in html format as a search  option list
        /// of links
        /// </summary>
        /// <param name="guidedBrowse">The guided browse.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void RenderSearchOptionListLinks(GuidedBrowseEntity guidedBrowse, HtmlTextWriter htmlWriter)
        {
            // Runs the same enabled-group query as RenderGuidedBrowsePageLinks, which calls this
            // method only after that query returned at least one group. That makes index 0 below
            // available.
            GuidedBrowseSearchGroupCollection guidedBrowseSearchGroupCollection =
                new GuidedBrowseSearchGroupCollection();

            guidedBrowseSearchGroupCollection.AddRange(
                _searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(
                    guidedBrowse.Id, GuidedBrowseType.Prebuilt).Where(x => x.Enabled).ToList());
            // Only the first group supplies the options listed here.
            GuidedBrowseSearchGroup gbsg = guidedBrowseSearchGroupCollection[0];

            SearchOptionCollection searchOptionCollection = new SearchOptionCollection();

            // Enabled options of that group, sorted by name.
            searchOptionCollection.AddRange(
                _searchCategoryService.GetGuidedBrowseOptions(gbsg).
                Where(x => x.Enabled).OrderBy(x => x.Name).ToList());

            // Keeps only options that have at least one prebuilt result when filtered by the
            // option id. This takes one service call per option.
            SearchOptionCollection searchOptionCollection2 = new SearchOptionCollection();

            foreach (SearchOption so in searchOptionCollection)
            {
                if (_searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(
                    GuidedBrowseType.Prebuilt, guidedBrowse.Id, so.Id.ToString(CultureInfo.InvariantCulture)).ToList().Count > 0)
                {
                    searchOptionCollection2.Add(so);
                }
            }

            // When no option has results, nothing is written, not even the heading.
            if (searchOptionCollection2.Count > 0)
            {
                string gbDivClass = "guided_browse_index gb_" + guidedBrowse.Id;

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, gbDivClass);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                RenderHeading(guidedBrowse, htmlWriter);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                foreach (SearchOption so in searchOptionCollection2)
                {
                    // render the all search options
                    string label = so.Name;
                    // The label is the option id as a string. It parses as an integer, so the link
                    // gets the "search_option" class and is active when it equals
                    // _searchOptionListSelection.
                    string classes = GetAnchorTagCss(so.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.Id);
                    // The number of enabled groups decides which URL form the link uses.
                    string url = GetGuidedBrowseUrlFromSearchOptionListLinks(
                        guidedBrowse.Id, so.Id, guidedBrowseSearchGroupCollection.Count);

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    RenderAnchorTag(htmlWriter, label, url, classes);
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Generates guided browse friendly url from alphabetical index links.
        /// </summary>
        /// <param name="guidedBrowseId">The guided browse id.</param>
        /// <param name="mainIndexSelection">The main index selection.</param>
        /// <returns>Guided browse friendly url</returns>
        private string GetGuidedBrowseUrlFromAlphabeticalIndexLinks(int guidedBrowseId, string mainIndexSelection)
        {
            // _category is non-null here because RenderGuidedBrowsePanel renders only when a
            // category exists.
            return UrlBuilder.GetGuidedBrowseUrl(_browseCategoryPage,
                guidedBrowseId, _category.Id, mainIndexSelection, null, null, null);
        }

        /// <summary>
        /// Generates guided browse friendly url from search option list links.
        /// </summary>
        /// <param name="guidedBrowseId">The guided browse id.</param>
        /// <param name="searchOptionId">The search option id.</param>
        /// <param name="guidedBrowseGroupsCount">The guided browse groups count.</param>
        /// <returns>Guided browse friendly url</returns>
        private string GetGuidedBrowseUrlFromSearchOptionListLinks(int guidedBrowseId,
            int searchOptionId, int guidedBrowseGroupsCount)
        {
            // With exactly one group, the link is a fixed URL for the category. It is built as
            // "/pfu/", the fixed URL id, "soids", the selected-options string, the category name
            // stripped of special characters, and the option names string, with each part
            // separated by "/".
            if (guidedBrowseGroupsCount == 1)
            {
                List<int> searchOptionIds = new List<int>();
                searchOptionIds.Add(searchOptionId);

                FixedUrlService fixedUrlService =
                    ServiceFactory.CreateService<FixedUrlService>();

                // The fixed URL of the current category is used as returned.
                FixedUrl fixedUrl = fixedUrlService.GetFixedUrl(
                    ContentType.Category, _category.Id);

                return "/pfu/" + fixedUrl.Id + "/" + "soids" +
                    "/" + UrlHelper.GenerateSelectedOptionsString(searchOptionIds) +
                    "/" + UrlHelper.RemoveSpecialCharacters(_category.Name) + "/" +
                    UrlHelper.GenerateSelectedOptionNamesString(searchOptionIds);
            }

            // With more than one group, the link opens the guided browse page with the "all"
            // selection, two zero arguments and the option id.
            return UrlBuilder.GetGuidedBrowseUrl(_browseCategoryPage,
                guidedBrowseId, _category.Id, "all", 0, 0,
                searchOptionId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the anchor tag CSS.
        /// </summary>
        /// <param name="tagLabel">The tag label.</param>
        /// <param name="guidedBrowseId">The guided browse id.</param>
        private string GetAnchorTagCss(string tagLabel, int guidedBrowseId)
        {
            // Labels that parse as integers, meaning option ids, get "search_option". All other
            // labels, such as "all", "num", "#" and letters, get "index_letter". Every path
            // returns a non-empty class string.
            string classes = string.Empty;

            int i;
            if (int.TryParse(tagLabel, out i))
            {
                classes = "search_option";
            }
            else
            {
                classes = "index_letter";
            }

            // Only links of the browse named by gbid can become active. For example, with gbid=7
            // and gbmis=B, link "B" of browse 7 gets "index_letter active".
            if (guidedBrowseId == _currentGuidedBrowseId)
            {
                if (_guidedBrowseMainIndexSelection == tagLabel)
                {
                    classes = classes + " " + "active";
                }
                else
                {
                    // When the main index selection does not match, the search option selection is
                    // checked instead. For example, with soids=42, link "42" of the current browse
                    // becomes "search_option active".
                    if (tagLabel == _searchOptionListSelection)
                    {
                        classes = classes + " " + "active";
                    }
                }
            }

            return classes;
        }

        /// <summary>
        /// Renders the anchor tag.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="label">The label.</param>
        /// <param name="link">The link.</param>
        /// <param name="classes">The classes.</param>
        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            // Attributes must be added before RenderBeginTag to attach to the A tag. The class is
            // skipped only when it is empty.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // The label is HTML-encoded, while the href is written through AddAttribute.
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }

        #endregion
    }
    #endregion
}
