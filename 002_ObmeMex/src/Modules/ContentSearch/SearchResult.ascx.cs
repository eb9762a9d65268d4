/*
 * Runs a site search for the "search" query string against one content type chosen in module
 * settings, and writes the results as HTML lists into literals. Articles are searched across the
 * current site plus the sites of the configured article types, and can be grouped under one header
 * per type. Product and product-directory searches use a separate service call and a single
 * header. A list longer than the module limit shows the first part and hides the rest behind a
 * toggle button. OnLoad reads settings first, then sets the title, renders, flags the site-wide
 * results state, and finally adds a bookmark anchor and a SearchResultData entry to
 * SiteContext.Current.SearchHeaderData; OnInit clears that entry list first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Collections;
using VerticalPlatform.Core.Constants;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using ObmeMex.Controls.FilteredSearch;
using VerticalPlatform.Core.Data.CompositeEntities;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.ContentSearch
{
    public class SearchResult : ModuleBase
    {
        #region Private variables & Public Properties
        private string _searchText;
        /// <summary>
        /// A comma-separated list of article type ids taken straight from settings; stays null when
        /// that setting is empty.
        /// </summary>
        private string _articleTypeIds;
        /// <summary>
        /// ContentType.None when the setting is missing or not an integer, and in that case nothing
        /// is rendered.
        /// </summary>
        private ContentType _contentType;
        /// <summary>
        /// The maximum number of rows asked of the search service; defaults to 50.
        /// </summary>
        private int _databaseResults;
        /// <summary>
        /// The number of results shown before the rest go behind a "More" toggle; defaults to 20.
        /// </summary>
        private int _moduleResults;
        private bool _groupByType;
        private bool _isSearchResultsExist = false;
        private string _searchLinkText;
        private bool _isEmpty;
        /// <summary>
        /// Added up across article groups, but assigned outright for product searches; reported in
        /// the search header data.
        /// </summary>
        private int _resultCount;

        protected Literal bookmarkLink;
        protected Literal ltlSearchResults;
        protected HtmlInputButton btnViewAll;
        protected HtmlGenericControl moreResultContent;
        protected Literal ltlMoreSearchResult;

        private SearchService _contentSearchService = ServiceFactory.CreateService<SearchService>();
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        #endregion

        #region Public Properties
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }
        #endregion

        #region Base Methods
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Clears the shared header data before any OnLoad adds to it during the request.
            SiteContext.Current.SearchHeaderData.Clear();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Settings must be read first, because every later step depends on _contentType,
            // _searchText and the limits.
            PopulateModuleSettings();
            SetTitle();
            RenderFilteredSearchResultsByContentType();
            SetSiteContextValues();
            // Runs after rendering so that IsEmpty and _resultCount reflect what was actually
            // found.
            SetSearchHeaderLinkAndLinkText();
            UpdateDependentModules();
        }
        #endregion

        #region Private Methods        

        private void PopulateModuleSettings()
        {
            _searchText = Request.QueryString["search"];

            // A null default keeps _articleTypeIds null when the setting is absent or empty.
            string articleTypeList = GetSetting("SearchResultArticleTypeList", null);
            if (!string.IsNullOrEmpty(articleTypeList))
            {
                _articleTypeIds = articleTypeList;
            }

            int contentTypeVal;
            if (int.TryParse(GetSetting("SearchResultContentType"), out contentTypeVal))
            {
                _contentType = (ContentType)contentTypeVal;
            }
            else
            {
                _contentType = ContentType.None;
            }

            int databaseResultVal;
            // If the setting is non-numeric, TryParse fails and the field stays 0.
            if (int.TryParse(GetSetting("SearchResultNumberOfDatabaseResults", "50"), out databaseResultVal))
            {
                _databaseResults = databaseResultVal;
            }

            int moduleResultVal;
            if (int.TryParse(GetSetting("SearchResultNumberOfModuleResults", "20"), out moduleResultVal))
            {
                _moduleResults = moduleResultVal;
            }

            bool groupByTypeVal = false;
            // bool.TryParse accepts "True" or "false" in any case; anything else leaves grouping
            // off.
            if (bool.TryParse(GetSetting("SearchResultGroupArticles", "False"), out groupByTypeVal))
            {
                _groupByType = groupByTypeVal;
            }

            _searchLinkText = GetSetting("SearchHeaderLinkText", string.Empty);
        }

        /// <summary>
        /// For content types other than Article, Product and ProductDirectory, nothing is written,
        /// and the literal is set to an empty string.
        /// </summary>
        private void RenderFilteredSearchResultsByContentType()
        {
            var currentSiteId = SiteContext.Current.Site.Id;
            GeoLocation CurrentLocation = MelraDex.Web.SiteContext.Current.CurrentUser.Location;

            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    if (_contentType == ContentType.Article)
                    {
                        // Site ids are kept without duplicates. For example, current site 1 with
                        // types on sites 1 and 3 gives "1,3".
                        List<int> siteList = new List<int>();
                        siteList.Add(currentSiteId);
                        if (_articleTypeIds != null)
                        {
                            foreach (string articleTypeIdString in _articleTypeIds.Split(','))
                            {
                                // Entries that are not integers are skipped, as in
                                // GetSelectedArticleTypes.
                                int articleTypeId;
                                if (!int.TryParse(articleTypeIdString, out articleTypeId))
                                {
                                    continue;
                                }
                                ArticleType articleType = _articleService.GetArticleType(articleTypeId);
                                if (articleType != null)
                                {
                                    if (!siteList.Contains(articleType.SiteId))
                                    {
                                        siteList.Add(articleType.SiteId);
                                    }
                                }
                            }
                        }

                        string siteIds = string.Join(",", siteList.ToArray());

                        // The raw type-id list is passed along with the site list, so the search
                        // can filter by type as well as by site.
                        ArticleCollection articles = _contentSearchService.SearchArticleContent(siteIds, _searchText, _databaseResults, CurrentLocation, _articleTypeIds);
                        RenderArticleSearchResults(articles, htmlWriter);
                    }
                    else if (_contentType == ContentType.ProductDirectory || _contentType == ContentType.Product)
                    {
                        FilteredSearchResultCollection results = _contentSearchService.SearchContent(currentSiteId, _searchText, _contentType, _databaseResults, CurrentLocation);

                        // The header's class and id are the same string, built from the enum's
                        // integer value.
                        string headerClassName = "content_type_" + (int)_contentType;
                        string headerId = "content_type_" + (int)_contentType;

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, headerClassName);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, headerId);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                        // The header text is encoded, so any markup in the search text is shown as
                        // plain text.
                        htmlWriter.WriteEncodedText(EnumHelper.GetContentTypeName(_contentType) + " Search Results for \"" + _searchText + "\"");
                        htmlWriter.RenderEndTag();

                        RenderSearchResults(results, htmlWriter);
                    }

                    // Writes everything rendered above, including article group headers and any
                    // hidden overflow lists, into the main literal.
                    ltlSearchResults.Text = stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// With grouping on, only articles whose type is among the selected types are shown, in the
        /// order of the setting. Each group is limited separately by the module result count.
        /// </summary>
        private void RenderArticleSearchResults(ArticleCollection articles, HtmlTextWriter htmlWriter)
        {
            if (articles.Any())
            {
                if (_groupByType)
                {
                    // Iterate over the selected list of article types and make sure to render them in their specified order of index
                    foreach (ArticleType articleType in GetSelectedArticleTypes())
                    {
                        ArticleCollection articlesForType = new ArticleCollection();
                        // Filters the fetched articles down to the current type; a type with no
                        // matches gets no header.
                        articlesForType.AddRange(articles.Where(a => a.TypeId == articleType.Id));

                        if (articlesForType.Any())
                        {
                            RenderArticleTypeHeader(articleType, htmlWriter);
                            RenderArticleResults(articlesForType, htmlWriter);
                        }
                    }
                }
                else
                {
                    RenderArticleResults(articles, htmlWriter);
                }
            }
            else
            {
                // Set only when the search returned no articles at all, before any grouping.
                _isEmpty = true;
            }
        }

        private void RenderArticleTypeHeader(ArticleType articleType, HtmlTextWriter htmlWriter)
        {
            string headerId = "article_type_" + articleType.Id;
            // The class comes from the type name with spaces replaced, for example "Case Study"
            // becomes "article_type_Case_Study".
            string headerClassName = "article_type_" + articleType.ArticleTypeName.Trim().Replace(" ", "_");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, headerClassName);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, headerId);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.WriteEncodedText(articleType.ArticleTypeName + " Search Results for \"" + _searchText + "\"");
            htmlWriter.RenderEndTag();
        }

        private void RenderArticleResults(ArticleCollection articles, HtmlTextWriter htmlWriter)
        {
            // Called once per group when grouping is on, so the count adds up across the groups.
            _isSearchResultsExist = true;
            _resultCount += articles.Count;

            // Articles are converted to the same result shape as product results, so all content
            // shares RenderSearchResultItem.
            FilteredSearchResultCollection searchResults = new FilteredSearchResultCollection();
            foreach (var article in articles)
            {
                FilteredSearchResult searchResult = new FilteredSearchResult();
                searchResult.ContentType = ContentType.Article;
                searchResult.ContentId = article.Id;
                searchResult.ModuleContentType = ContentType.Article;
                searchResult.EntityName = article.Title;
                searchResult.NewWindow = article.OpenInNewWindow;
                // determine external url                    
                if (article.IsExternal)
                {
                    // ExternalUrl is set only for external articles that have a url id; all others
                    // link to their generated navigation url.
                    if (article.ExternalUrlId != null)
                    {
                        if (article.ExternalUrlId.HasValue)
                        {
                            searchResult.ExternalUrl = UrlProvider.GetExternalUrl(article.ExternalUrlId.Value, null, article.SiteId);
                        }
                    }
                }

                searchResults.Add(searchResult);
            }

            // With the limit at 20, 25 articles give 20 visible items followed by a button and a
            // hidden list of 5.
            if (searchResults.Count > _moduleResults)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                for (int i = 0; i < _moduleResults; i++)
                {
                    RenderSearchResultItem(searchResults[i], htmlWriter);
                }

                htmlWriter.RenderEndTag();
                RenderMoreArticleSearchResults(searchResults, htmlWriter);
            }
            else
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (FilteredSearchResult searchResult in searchResults)
                {
                    RenderSearchResultItem(searchResult, htmlWriter);
                }
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// The button's inline script toggles its next sibling element, so the hidden list must be
        /// written directly after the button.
        /// </summary>
        private void RenderMoreArticleSearchResults(FilteredSearchResultCollection results, HtmlTextWriter htmlWriter)
        {
            // build the "view more" html - start with a form button followed by a hidden list
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "button viewAll");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "More...");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "$(this).next().slideToggle();");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            // now render the hidden list with any remaining results
            for (int i = _moduleResults; i < results.Count; i++)
            {
                RenderSearchResultItem(results[i], htmlWriter);
            }
            htmlWriter.RenderEndTag();

        }

        /// <summary>
        /// Unlike the article path, overflow items go into the separate server-side container. The
        /// count is assigned here rather than added to.
        /// </summary>
        private void RenderSearchResults(FilteredSearchResultCollection searchResults, HtmlTextWriter htmlWriter)
        {
            _resultCount = searchResults.Count();
            if (searchResults.Count > 0)
            {
                _isSearchResultsExist = true;
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                if (searchResults.Count > _moduleResults)
                {
                    for (int i = 0; i < _moduleResults; i++)
                    {
                        RenderSearchResultItem(searchResults[i], htmlWriter);
                    }
                    // This writes to its own buffer, so the visible list being built in htmlWriter
                    // holds only the first items.
                    RenderMoreSearchResults(searchResults, _moduleResults);
                }
                else
                {
                    foreach (FilteredSearchResult searchResult in searchResults)
                    {
                        RenderSearchResultItem(searchResult, htmlWriter);
                    }
                }
                htmlWriter.RenderEndTag();
            }
            else
            {
                _isEmpty = true;
            }
        }

        private void RenderMoreSearchResults(FilteredSearchResultCollection searchResults, int startIndex)
        {
            btnViewAll.Visible = true;
            // The script targets the container by its client id, so the button and the container
            // have to stay paired.
            btnViewAll.Attributes.Add("onclick", "$('#" + moreResultContent.ClientID + "').slideToggle();");

            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                    for (int i = startIndex; i < searchResults.Count; i++)
                    {
                        RenderSearchResultItem(searchResults[i], htmlWriter);
                    }
                    htmlWriter.RenderEndTag();
                    ltlMoreSearchResult.Text = stringWriter.ToString();
                }
            }
        }

        private void RenderSearchResultItem(FilteredSearchResult result, HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            string url = GetNavigationUrl(result);
            // An external url replaces the navigation url only for product directories and
            // articles. A new window is opened only when NewWindow is true.
            if (!string.IsNullOrWhiteSpace(result.ExternalUrl))
            {
                if (result.ContentType == ContentType.ProductDirectory || result.ContentType == ContentType.Article)
                {
                    url = result.ExternalUrl;
                    if (result.NewWindow == true)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "blank");
                    }
                }
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.WriteEncodedText(result.EntityName);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }

        private string GetNavigationUrl(FilteredSearchResult result)
        {
            string url = GenerateNavigateUrl(result.ContentType, result.ContentId);
            // A product directory reached from a result whose module type is not a product
            // directory carries the search text along, url-encoded, as a "search" parameter.
            if (result.ContentType == ContentType.ProductDirectory && result.ModuleContentType != ContentType.ProductDirectory)
            {
                url = url + "?search=" + this.Server.UrlEncode(Request.QueryString["search"]);
            }
            return url;
        }


        /// <summary>
        /// For any other content type the title is left as it was.
        /// </summary>
        private void SetTitle()
        {
            switch (_contentType)
            {
                case ContentType.ProductDirectory:
                    Title = "Product Directory Search Results for \"" + _searchText + "\"";
                    break;
                case ContentType.Product:
                    Title = "Product Search Results for \"" + _searchText + "\"";
                    break;
                case ContentType.Article:
                    Title = "Article Search Results for \"" + _searchText + "\"";
                    break;
            }
        }

        /// <summary>
        /// Only ever turns the site-wide flag on, so a search module with no results cannot clear
        /// it after another module has set it.
        /// </summary>
        private void SetSiteContextValues()
        {
            if (!SiteContext.Current.IsSearchResultsExist && _isSearchResultsExist)
            {
                SiteContext.Current.IsSearchResultsExist = true;
            }
        }

        /// <summary>
        /// Keeps the order of the setting and skips entries that are not integers or that the
        /// service does not find.
        /// </summary>
        private ArticleTypeCollection GetSelectedArticleTypes()
        {
            ArticleTypeCollection types = new ArticleTypeCollection();
            if (!string.IsNullOrEmpty(_articleTypeIds))
            {
                var idStrings = _articleTypeIds.Split(',');

                foreach (var idString in idStrings)
                {
                    int id;
                    if (int.TryParse(idString, out id))
                    {
                        var type = _articleService.GetArticleType(id);
                        if (type != null)
                            types.Add(type);
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// Uses the configured link text when it is present, otherwise the display name of the
        /// content type.
        /// </summary>
        private string GetSearchHeaderLinkText()
        {
            string searchLinkText = string.Empty;
            if (!string.IsNullOrEmpty(_searchLinkText))
            {
                searchLinkText = _searchLinkText;
            }
            else
            {
                searchLinkText = EnumHelper.GetContentTypeName(_contentType);
            }

            return searchLinkText;
        }

        private void SetSearchHeaderLinkAndLinkText()
        {
            string searchHeaderLinkText = GetSearchHeaderLinkText();
            // No anchor and no header entry are added when the module is empty or has no link
            // text.
            if (!IsEmpty && !string.IsNullOrEmpty(searchHeaderLinkText))
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (var htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // The anchor name joins the module instance id and the link text and is
                        // passed through FormatUrl, so it differs for each module instance.
                        var bookmarkLinkName = StringHelper.FormatUrl(string.Format(CultureInfo.InvariantCulture,
                            "{0}-{1}", ModuleInstanceId, searchHeaderLinkText));
                        
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, bookmarkLinkName);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchResultPlaceHolder");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.RenderEndTag();
                        bookmarkLink.Text = htmlWriter.InnerWriter.ToString();


                        SearchResultData searchResultData = new SearchResultData();
                        searchResultData.ModuleInstanceId = ModuleInstanceId.ToString(CultureInfo.InstalledUICulture);
                        searchResultData.SearchResultModuleText = searchHeaderLinkText;
                        // Carries the number of results found, not just the number shown before
                        // the "More" toggle.
                        searchResultData.SearchResultModuleCounts = _resultCount;
                         
                        SiteContext.Current.SearchHeaderData.Add(searchResultData);

                    }
                }

            }
        }
        #endregion
    }
}
