/*
 * Renders guided browse navigation HTML for the category named in the query string. OnInit reads
 * catid, gbid, gbmis and soids into fields, following a category's guided browse redirection
 * parameter. OnLoad writes one block per enabled guided browse into a string writer: either an
 * All, #, A–Z letter index or a name-sorted list of search option links. The result goes into the
 * literal, or the module is marked empty. The fields read at init decide which anchor gets the
 * "active" class, so they must be set before rendering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web.UI;
using ObmeMex.Controls;

namespace ObmeMex.Modules.GuidedBrowse
{
    public class GuidedBrowseIndex : ModuleBase
    {
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();

        /// <summary>
        /// Null when catid is missing, not an integer or not found, or when a redirect target is
        /// not found; a null category leaves the module empty.
        /// </summary>
        private Category _category = null;
        /// <summary>
        /// Raw gbmis value, compared case-sensitively with letter labels and with "all" or "num" to
        /// mark the active index link.
        /// </summary>
        private string _guidedBrowseMainIndexSelection = string.Empty;
        private bool _isEmpty = false;
        /// <summary>
        /// Stays 0 when gbid is missing or not an integer; active highlighting applies only to
        /// links of the guided browse with this id.
        /// </summary>
        private int _currentGuidedBrowseId;
        /// <summary>
        /// Invariant text of the selected search option id; null means no option link is
        /// highlighted.
        /// </summary>
        private string _searchOptionListSelection = null;
        /// <summary>
        /// Set by a renderer after it opens its outer div, so the per-browse method knows whether a
        /// closing tag is owed.
        /// </summary>
        private bool _containerOpened = false;

        protected Literal ltlGuidedBrowseIndex;

        public override bool IsEmpty { get { return _isEmpty; } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            PopulateEntitiesFromQueryString();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The timing covers base loading, rendering and the dependent module update; elapsed
            // milliseconds are passed to LogTime under "Load".
            var logTimer = new Stopwatch();
            logTimer.Start();
            
            base.OnLoad(e);

            RenderGuidedBrowsePanel();

            UpdateDependentModules();

            logTimer.Stop();
            LogTime((Int32)logTimer.ElapsedMilliseconds, "Load");
        }

        private void PopulateEntitiesFromQueryString()
        {
            _guidedBrowseMainIndexSelection = Request.QueryString["gbmis"];

            var categoryId = Request.QueryString["catid"];

            int result;

            // A value that is not an integer leaves _category null without querying the service.
            if (!string.IsNullOrEmpty(categoryId) && int.TryParse(categoryId, out result))
            {
                _category = _categoryService.GetById(result);

                // Only non-search categories are redirected: when the
                // RedirectionCriteriaGuidedBrowse parameter's value parses as an id, that category
                // replaces this one. This is one hop; the target's own parameter is not followed.
                if (_category != null && !_category.IsSearchCategory)
                {
                    var redirectCategoryParam = _categoryService.GetCategoryParameter(_category.Id, ParameterType.RedirectionCriteriaGuidedBrowse);
                    var redirectCategoryId = 0;

                    if (redirectCategoryParam != null && int.TryParse(redirectCategoryParam.ParameterValue, out redirectCategoryId))
                    {
                        _category = _categoryService.GetById(redirectCategoryId);
                    }
                }
            }

            int guidedBrowseId;

            // soids is read only when gbid parses, so without gbid no option can be selected.
            if (int.TryParse(Request.QueryString["gbid"], out guidedBrowseId))
            {
                _currentGuidedBrowseId = guidedBrowseId;

                var soids = Request.QueryString["soids"];

                var searchOptionIds = new List<int>();

                // soids is comma-separated and non-numeric entries are dropped, e.g. "12,x,40"
                // gives [12, 40].
                if (!string.IsNullOrEmpty(soids))
                {
                    foreach (var s in soids.Split(new [] { ',' }))
                    {
                        int searchOptionId;

                        if (int.TryParse(s, out searchOptionId))
                        {
                            searchOptionIds.Add(searchOptionId);
                        }
                    }

                    // Only the first search group of the enabled guided browse is checked for the
                    // requested options.
                    var guidedBrowseInfo = _searchCategoryService.GetEnabledGuidedBrowseInformationById(guidedBrowseId);

                    if (guidedBrowseInfo.GuidedBrowse != null && guidedBrowseInfo.GuidedBrowseSearchGroups.Count > 0)
                    {
                        GuidedBrowseSearchGroup searchGroup = guidedBrowseInfo.GuidedBrowseSearchGroups[0].GuidedBrowseSearchGroup;
                        SearchOptionCollection searchOptions = _searchCategoryService.GetSearchOptionsBySearchGroupId(searchGroup.SearchGroupId);

                        // The first id in query order that exists in the group wins. E.g. soids
                        // "5,9" with only 9 in the group selects "9".
                        foreach (var searchOptionId in searchOptionIds)
                        {
                            if (searchOptions.FirstOrDefault(x => x.Id == searchOptionId) != null)
                            {
                                _searchOptionListSelection = searchOptionId.ToString(CultureInfo.InvariantCulture);

                                break;
                            }
                        }
                    }
                }
            }
        }

        private void RenderGuidedBrowsePanel()
        {
            // Categories that are not browsable render nothing and report IsEmpty.
            if (_category != null && _searchCategoryService.IsBrowsableCategory(_category.Id))
            {
                using (var sw = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (var htmlWriter = new HtmlTextWriter(sw))
                    {
                        var guidedBrowses = new GuidedBrowseCollection();

                        // Every enabled guided browse appends its block to the same writer, in
                        // service order.
                        guidedBrowses.AddRange(_searchCategoryService.GetGuidedBrowsesByCategoryId(_category.Id).Where(x => x.Enabled));

                        foreach (var guidedBrowse in guidedBrowses)
                        {
                            RenderGuidedBrowsePageLinks(guidedBrowse, htmlWriter);
                        }

                        // An empty string means no guided browse produced output; IsEmpty is then
                        // true and the literal keeps its markup value.
                        string rendered = sw.ToString();

                        if (!string.IsNullOrEmpty(rendered))
                            ltlGuidedBrowseIndex.Text = rendered;
                        else
                            _isEmpty = true;
                    }
                }
            }
            else
                _isEmpty = true;
        }

        private void RenderGuidedBrowsePageLinks(VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse, HtmlTextWriter htmlWriter)
        {
            var searchGroups = new GuidedBrowseSearchGroupCollection();

            // Only enabled groups of type Show count; a guided browse without any renders nothing.
            searchGroups.AddRange(_searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(guidedBrowse.Id, GuidedBrowseType.Show).Where(x => x.Enabled).ToList());

            if (searchGroups.Count > 0)
            {
                // Reset per guided browse so a flag left by an earlier one cannot emit an extra
                // end tag when this one writes nothing, such as an option list with no enabled
                // options.
                _containerOpened = false;

                // Starting methods other than these three produce no output.
                switch (guidedBrowse.StartingMethod)
                {
                    case GuidedBrowseStartingMethod.AlphabeticalIndex:

                        RenderAlphabeticalIndexLinks(guidedBrowse, htmlWriter);

                        break;

                    case GuidedBrowseStartingMethod.SearchOptions:
                    case GuidedBrowseStartingMethod.SearchGroup:

                        RenderSearchOptionListLinks(guidedBrowse, htmlWriter);

                        break;
                }

                // Closes the outer div opened inside the chosen rendering method, when one was
                // opened. Those methods close their own ul but leave the div open for this call.
                if (_containerOpened)
                    htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes the guided browse name as an encoded h3, inside the container div and before the
        /// ul.
        /// </summary>
        private void RenderHeading(VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse, HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guided_browse_index_heading");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            htmlWriter.WriteEncodedText(guidedBrowse.Name);
            htmlWriter.RenderEndTag();
        }

        private void RenderAlphabeticalIndexLinks(VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse, HtmlTextWriter htmlWriter)
        {
            // The container class carries the guided browse id, e.g. id 7 gives
            // "guided_browse_index gb_7".
            string containerCss = string.Format("guided_browse_index gb_{0}", guidedBrowse.Id);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, containerCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            _containerOpened = true;

            //Header content outside of the UL.
            RenderHeading(guidedBrowse, htmlWriter);

            var link = string.Empty;
            var cssClass = string.Empty;

            // The list always holds 28 items: All, #, then A to Z. It is closed at the end of this
            // method, while the div is left for the caller to close.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            //Start ("all") button
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            cssClass = GetAnchorTagCss(GuidedBrowseConstants.AllCharactorsText, guidedBrowse.Id);
            RenderAnchorTag(htmlWriter, GuidedBrowseConstants.AllCharactorsSymbol, GetGuidedBrowseUrlFromAlphabeticalIndexLinks(guidedBrowse.Id, GuidedBrowseConstants.AllCharactorsText), cssClass);
            htmlWriter.RenderEndTag();

            //# button - to be used if there are numbers/special chars in the search options
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            cssClass = GetAnchorTagCss(GuidedBrowseConstants.SpecialCharactorText, guidedBrowse.Id);
            RenderAnchorTag(htmlWriter, GuidedBrowseConstants.SpecialCharactorSymbol.ToString(), GetGuidedBrowseUrlFromAlphabeticalIndexLinks(guidedBrowse.Id, GuidedBrowseConstants.SpecialCharactorText), cssClass);
            htmlWriter.RenderEndTag();

            // Only uppercase ASCII letters are listed, so a gbmis of "b" highlights no letter.
            foreach (char c in "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray())
            {
                string characterString = c.ToString(CultureInfo.InvariantCulture);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                link = GetGuidedBrowseUrlFromAlphabeticalIndexLinks(guidedBrowse.Id, characterString);
                cssClass = GetAnchorTagCss(characterString, guidedBrowse.Id);
                RenderAnchorTag(htmlWriter, characterString, link, cssClass);
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        private void RenderSearchOptionListLinks(VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse, HtmlTextWriter htmlWriter)
        {
            var searchGroups = new GuidedBrowseSearchGroupCollection();

            // The same filtered group query as the caller is repeated; only the first group's
            // options are listed.
            searchGroups.AddRange(_searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(guidedBrowse.Id, GuidedBrowseType.Show).Where(x => x.Enabled).ToList());

            if (searchGroups.Count > 0)
            {
                GuidedBrowseSearchGroup guidedBrowseSearchGroup = searchGroups[0];

                SearchOptionCollection searchOptions = _searchCategoryService.GetGuidedBrowseOptions(guidedBrowseSearchGroup);

                var options = new SearchOptionCollection();

                if (searchOptions.Count > 0)
                {
                    // Disabled options are dropped and the rest are sorted by name. When none
                    // remain, no div is opened and _containerOpened stays false.
                    options.AddRange(searchOptions.Where(x => x.Enabled).OrderBy(x => x.Name).ToList());
                }

                if (options.Count > 0)
                {
                    string containerCss = string.Format("guided_browse_index gb_{0}", guidedBrowse.Id);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, containerCss);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    _containerOpened = true;
                    RenderHeading(guidedBrowse, htmlWriter);

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    foreach (var searchOption in options)
                    {
                        string name = searchOption.Name;
                        // The id text always parses as an integer, so these links get
                        // "search_option" and are matched against the soids selection.
                        string cssClasses = GetAnchorTagCss(searchOption.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.Id);
                        string url = GetGuidedBrowseUrlFromSearchOptionListLinks(guidedBrowse.Id, searchOption.Id);

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        RenderAnchorTag(htmlWriter, name, url, cssClasses);
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Looks up the site's BrowseCategory page on every call, so once per letter link. The URL
        /// carries the guided browse id, the category id and the index selection.
        /// </summary>
        private string GetGuidedBrowseUrlFromAlphabeticalIndexLinks(int guidedBrowseId, string mainIndexSelection)
        {
            var page = ServiceFactory.CreateService<SiteService>().GetPage(SiteId, "BrowseCategory");

            return UrlBuilder.GetGuidedBrowseUrl(GenerateNavigateUrl(ContentType.Page, page.Id), guidedBrowseId, _category.Id, mainIndexSelection);
        }

        private string GetGuidedBrowseUrlFromSearchOptionListLinks(int guidedBrowseId, int searchOptionId)
        {
            // If there's only one search group we can build a friendly url
            if (_searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(guidedBrowseId, GuidedBrowseType.Show).Where(x => x.Enabled).ToList().Count == 1)
            {
                // With exactly one enabled Show group, a fixed-URL path is built instead, shaped
                // "/pfu/{fixedUrlId}/soids/{selected options}/{category name without special
                // characters}/{option names}".
                var searchOptionIds = new List<int>();

                searchOptionIds.Add(searchOptionId);

                FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, _category.Id);

                return "/pfu/" + fixedUrl.Id + "/" + "soids" + "/" + VerticalPlatform.Core.Helpers.UrlHelper.GenerateSelectedOptionsString(searchOptionIds) + "/" +
                       VerticalPlatform.Core.Helpers.UrlHelper.RemoveSpecialCharacters(_category.Name) + "/" + VerticalPlatform.Core.Helpers.UrlHelper.GenerateSelectedOptionNamesString(searchOptionIds);
            }
            
            // With zero or several groups, the browse page URL is used with "all" as the index
            // selection and the option id as the last argument.
            var page = ServiceFactory.CreateService<SiteService>().GetPage(SiteId, "BrowseCategory");
            return UrlBuilder.GetGuidedBrowseUrl(GenerateNavigateUrl(ContentType.Page, page.Id), guidedBrowseId, _category.Id, GuidedBrowseConstants.AllCharactorsText, 0, 0, searchOptionId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Numeric labels (option ids) get "search_option"; "all", "num" and letters get
        /// "index_letter". "active" is added only for the current guided browse when the label
        /// equals gbmis or the selected option. E.g. with gbid=3 and gbmis=B, link B of browse 3
        /// gets "index_letter active", and link B of browse 4 gets "index_letter".
        /// </summary>
        private string GetAnchorTagCss(string tagLabel, int guidedBrowseId)
        {
            var cssClasses = string.Empty;
            var searchOptionId = 0;

            if (Int32.TryParse(tagLabel, out searchOptionId))
            {
                cssClasses = "search_option";
            }
            else
            {
                cssClasses = "index_letter";
            }

            if (guidedBrowseId == _currentGuidedBrowseId)
            {
                if (_guidedBrowseMainIndexSelection == tagLabel)
                {
                    cssClasses = cssClasses + " " + "active";
                }
                else if (tagLabel == _searchOptionListSelection)
                {
                    cssClasses = cssClasses + " " + "active";
                }
            }
            
            return cssClasses;
        }

        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            // Attributes must be added before RenderBeginTag, which applies pending attributes to
            // the next tag it opens. href is always written, and class is written only when
            // non-empty.
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);

            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }

            textWriter.RenderBeginTag(HtmlTextWriterTag.A); // start anchor
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag(); // End anchor.
        }
    }
}
