/*
 * Renders site search results from Elasticsearch as one page module, for the single content type
 * chosen in module settings: articles, product categories, products, vendors, forum threads or all
 * content mixed. OnLoad reads the "search" and "vendor" query values and the settings, then runs
 * the search for that type. It enriches the hits from the article, category, product and URL
 * services and writes them as HTML strings into literals. The first hits go into the visible list
 * and the rest, up to a total cap, go into a hidden list that a button toggles. Rendering must
 * come before SetTitle and SetSearchHeaderLinkAndLinkText, because those read _resultCount and
 * IsEmpty, which rendering sets. Entries are added to SiteContext.Current.SearchHeaderData, a list
 * shared with the rest of the page, and OnInit clears it first.
 */
namespace ObmeMex.Modules.ContentSearch
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.Dto.Articles;
    using VerticalPlatform.Core.Web.UI;
    using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using Resource = VerticalPlatform.Core.Web.Dto.Articles.Resource;

    /// <summary>
    /// This represents the ElasticSearchResult.
    /// </summary>
    public class ElasticSearchResult : ModuleBase
    {
        /// <summary>
        /// One service instance per control, created when the module is constructed; the render
        /// methods below share them for every lookup in the request.
        /// </summary>
        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private readonly FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private readonly ElasticsearchService _elasticSearchService = ServiceFactory.CreateService<ElasticsearchService>();
        private readonly UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// CSS class names shared by every row renderer, so articles, categories, products, vendors
        /// and forum threads all produce the same row markup.
        /// </summary>
        private const string ElasticSearchResultRowCss = "elastic-search-result-row";
        private const string ElasticResultRowDescriptionCss = "elastic-result-row-description";
        private const string ElasticSearchResultRowImageCss = "elastic-search-result-row-image";
        private const string ElasticSearchResultRowSynopsisCss = "elastic-search-result-row-synopsis";
        private const string ElasticSearchResultReadmoreCss = "elastic-search-result-readmore";
        private const string ElasticSearchResultRowSection = "elastic-search-result-section";
        /// <summary>
        /// Set only when both the content type setting and the "search" query value are non-empty;
        /// otherwise it keeps the enum's default value, and the switch in
        /// RenderFilteredSearchResultsByContentType decides what that means.
        /// </summary>
        private ContentType _contentType;
        /// <summary>
        /// Number of hits shown in the visible list, 10 when the setting is empty; any hit beyond
        /// it goes into the hidden "more" list.
        /// </summary>
        private int _initialResuts;
        /// <summary>
        /// Upper bound on hits fetched and shown, 50 when the setting is empty; it is also the Size
        /// sent to Elasticsearch, doubled for vendor searches.
        /// </summary>
        private int _totalResults;
        /// <summary>
        /// Comma-separated article type ids from settings; they filter the article search and set
        /// the order of grouped article output.
        /// </summary>
        private string _articleTypesIds;
        /// <summary>
        /// True once a content type has rendered at least one hit; SetSiteContextValues copies it
        /// to the page-wide flag.
        /// </summary>
        private bool _isSearchResultsExist;
        private string _searchString = string.Empty;
        /// <summary>
        /// Optional label from settings; when non-empty it replaces the built-in content type name
        /// in the title and in the search header link.
        /// </summary>
        private string _searchLinkText;
        /// <summary>
        /// Raw "vendor" query value, possibly a comma list; it decides the vendor profile check,
        /// filters searches, is appended to category links as "vids" and, for vendor results,
        /// replaces the search entirely.
        /// </summary>
        private string _vendorIds;
        /// <summary>
        /// Backs IsEmpty; set whenever a render path finds nothing or the vendor profile check
        /// rejects the page.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Hit count for the title, count headings and header data; each render method sets it, and
        /// grouped article rendering adds to it group by group.
        /// </summary>
        private int _resultCount;
        private readonly SearchService _searchService = ServiceFactory.CreateService<SearchService>();

        // ProductId for Key and ManufacturerId for Value
        private Dictionary<int, int> _productIdToManufacturerId = new Dictionary<int, int>();
        /// <summary>
        /// Manufacturer vendors keyed by vendor id, loaded in a single call for all product hits.
        /// </summary>
        private Dictionary<int, Vendor> _vendorInformation = new Dictionary<int, Vendor>();
        private bool _displayItemContentType;
        private bool _showTitleInDefaultFormat;
        /// <summary>
        /// Article types whose names may replace the generic label in mixed all-content results.
        /// </summary>
        private ArticleTypeCollection _displayArticleTypeNames;
        private bool _showProductVendors;
        /// <summary>
        /// Pipe-separated article section titles, read from settings each time an article list is
        /// rendered.
        /// </summary>
        private string _articleSectionsToDisplay = string.Empty;
        private bool _showReviewRating;
        /// <summary>
        /// Rating property name matched against each rating resource before stars are rendered.
        /// </summary>
        private string _ratingName = string.Empty;

        /// <summary>
        /// Controls declared in the markup: bookmarkLink takes the anchor for the search header,
        /// ltlSearchResults the visible list, btnViewAll and moreResultContent the toggle and its
        /// container, and ltlMoreSearchResult the overflow list.
        /// </summary>
        protected Literal bookmarkLink;
        protected Literal ltlSearchResults;
        protected HtmlInputButton btnViewAll;
        protected HtmlGenericControl moreResultContent;
        protected Literal ltlMoreSearchResult;

        /// <summary>
        /// Gets a value indicating whether IsEmpty.
        /// </summary>
        public override bool IsEmpty => this._isEmpty;

        /// <summary>
        /// This method is used to handle the init event of the control.
        /// </summary>
        /// <param name="e">The parameter e as EventArgs.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "To adhere to the developer contract.")]
        protected override void OnInit(EventArgs e)
        {
            // The base Init runs before the shared header list is touched.
            base.OnInit(e);
            
            // The list lives on the page-wide SiteContext, so it is emptied here in Init, ahead of
            // the Load step where SetSearchHeaderLinkAndLinkText adds this module's entry.
            if(SiteContext.Current.SearchHeaderData != null)
            {
                SiteContext.Current.SearchHeaderData.Clear();
            }
        }

        /// <summary>
        /// This method is used to handle the load event of the control.
        /// </summary>
        /// <param name="e">The parameter e as EventArgs.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "To adhere to the developer contract.")]
        protected override void OnLoad(EventArgs e)
        {
            // Starts true, so the results render when no vendor filter is given or its first id
            // does not parse.
            bool shouldRenderVendorProfile = true;
            base.OnLoad(e);
            PopulateModuleParameters();
            if (!string.IsNullOrEmpty(this._vendorIds))
            {
                int vendorId;
                // Only the first id of the list is checked; for "vendor=12,34" the profile check
                // uses 12.
                if (int.TryParse(this._vendorIds.Split(',')[0], out vendorId))
                {
                    // Asks the product service whether the vendor profile module should show on
                    // the content search page for the current page name; false suppresses the
                    // whole result set.
                    shouldRenderVendorProfile = this._productService.ShouldRenderVendorProfileModule(vendorId, VendorProfileDisplaySettings.ContentSearchPage, SiteContext.Current.CurrentPage.Name);
                }
            }

            // Order matters: rendering sets _resultCount and _isEmpty, which SetTitle and
            // SetSearchHeaderLinkAndLinkText then read.
            if (shouldRenderVendorProfile)
            {
                this.RenderFilteredSearchResultsByContentType();
                this.SetTitle();
                this.SetSiteContextValues();
                this.SetSearchHeaderLinkAndLinkText();
            }
            else
            {
                this._isEmpty = true;
            }

            // Runs whether results rendered or the module was marked empty.
            this.UpdateDependentModules();
        }

        /// <summary>
        /// This method is used to populate parameters from Custom settings.
        /// </summary>
        private void PopulateModuleParameters()
        {
            // Null when the query string has no "search" key, which leaves the content type and
            // counts unset below.
            this._searchString = this.Request.QueryString["search"];
            string contentTypeValue = this.GetSetting("ElasticSearchResultContentType");
            string numberOfResults = this.GetSetting("ElasticSearchNumberOfResults");
            string totalResults = this.GetSetting("ElasticSearchTotalResults");
            string articleTypesString = this.GetSetting("ElasticSearchArticleTypeList", string.Empty);
            string articleTypesToDisplayString = this.GetSetting("DisplayElasticSearchArticleTypeNames", string.Empty);

            // Content type, counts and article types are taken only when there is both a
            // configured type and a search term.
            if (!string.IsNullOrEmpty(contentTypeValue) && !string.IsNullOrEmpty(this._searchString))
            {
                // The setting holds the enum's numeric value; a non-numeric value makes int.Parse
                // throw a FormatException.
                this._contentType = (ContentType)int.Parse(contentTypeValue, CultureInfo.CurrentCulture);

                // Empty count settings fall back to 10 visible and 50 total hits.
                if (string.IsNullOrEmpty(numberOfResults))
                {
                    numberOfResults = "10";
                }

                if (string.IsNullOrEmpty(totalResults))
                {
                    totalResults = "50";
                }

                // Both values are parsed with the current culture; non-numeric settings throw
                // here.
                this._initialResuts = int.Parse(numberOfResults, CultureInfo.CurrentCulture);
                this._totalResults = int.Parse(totalResults, CultureInfo.CurrentCulture);
                this._articleTypesIds = articleTypesString;
            }

            // These settings are read even when no search term is present, so the header text and
            // flags are always defined.
            this._searchLinkText = this.GetSetting("SearchHeaderLinkText", string.Empty);
            this._displayItemContentType = this.GetBooleanSetting("DisplayElasticSearchItemContentType");
            this._showTitleInDefaultFormat = this.GetBooleanSetting("ShowDefaultElasticSearchResultTitle");
            this._vendorIds = this.Request.QueryString["vendor"];
            // Resolves the configured display type ids to article type entities for the label
            // check in RenderSearchItemContentType.
            this._displayArticleTypeNames = this._articleService.GetArticleTypesByArticleTypeIds(articleTypesToDisplayString);
            this._showReviewRating = this.GetBooleanSetting("ElasticSearchShowReviewRatings");
            this._ratingName = this.GetSetting("ElasticSearchRatingsPropertyName", string.Empty);
        }

        /// <summary>
        /// This method is used to render content based on selected content type.
        /// </summary>
        private void RenderFilteredSearchResultsByContentType()
        {
            // The site is reloaded by id to get its Code, which every search method uses as the
            // Elasticsearch index name.
            var site = ServiceFactory.CreateService<SiteService>().GetSite(SiteContext.Current.Site.Id);
            switch (this._contentType)
            {
                case ContentType.Article:
                    this.RenderArticleSearchResults(site.Code);
                    break;
                case ContentType.Category:
                    this.RenderCategorySearchResults(site.Code);
                    break;
                case ContentType.Product:
                    this.RenderProductSearchResults(site.Code);
                    break;
                case ContentType.Vendor:
                    this.RenderVendorResults(site.Code);
                    break;
                case ContentType.ForumThread:
                    this.RenderForumThreadResults(site.Code);
                    break;
                case ContentType.All:
                    this.RenderAllElasticContent(site.Code);
                    break;
                // Any other value, including the default left by PopulateModuleParameters,
                // produces no output and marks the module empty.
                default:
                    this._isEmpty = true;
                    break;
            }
        }

        /// <summary>
        /// This method is used to get article search results.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderArticleSearchResults(string siteCode)
        {
            // Same request shape as the other content types: the site index, the search term, the
            // current user's country, the total cap as Size and the vendor filter.
            var searchInformation = new SiteSearchInformation
            {
                Index = siteCode,
                SearchText = this._searchString,
                Country = SiteContext.Current.CurrentUser.Country,
                Size = this._totalResults,
                VendorIds = this._vendorIds
            };

            string sortByField = string.Empty;
            // bool.Parse accepts only "True" or "False" in any letter case; any other setting
            // value throws a FormatException.
            bool groupByArticleType = bool.Parse(this.GetSetting("ElasticSearchGroupArticles", "False"));

            // When the setting is on, the search sorts by the published_date field; an empty
            // SortBy leaves ordering to the search service.
            if (bool.Parse(this.GetSetting("SortByArticlePublishedDate", "False")))
            {
                sortByField = "published_date";
            }

            searchInformation.SortBy = sortByField;
            // Restricts the search to the article types configured in settings; with no configured
            // ids the list stays empty.
            searchInformation.ArticleTypes.AddRange(this.GetSelectedArticleTypes());

            // Grouped mode returns one bucket per article type with its own heading; flat mode
            // returns one list rendered as a whole.
            if (groupByArticleType)
            {
                var results = this._elasticSearchService.SearchSiteWideFilteredArticlesWithGroup(searchInformation);
                // A grouped result counts as found when any type bucket exists, even if the
                // database lookup later removes all of its articles.
                if (results.ArticleTypes.Any())
                {
                    // The HTML is built in memory and assigned to the literal, so nothing is
                    // written unless there are results.
                    using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                    {
                        using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                        {
                            this.RenderGroupedArticleSearchResults(results, htmlWriter, groupByArticleType);
                            this.ltlSearchResults.Text = stringWriter.ToString();
                        }
                    }

                    this._isSearchResultsExist = true;
                }
                else
                {
                    this._isEmpty = true;
                }
            }
            else
            {
                // Flat list of article hits; RenderNonGroupedArticleSearchResults removes any hit
                // not found in the database.
                List<SiteSearchCommonResultDocument> results = this._elasticSearchService.SearchSiteWideFilteredArticles(searchInformation);
                if (results.Any())
                {
                    using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                    {
                        using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                        {
                            this.RenderNonGroupedArticleSearchResults(results, htmlWriter, string.Empty, groupByArticleType);
                            this.ltlSearchResults.Text = stringWriter.ToString();
                        }
                    }

                    this._isSearchResultsExist = true;
                }
                else
                {
                    this._isEmpty = true;
                }
            }
        }

        /// <summary>
        /// This method is used to render grouped article search results based on article types.
        /// </summary>
        /// <param name="results">The parameter results as SiteSearchArticleResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="groupByType">The parameter groupByType as bool.</param>
        private void RenderGroupedArticleSearchResults(SiteSearchArticleResultDocument results, HtmlTextWriter htmlWriter, bool groupByType)
        {
            // In default title format, one heading covers all groups, so the total across buckets
            // is summed first; for buckets of 3 and 4 articles, _resultCount becomes 7. These
            // counts come from the search hits, before the database lookup in the rendering step.
            if (this._showTitleInDefaultFormat)
            {
                results.ArticleTypes.ForEach(at => { this._resultCount += at.Articles.Count; });
                this.RenderTabResultCountText(htmlWriter);
            }

            // Buckets are reordered to match the configured type ids, and types not in that list
            // are dropped.
            results = this.OrderArticleTypes(results);
            foreach (var siteSearchArticleTypeResultDocument in results.ArticleTypes)
            {
                // Without the default format, each bucket gets its own count and an encoded
                // heading, for example: News Search Results for "pump".
                if (!this._showTitleInDefaultFormat)
                {
                    this._resultCount += siteSearchArticleTypeResultDocument.Articles.Count();
                    string searchingText = siteSearchArticleTypeResultDocument.ArticleTypeName + " Search Results" + " for " + "\"" + this._searchString + "\"";
                    // The heading id uses the type id, and the class replaces spaces in the
                    // trimmed name, so "Case Study" gives class "article_type_Case_Study".
                    string articleTypeId = "article_type_" + siteSearchArticleTypeResultDocument.ArticleTypeId;
                    string articleTypeHeaderCss = "article_type_" + siteSearchArticleTypeResultDocument.ArticleTypeName.Trim().Replace(" ", "_");

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, articleTypeHeaderCss);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, articleTypeId);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                    htmlWriter.WriteEncodedText(searchingText);
                    htmlWriter.RenderEndTag();
                }

                // Passing groupByType as true stops the callee from overwriting the running
                // _resultCount; the underscored type name becomes the row label.
                this.RenderNonGroupedArticleSearchResults(siteSearchArticleTypeResultDocument.Articles, htmlWriter, siteSearchArticleTypeResultDocument.ArticleTypeName.Trim().Replace(" ", "_"), groupByType);
            }
        }

        /// <summary>
        /// This method is used to render grouped article search results based on article types.
        /// </summary>
        /// <param name="commonResults">The parameter commonResults as List&lt;SiteSearchCommonResultDocument&gt;.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="articleTypeName">The parameter articleTypeName as string.</param>
        /// <param name="groupByType">The parameter groupByType as bool.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "groupByType", Justification = "To adhere to the developer contract.")]
        private void RenderNonGroupedArticleSearchResults(List<SiteSearchCommonResultDocument> commonResults, HtmlTextWriter htmlWriter, string articleTypeName, bool groupByType)
        {
            // Re-read on every call, and later used by RenderArticleSearchResultItem for each row.
            this._articleSectionsToDisplay = base.GetSettingValue("ElasticSearchDisplayArticleSections");
            // All hit ids go to the article service in one comma-separated call rather than one
            // call per hit.
            string articleIds = string.Join(",", commonResults.Select(c => c.Id));
            var articles = this._articleService.GetArticlesByArticleIds(articleIds);
            // Walks backwards so that RemoveAt does not shift entries still to be visited; a hit
            // with no matching database article is removed from the caller's list itself.
            for (int i = commonResults.Count - 1; i >= 0; i--)
            {
                var result = commonResults[i];
                var ra = articles.FirstOrDefault(a => a.Id == result.Id);
                if (ra != null)
                {
                    // Copies the new-window flag, image presence and summary from the database
                    // article onto the hit for the row renderers.
                    result.NewWindow = ra.OpenInNewWindow;
                    result.HasImage = !string.IsNullOrEmpty(ra.ThumbnailImageCode);
                    result.Synopsis = ra.Summary;
                }
                else
                {
                    commonResults.RemoveAt(i);
                }
            }

            // Flat mode counts after the removals above; grouped mode leaves the count to
            // RenderGroupedArticleSearchResults.
            if (!groupByType)
            {
                this._resultCount = commonResults.Count();
                if (this._showTitleInDefaultFormat)
                {
                    this.RenderTabResultCountText(htmlWriter);
                }
            }

            // With more hits than the visible count, the first ones go in a visible list and the
            // rest are written inline after it as a hidden list. For 25 hits with 10 visible and
            // 50 total, rows 0 to 9 show and rows 10 to 24 are hidden. Grouped mode repeats this
            // for each bucket.
            if (commonResults.Count > this._initialResuts)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                for (int i = 0; i < this._initialResuts; i++)
                {
                    this.RenderArticleSearchResultItem(commonResults[i], htmlWriter, articleTypeName);
                }

                htmlWriter.RenderEndTag();
                this.RenderMoreArticleSearchResults(commonResults, htmlWriter, articleTypeName);
            }
            else
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (var result in commonResults)
                {
                    this.RenderArticleSearchResultItem(result, htmlWriter, articleTypeName);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method is used to get category search results.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderCategorySearchResults(string siteCode)
        {
            // Same request as the article search, sent to the category index query.
            var searchInformation = new SiteSearchInformation
            {
                Index = siteCode,
                SearchText = this._searchString,
                Country = SiteContext.Current.CurrentUser.Country,
                Size = this._totalResults,
                VendorIds = this._vendorIds
            };

            // Collects only the hits whose category exists in the database, in search order.
            SiteSearchCategoryResultDocument filteredResult = new SiteSearchCategoryResultDocument();
            filteredResult.Categories = new List<SiteSearchCommonResultDocument>();
            SiteSearchCategoryResultDocument results = this._elasticSearchService.SearchSiteWideFilteredCategories(searchInformation);
            if (results.Categories.Any())
            {
                // Categories and their fixed URLs are each fetched once for all hit ids.
                string categoryIds = string.Join(",", results.Categories.Select(c => c.Id));
                var categories = this._categoryService.GetCategories(categoryIds);
                FixedUrlCollection categoryFixedUrls = this._fixedUrlService.GetFixedUrls(ContentType.Category, categoryIds);
                foreach (var tempResult in results.Categories)
                {
                    // Hits without a database category are skipped, so _resultCount can be lower
                    // than the number of hits.
                    if (categories.ContainsKey(tempResult.Id))
                    {
                        var category = categories[tempResult.Id];
                        tempResult.ContentName = category.Name;
                        // A category with a URL id gets an external link and window flag from the
                        // URL service, one lookup per such category.
                        if (category.UrlId.HasValue)
                        {
                            var externalUrl = this._urlService.GetUrlByUrlId(category.UrlId.Value);
                            if (externalUrl != null)
                            {
                                tempResult.ExternalUrl = externalUrl.UrlText;
                                tempResult.NewWindow = externalUrl.NewWindow;
                            }
                        }

                        tempResult.HasImage = category.HasImage;
                        tempResult.Synopsis = category.Description;
                        // The link target comes from the fixed URL whose content id matches this
                        // category.
                        tempResult.FixedUrl = categoryFixedUrls.FirstOrDefault(f => f.ContentId == tempResult.Id).Url;
                        filteredResult.Categories.Add(tempResult);
                    }
                }

                this._resultCount = filteredResult.Categories.Count();
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // The count heading uses _resultCount set just above, so it reflects only
                        // the categories that survived the database check.
                        if (this._showTitleInDefaultFormat)
                        {
                            this.RenderTabResultCountText(htmlWriter);
                        }

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                        // Only rows in this visible slice switch to the external-link renderer;
                        // the else branch and the overflow list render through
                        // RenderSearchResultItem, which links to the fixed URL.
                        if (filteredResult.Categories.Count > this._initialResuts)
                        {
                            for (int i = 0; i < this._initialResuts; i++)
                            {
                                var result = filteredResult.Categories[i];
                                if (string.IsNullOrWhiteSpace(result.ExternalUrl))
                                {
                                    this.RenderSearchResultItem(result, htmlWriter, ContentType.Category, string.Empty);
                                }
                                else
                                {
                                    this.RenderCategorySearchResultWithExternalLink(result, htmlWriter);
                                }
                            }

                            // The overflow rows go into the separate literal, not into this
                            // writer, so the visible list closes normally below.
                            this.RenderMoreSearchResults(filteredResult.Categories, ContentType.Category);
                        }
                        else
                        {
                            foreach (SiteSearchCommonResultDocument result in filteredResult.Categories)
                            {
                                this.RenderSearchResultItem(result, htmlWriter, ContentType.Category, string.Empty);
                            }
                        }

                        htmlWriter.RenderEndTag();
                        this.ltlSearchResults.Text = stringWriter.ToString();
                    }
                }

                this._isSearchResultsExist = true;
            }
            else
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// This method is used to get product search results.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderProductSearchResults(string siteCode)
        {
            // Same request shape as the other content types.
            var searchInformation = new SiteSearchInformation
                                    {
                                        Index = siteCode,
                                        SearchText = this._searchString,
                                        Country = SiteContext.Current.CurrentUser.Country,
                                        Size = this._totalResults,
                                        VendorIds = this._vendorIds
                                    };
            // When synopses are shown, the site's specification type named "description" (in any
            // letter case) is passed as SpecTypeId; it stays null if the site has none.
            if (bool.Parse(this.GetSetting("ElasticSearchDisplaySynopsis", "False")))
            {
                var specTypeModel = this._productService.GetSpecificationTypeBySiteId(SiteContext.Current.Site.Id);
                searchInformation.SpecTypeId = specTypeModel.FirstOrDefault(x => x.SpecType.Equals("description", StringComparison.InvariantCultureIgnoreCase))?.Id;
            }

            var results = this._elasticSearchService.SearchSiteWideFilteredProducts(searchInformation);
            // Counted before the empty check, so an empty result sets it to 0.
            this._resultCount = results.Products.Count();
            if (results.Products.Count > 0)
            {
                this._showProductVendors = this.GetBooleanSetting("ElasticSearchDisplayProductVendors");
                string productIds = string.Join(",", results.Products.Select(p => p.Id).ToList());
                // Vendors for all product hits in one call, keyed by product id.
                var productVendors = this._searchService.GetProductVendorsForProducts(productIds);
                List<int> vendorIdsFromDataBase = new List<int>();
                foreach (var productVendor in productVendors)
                {
                    // For each product, the first vendor flagged IsManufacturer is recorded both
                    // for the batch vendor load and for the per-row lookup.
                    var manufacturerId = productVendor.Value.Where(pv => pv.IsManufacturer).FirstOrDefault().VendorId;
                    vendorIdsFromDataBase.Add(manufacturerId);
                    this._productIdToManufacturerId.Add(productVendor.Key, manufacturerId);
                }

                // One call loads every manufacturer as a Vendor keyed by vendor id.
                this._vendorInformation = this._productService.GetVendors(string.Join(",", vendorIdsFromDataBase));
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        if (this._showTitleInDefaultFormat)
                        {
                            this.RenderTabResultCountText(htmlWriter);
                        }

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                        // Same split as the other types: the visible slice renders here, and
                        // RenderMoreSearchResults fills the hidden list from the visible count up
                        // to the total cap.
                        if (results.Products.Count > this._initialResuts)
                        {
                            for (int i = 0; i < this._initialResuts; i++)
                            {
                                this.RenderProductSearchResultItem(results.Products[i], htmlWriter);
                            }

                            this.RenderMoreSearchResults(results.Products, ContentType.Product);
                        }
                        else
                        {
                            foreach (SiteSearchCommonResultDocument result in results.Products)
                            {
                                this.RenderProductSearchResultItem(result, htmlWriter);
                            }
                        }

                        htmlWriter.RenderEndTag();
                        this.ltlSearchResults.Text = stringWriter.ToString();
                    }
                }

                this._isSearchResultsExist = true;
            }
            else
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// This method is used to render search results on display.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="contentType">The parameter contentType as ContentType.</param>
        /// <param name="articleTypeName">The parameter articleTypeName as string.</param>
        private void RenderSearchResultItem(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter, ContentType contentType, string articleTypeName)
        {
            // Row layout: li, then a row div holding the image div and a description div, which
            // contains the content type label, the title link and the synopsis.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // HtmlTextWriter applies queued attributes to the next RenderBeginTag, so each
            // AddAttribute must come just before the tag it belongs to.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchResultItemImage(result, htmlWriter, contentType);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticResultRowDescriptionCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchItemContentType(result, htmlWriter, contentType, articleTypeName);
            this.CreateSearchResultItemLink(result, htmlWriter);
            this.RenderSearchResultItemSynopsis(result, htmlWriter);

            // The three end tags close the description div, the row div and the li, in that order.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to render the search result item image.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="contentType">The parameter contentType as ContentType.</param>
        private void RenderSearchResultItemImage(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter, ContentType contentType)
        {
            // The size setting holds the enum's numeric value, with "0" as the fallback; the
            // parsed value is cast without a range check.
            var imageSettingConfigurationValue = 0.ToString();
            ThumbImagesSize imageSizesToRender = (ThumbImagesSize)int.Parse(GetSetting("ElasticSearchResultImageSizes", imageSettingConfigurationValue));
            // The None size means no image block at all.
            if (imageSizesToRender != ThumbImagesSize.None)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowImageCss);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // The alt attribute stays queued while the URL is looked up and is applied,
                // together with src, to the img tag.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, result.ContentName);
                // Starts from the site's default image for the content type and switches to the
                // item's own image only when HasImage is set.
                var imageUrl = this._mediaService.GetDefaultContentImage(SiteContext.Current.Site, contentType);
                if (result.HasImage)
                {
                    imageUrl = this._mediaService.GetContentImage(SiteContext.Current.Site, contentType, result.Id, imageSizesToRender);
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method renders the Item content type on the ES search results.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="contentType">The parameter contentType as ContentType.</param>
        /// <param name="articleTypeName">The parameter articleTypeName as string.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "result", Justification = "To adhere to the developer contract.")]
        private void RenderSearchItemContentType(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter, ContentType contentType, string articleTypeName)
        {
            if (this._displayItemContentType)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "elastic-result-row-content-type");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                // The default label is the enum name, such as "Product"; categories are shown as
                // "Product Category".
                string renderContentType = contentType.ToString();
                if (contentType == ContentType.Category)
                {
                    renderContentType = "Product Category";
                }

                // In all-content mode an article's type name replaces the label only if it is in
                // the configured display list; in article mode any non-empty type name is used.
                // Underscores become spaces, so "Case_Study" shows as "Case Study".
                if (this._contentType == ContentType.All && this._displayArticleTypeNames != null && this._displayArticleTypeNames.Any(at => at.ArticleTypeName == articleTypeName))
                {
                    renderContentType = articleTypeName.Replace("_", " ");
                }
                else if (this._contentType == ContentType.Article && articleTypeName != string.Empty)
                {
                    renderContentType = articleTypeName.Replace("_", " ");
                }

                // The label is written without HTML encoding.
                htmlWriter.Write(renderContentType);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method is used to render the synopsis of the individual search results on the display.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void RenderSearchResultItemSynopsis(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter)
        {
            // The synopsis setting is read again for every row.
            if (bool.Parse(this.GetSetting("ElasticSearchDisplaySynopsis", "False")))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowSynopsisCss);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                int maxLength;
                // A missing or non-numeric length leaves maxLength at 0, which turns truncation
                // off.
                int.TryParse(this.GetSetting("ElasticSearchSynopsisLength"), out maxLength);
                string synopsis = result.Synopsis;
                if (!string.IsNullOrEmpty(synopsis))
                {
                    // Truncation happens only when the synopsis is longer than the limit; with a
                    // limit of 100 and a 250-character synopsis, TruncateHtml cuts it to about 100
                    // characters and adds "... ".
                    if (maxLength != 0 && maxLength < synopsis?.Length)
                    {
                        synopsis = HtmlHelper.TruncateHtml(synopsis, maxLength, "... ");
                    }

                    // The synopsis is written as raw HTML, and the read-more link follows it only
                    // when there is synopsis text.
                    htmlWriter.Write(synopsis);
                    this.CreateReadmoreLink(result, htmlWriter);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method is used to create the readmore link.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void CreateReadmoreLink(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter)
        {
            // Off unless the setting is "True"; any value bool.Parse cannot read throws.
            bool showReadmoreLink = bool.Parse(this.GetSetting("ElasticSearchShowReadmoreLink", "False"));
            if (showReadmoreLink)
            {
                // Points to the same URL as the title link, with the same new-window behaviour.
                string url = this.GenerateContentLinkUrl(result);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                if (result.NewWindow)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }

                // The link text falls back to "Readmore" when the setting is empty.
                string readmoreText = this.GetSetting("ElasticSearchReadmoreText", "Readmore");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultReadmoreCss);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(readmoreText);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method is used to create a link on the search result item.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void CreateSearchResultItemLink(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter)
        {
            // The title link text is the content name, written without encoding.
            string url = GenerateContentLinkUrl(result);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (result.NewWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(result.ContentName);
            htmlWriter.RenderEndTag();
        }

        private string GenerateContentLinkUrl(SiteSearchCommonResultDocument result)
        {
            // The fixed URL has the search term appended for category and product modules. For a
            // fixed URL "/pumps" and the term "ball valve", the result is
            // "/pumps?search=ball+valve"; category links also get "&vids=" plus the raw vendor
            // list. The check uses the module's content type, so rows in all-content mode get no
            // query string.
            var url = result.FixedUrl;
            string searchString = this.Server.UrlEncode(this._searchString);
            if (this._contentType == ContentType.Category)
            {
                url = url + "?" + "search" + "=" + searchString;
                if (!string.IsNullOrEmpty(this._vendorIds))
                {
                    url = url + "&" + "vids" + "=" + this._vendorIds;
                }
            }
            else if (this._contentType == ContentType.Product)
            {
                url = url + "?" + "search" + "=" + searchString;
            }

            return url;
        }

        /// <summary>
        /// This method is used to  render search results of category containing external url.
        /// </summary>
        /// <param name="contentResult">The parameter contentResult as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void RenderCategorySearchResultWithExternalLink(SiteSearchCommonResultDocument contentResult, HtmlTextWriter htmlWriter)
        {
            // Same row layout as RenderSearchResultItem, but the title links to the category's
            // external URL and no content type label is written.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchResultItemImage(contentResult, htmlWriter, ContentType.Category);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticResultRowDescriptionCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, contentResult.ExternalUrl);
            if (contentResult.NewWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(contentResult.ContentName);
            htmlWriter.RenderEndTag();
            this.RenderSearchResultItemSynopsis(contentResult, htmlWriter);

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to generate more search results on clicking on more button.
        /// </summary>
        /// <param name="results">The parameter results as List&lt;SiteSearchCommonResultDocument&gt;.</param>
        /// <param name="contentType">The parameter contentType as ContentType.</param>
        private void RenderMoreSearchResults(List<SiteSearchCommonResultDocument> results, ContentType contentType)
        {
            // Shows the toggle button and gives it a jQuery onclick that slides the container
            // holding the overflow literal open and shut, found by its client id.
            this.btnViewAll.Visible = true;
            this.btnViewAll.Attributes.Add("onclick", "$('#" + this.moreResultContent.ClientID + "').slideToggle();");
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                    // Overflow runs from the visible count up to the smaller of the hit count and
                    // the total cap. With 60 hits, 10 visible and 50 total, rows 10 to 49 are
                    // written.
                    int resultListCount = results.Count;
                    if (results.Count > this._totalResults)
                    {
                        resultListCount = this._totalResults;
                    }

                    for (int i = this._initialResuts; i < resultListCount; i++)
                    {
                        // Products use their own row renderer so the manufacturer line can appear;
                        // other types use the generic row.
                        if (contentType == ContentType.Product)
                        {
                            this.RenderProductSearchResultItem(results[i], htmlWriter);
                        }
                        else
                        {
                            this.RenderSearchResultItem(results[i], htmlWriter, contentType, string.Empty);
                        }
                    }

                    htmlWriter.RenderEndTag();
                    // Replaces the literal's text, so only the last overflow list written in a
                    // request is kept.
                    this.ltlMoreSearchResult.Text = stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// This method is used to render more article search results.
        /// </summary>
        /// <param name="results">The parameter results as List&lt;SiteSearchCommonResultDocument&gt;.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="articleTypeName">The parameter articleTypeName as string.</param>
        private void RenderMoreArticleSearchResults(List<SiteSearchCommonResultDocument> results, HtmlTextWriter htmlWriter, string articleTypeName)
        {
            // A button whose onclick toggles its next sibling, which is the list rendered just
            // after it.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "button viewAll");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "More...");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "$(this).next().slideToggle();");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            // Queued after the input has begun, so the display:none style is applied to the next
            // begin tag, the ul below, and the extra rows start hidden.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            int resultListCount = results.Count;
            if (results.Count > this._totalResults)
            {
                resultListCount = this._totalResults;
            }

            // Same bounds as RenderMoreSearchResults: from the visible count up to the smaller of
            // the hit count and the total cap.
            for (int i = this._initialResuts; i < resultListCount; i++)
            {
                this.RenderArticleSearchResultItem(results[i], htmlWriter, articleTypeName);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to set the title of the control.
        /// </summary>
        private void SetTitle()
        {
            // Each content type has a built-in label unless a header link text is configured;
            // other types leave the label empty.
            string contentTypeName = string.Empty;
            switch (this._contentType)
            {
                case ContentType.Category:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "Product Category" : this._searchLinkText;
                    break;
                case ContentType.Product:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "Product" : this._searchLinkText;
                    break;
                case ContentType.Article:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "Article" : this._searchLinkText;
                    break;
                case ContentType.Vendor:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "Company Profile" : this._searchLinkText;
                    break;
                case ContentType.All:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "All Content" : this._searchLinkText;
                    break;
                case ContentType.ForumThread:
                    contentTypeName = string.IsNullOrEmpty(this._searchLinkText) ? "Forum" : this._searchLinkText;
                    break;
                case ContentType.MediaLibrary:
                case ContentType.YouTube:
                default:
                    break;
            }

            // Both numbers are clamped. For 60 hits with 10 visible and 50 total, the title reads:
            // Showing 1 to 10 of 50 Product for "valve".
            int resultCount = this._resultCount > this._totalResults ? this._totalResults : this._resultCount;
            int count = this._resultCount > this._initialResuts ? this._initialResuts : this._resultCount;
            string title = string.Format("Showing 1 to {0} of {1} {2} for \"{3}\"", count, resultCount, contentTypeName, this._searchString);
            // The default format keeps the module's existing title and appends the clamped count,
            // such as "Products (50)".
            if (this._showTitleInDefaultFormat)
            {
                title = this.Title + " (" + resultCount + ")";
            }

            this.Title = title;
        }

        /// <summary>
        /// This method is used to set the value of a site context property.
        /// </summary>
        private void SetSiteContextValues()
        {
            // Only ever turns the page-wide flag on, so any module with results leaves it true for
            // the rest of the page.
            if (!SiteContext.Current.IsSearchResultsExist && this._isSearchResultsExist)
            {
                SiteContext.Current.IsSearchResultsExist = true;
            }
        }

        /// <summary>
        /// This method is used to get the list of configured article types in admin settings.
        /// </summary>
        /// <returns>The list of configured article types in admin settings.</returns>
        private ArticleTypeCollection GetSelectedArticleTypes()
        {
            // Each id is parsed and looked up separately; non-numeric ids and ids with no article
            // type are skipped, and an empty setting gives an empty collection.
            ArticleTypeCollection articleTypes = new ArticleTypeCollection();
            if (!string.IsNullOrEmpty(this._articleTypesIds))
            {
                foreach (string articleTypeId in this._articleTypesIds.Split(','))
                {
                    int id;
                    if (int.TryParse(articleTypeId, out id))
                    {
                        var articleType = this._articleService.GetArticleType(id);
                        if (articleType != null)
                        {
                            articleTypes.Add(articleType);
                        }
                    }
                }
            }

            return articleTypes;
        }

        /// <summary>
        /// This method is used to set the sequence of displaying the categorized article results.
        /// </summary>
        /// <param name="results">The parameter results as SiteSearchArticleResultDocument.</param>
        /// <returns>The SiteSearchArticleResultDocument.</returns>
        private SiteSearchArticleResultDocument OrderArticleTypes(SiteSearchArticleResultDocument results)
        {
            // With no configured ids, the search result is returned unchanged. Otherwise a new
            // list follows the configured order, so "5,2" against buckets for types 2 and 7 yields
            // only the bucket for type 2.
            SiteSearchArticleResultDocument finalRes = new SiteSearchArticleResultDocument();
            if (string.IsNullOrEmpty(this._articleTypesIds))
            {
                finalRes = results;
            }
            else
            {
                finalRes.ArticleTypes = new List<SiteSearchArticleTypeResultDocument>();
                foreach (string articleTypeId in this._articleTypesIds.Split(','))
                {
                    int articleTypeIdInteger;
                    if (int.TryParse(articleTypeId, out articleTypeIdInteger))
                    {
                        SiteSearchArticleTypeResultDocument res = results.ArticleTypes.FirstOrDefault(x => x.ArticleTypeId == articleTypeIdInteger);
                        if (res != null)
                        {
                            finalRes.ArticleTypes.Add(res);
                        }
                    }
                }
            }

            return finalRes;
        }

        /// <summary>
        /// This method is used to get the link name of the content.
        /// </summary>
        /// <returns>The link name of the content.</returns>
        private string GetSearchHeaderLinkText()
        {
            // The configured header text wins; otherwise the content type's name comes from
            // EnumHelper.
            string linkText = string.Empty;
            if (!string.IsNullOrEmpty(this._searchLinkText))
            {
                linkText = this._searchLinkText;
            }
            else
            {
                linkText = EnumHelper.GetContentTypeName(this._contentType);
            }

            return linkText;
        }

        /// <summary>
        /// This method is used to set the outcome of the search result to be displayed in the navigation tree.
        /// </summary>
        private void SetSearchHeaderLinkAndLinkText()
        {
            string text = this.GetSearchHeaderLinkText();
            // A header entry is made only for a set content type with results and a non-empty
            // label.
            if (this._contentType != ContentType.None && !this.IsEmpty && !string.IsNullOrEmpty(text))
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // The anchor name is built from the module instance id and the label, such
                        // as "42-Product", passed through StringHelper.FormatUrl so that each
                        // module on the page gets its own bookmark.
                        var link = StringHelper.FormatUrl(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", this.ModuleInstanceId, text));
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, link);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchResultPlaceHolder");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.RenderEndTag();
                        // InnerWriter is the StringWriter, so this yields the empty anchor's
                        // markup.
                        this.bookmarkLink.Text = htmlWriter.InnerWriter.ToString();
                        var searchResultData = new SearchResultData();
                        searchResultData.ModuleInstanceId = this.ModuleInstanceId.ToString(CultureInfo.InstalledUICulture);
                        searchResultData.SearchResultModuleText = text;
                        // The entry carries the module id, label and hit count for the shared
                        // header list cleared in OnInit.
                        searchResultData.SearchResultModuleCounts = this._resultCount;
                        
                        SiteContext.Current.SearchHeaderData.Add(searchResultData);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to render the search results of vendors and more results.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderVendorResults(string siteCode)
        {
            // Vendor results come from one of two sources: the vendors named in the query string,
            // or a search.
            VendorCollection resultVendors = new VendorCollection();
            if (!string.IsNullOrEmpty(this._vendorIds))
            {
                // Explicit vendors are kept only if they have tabbed profiles enabled and no
                // parent vendor.
                var tabProfileEnabledVendors = this._productService.GetVendorsWithEnabledTabProfiles(this._vendorIds);
                foreach (Vendor tabProfileEnabledVendor in tabProfileEnabledVendors.Where(v => !v.ParentVendorId.HasValue))
                {
                    resultVendors.Add(tabProfileEnabledVendor);
                }

                this._resultCount = resultVendors.Count();
            }
            else
            {
                var searchInformation = new SiteSearchInformation();
                searchInformation.Index = SiteContext.Current.Site.Code;
                searchInformation.SearchText = this._searchString;
                // This search asks for twice the total cap, and its index comes from the site
                // context rather than the siteCode argument.
                searchInformation.Size = (this._totalResults) * 2;
                searchInformation.Country = SiteContext.Current.CurrentUser.Country;
                var results = this._elasticSearchService.SearchSiteWideFilteredVendors(searchInformation);
                // Counted from the search hits, before the parent and child profile lookup below
                // narrows them.
                this._resultCount = results.Vendors.Count();
                if (results != null && results.Vendors != null && results.Vendors.Any())
                {
                    // Hit ids are sent as a comma list to load the parent and child vendors that
                    // have tabbed profiles.
                    resultVendors = this._productService.GetAvailableParentAndChildVendorsWithTabbedProfile(StringHelper.GetCommaSeparatedString(results.Vendors, v => v.Id));
                }
            }

            if (resultVendors.Any())
            {
                bool showReadMoreButton = false;
                // Caps the list at the total, then at the visible count. For 30 vendors with 20
                // total and 10 visible, 10 render here and the read-more list gets the next 10.
                IEnumerable<Vendor> resultVendorsToRender = resultVendors.Count() <= this._totalResults ? resultVendors : resultVendors.Take(this._totalResults);
                if (resultVendorsToRender.Count() > this._initialResuts)
                {
                    resultVendorsToRender = resultVendorsToRender.Take(this._initialResuts);
                    showReadMoreButton = true;
                }

                // The writer wraps its own StringWriter, and InnerWriter returns that text for the
                // literal.
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter()))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorSearchResults");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    this.RenderSearchVendors(htmlWriter, resultVendorsToRender);
                    htmlWriter.RenderEndTag();
                    this.ltlSearchResults.Text = htmlWriter.InnerWriter.ToString();
                    if (showReadMoreButton)
                    {
                        // The overflow is taken from the full list: skip the visible count, then
                        // take total minus visible.
                        this.RenderMoreVendorsLink(resultVendors.Skip(this._initialResuts).Take(this._totalResults - this._initialResuts));
                    }
                }
            }
            else
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// Turns each vendor into a common result document so that the shared image and synopsis
        /// renderers can be reused; the vendor name is stripped of HTML and the list class tells
        /// the main list from the overflow list.
        /// </summary>
        private void RenderSearchVendors(HtmlTextWriter writer, IEnumerable<Vendor> vendors, string listClass = "searchVendors")
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, listClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var vendor in vendors)
            {
                var result = new SiteSearchCommonResultDocument
                {
                    Id = vendor.Id,
                    ContentName = StringHelper.RemoveHtmlTags(vendor.Name),
                    FixedUrl = UrlBuilder.GetVendorDetailPageUrl(vendor.Id),
                    HasImage = vendor.HasImage,
                    Synopsis = vendor.Description
                };

                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowCss);
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                this.RenderSearchResultItemImage(result, writer, ContentType.Vendor);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, ElasticResultRowDescriptionCss);
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "searched_vendor_link");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetVendorDetailPageUrl(vendor.Id));
                // The anchor carries the vendor id as its element id, formatted with the invariant
                // culture.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, vendor.Id.ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(result.ContentName);
                writer.RenderEndTag();
                this.RenderSearchResultItemSynopsis(result, writer);
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }

        private void RenderMoreVendorsLink(IEnumerable<Vendor> vendorsToRender)
        {
            // Same toggle setup as RenderMoreSearchResults; the overflow vendors are written into
            // the overflow literal with their own list class.
            this.btnViewAll.Visible = true;
            this.btnViewAll.Attributes.Add("onclick", "$('#" + this.moreResultContent.ClientID + "').slideToggle();");
            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter()))
            {
                this.RenderSearchVendors(htmlWriter, vendorsToRender, "moreSearchVendors");
                this.ltlMoreSearchResult.Text = htmlWriter.InnerWriter.ToString();
            }
        }

        /// <summary>
        /// This method is to render forum threads search results.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderForumThreadResults(string siteCode)
        {
            // Forum threads are searched without the vendor filter, and the index comes from the
            // site context rather than the siteCode argument.
            SiteSearchInformation siteSearchInformation = new SiteSearchInformation();
            siteSearchInformation.Index = SiteContext.Current.Site.Code;
            siteSearchInformation.SearchText = this._searchString;
            siteSearchInformation.Size = this._totalResults;
            siteSearchInformation.Country = SiteContext.Current.CurrentUser.Country;
            var results = this._elasticSearchService.SearchSiteWideFilteredForumThreads(siteSearchInformation);
            this._resultCount = results.ForumThreads.Count();
            if (results.ForumThreads.Any())
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        this.RenderForumThreadSearchResults(results, htmlWriter);
                        this.ltlSearchResults.Text = stringWriter.ToString();
                    }
                }

                this._isSearchResultsExist = true;
            }
            else
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// This method is used to render forum thread search results.
        /// </summary>
        /// <param name="results">The parameter results as SiteSearchForumThreadResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void RenderForumThreadSearchResults(SiteSearchForumThreadResultDocument results, HtmlTextWriter htmlWriter)
        {
            // Same visible and overflow split as the other types, using the generic row with the
            // forum thread label.
            if (results.ForumThreads.Count > this._initialResuts)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                for (int i = 0; i < this._initialResuts; i++)
                {
                    this.RenderSearchResultItem(results.ForumThreads[i], htmlWriter, ContentType.ForumThread, string.Empty);
                }

                htmlWriter.RenderEndTag();
                this.RenderMoreSearchResults(results.ForumThreads, ContentType.ForumThread);
            }
            else
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (SiteSearchCommonResultDocument tempResult in results.ForumThreads)
                {
                    this.RenderSearchResultItem(tempResult, htmlWriter, ContentType.ForumThread, string.Empty);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// This method is for rendering all contenttype results for full text search elastic.
        /// </summary>
        /// <param name="siteCode">The parameter siteCode as string.</param>
        private void RenderAllElasticContent(string siteCode)
        {
            // Same request shape as the other content types.
            var searchInformation = new SiteSearchInformation
            {
                Index = siteCode,
                SearchText = this._searchString,
                Country = SiteContext.Current.CurrentUser.Country,
                Size = this._totalResults,
                VendorIds = this._vendorIds
            };
            // Same "description" spec type lookup as the product search, so product hits in the
            // mix can carry it.
            if (bool.Parse(this.GetSetting("ElasticSearchDisplaySynopsis", "False")))
            {
                var specTypeModel = this._productService.GetSpecificationTypeBySiteId(SiteContext.Current.Site.Id);
                searchInformation.SpecTypeId = specTypeModel.FirstOrDefault(x => x.SpecType.Equals("description", StringComparison.InvariantCultureIgnoreCase))?.Id;
            }

            // Non-category content comes from one search, and categories from a separate one;
            // matched categories are appended to the first result list.
            var resultList = this._elasticSearchService.SearchSiteWideFilteredAllContent(searchInformation);
            SiteSearchCategoryResultDocument results = this._elasticSearchService.SearchSiteWideFilteredCategoriesForAllContent(searchInformation);
            if (results.Categories.Any())
            {
                string categoryIds = string.Join(",", results.Categories.Select(c => c.Id));
                var categories = this._categoryService.GetCategories(categoryIds);
                FixedUrlCollection categoryFixedUrls = this._fixedUrlService.GetFixedUrls(ContentType.Category, categoryIds);
                foreach (var categoryResult in results.Categories)
                {
                    int categoryId = categoryResult.Id;
                    var singleCategory = new SiteSearchAllResultDocument();
                    // The hit's score is kept so categories can be ranked together with the other
                    // content.
                    var filteredResult = new SiteSearchCommonResultDocument { Id = categoryId, Score = categoryResult.Score };
                    // Categories missing from the database are not added, and each added one is
                    // tagged with the Category content type name.
                    if (categories.ContainsKey(categoryId))
                    {
                        var category = categories[categoryId];
                        singleCategory.ContentType = ContentType.Category.ToString();
                        filteredResult.ContentName = category.Name;
                        if (category.UrlId.HasValue)
                        {
                            var externalUrl = this._urlService.GetUrlByUrlId(category.UrlId.Value);
                            if (externalUrl != null)
                            {
                                filteredResult.ExternalUrl = externalUrl.UrlText;
                                filteredResult.NewWindow = externalUrl.NewWindow;
                            }
                        }

                        filteredResult.HasImage = category.HasImage;
                        filteredResult.Synopsis = category.Description;
                        filteredResult.FixedUrl = categoryFixedUrls.FirstOrDefault(f => f.ContentId == categoryId).Url;
                        singleCategory.CommonResult = filteredResult;
                        resultList.ResultList.Add(singleCategory);
                    }
                }
            }

            // Everything is sorted by score, highest first, so a category scoring 8.1 comes before
            // an article scoring 6.4.
            var finalResult = resultList.ResultList.OrderByDescending(r => r.CommonResult.Score).ToList();
            this._resultCount = finalResult.Count();
            if (finalResult.Any())
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // In all-content mode the default format writes a plain "Search Results
                        // for" heading instead of the count text.
                        if (this._showTitleInDefaultFormat)
                        {
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                            htmlWriter.WriteEncodedText("Search Results" + " for " + "\"" + this._searchString + "\"");
                            htmlWriter.RenderEndTag();
                        }

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                        if (finalResult.Count > this._initialResuts)
                        {
                            for (int i = 0; i < this._initialResuts; i++)
                            {
                                ContentType elasticContentType;
                                // The stored type string is parsed back to the enum; if parsing
                                // fails, the default enum value is used. Only articles pass their
                                // type name for the label.
                                System.Enum.TryParse(finalResult[i].ContentType, out elasticContentType);
                                string articleTypeNameForAllContent = string.Empty;
                                if (elasticContentType == ContentType.Article)
                                {
                                    articleTypeNameForAllContent = finalResult[i].ArticleTypeName;
                                }

                                this.RenderSearchResultItem(finalResult[i].CommonResult, htmlWriter, elasticContentType, articleTypeNameForAllContent);
                            }

                            this.RenderMoreSearchResultsForAllElasticContent(finalResult);
                        }
                        else
                        {
                            foreach (var singleCategory in finalResult)
                            {
                                ContentType elasticContentType;
                                System.Enum.TryParse(singleCategory.ContentType, out elasticContentType);
                                string articleTypeNameForAllContent = string.Empty;
                                if (elasticContentType == ContentType.Article)
                                {
                                    articleTypeNameForAllContent = singleCategory.ArticleTypeName;
                                }

                                this.RenderSearchResultItem(singleCategory.CommonResult, htmlWriter, elasticContentType, articleTypeNameForAllContent);
                            }
                        }

                        htmlWriter.RenderEndTag();
                        this.ltlSearchResults.Text = stringWriter.ToString();
                    }
                }

                this._isSearchResultsExist = true;
            }
        }

        /// <summary>
        /// This method is used to generate more search results on clicking on more button for rendering all contenttype results for full text search elastic.
        /// </summary>
        /// <param name="results">The parameter results as List&lt;SiteSearchAllResultDocument&gt;.</param>
        private void RenderMoreSearchResultsForAllElasticContent(List<SiteSearchAllResultDocument> results)
        {
            // Same bounds and toggle as RenderMoreSearchResults, but each row's content type comes
            // from its own document.
            this.btnViewAll.Visible = true;
            this.btnViewAll.Attributes.Add("onclick", "$('#" + this.moreResultContent.ClientID + "').slideToggle();");
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                    int resultListCount = results.Count;
                    if (results.Count > this._totalResults)
                    {
                        resultListCount = this._totalResults;
                    }

                    for (int i = this._initialResuts; i < resultListCount; i++)
                    {
                        ContentType elasticContentType;
                        System.Enum.TryParse(results[i].ContentType, out elasticContentType);
                        string articleTypeNameForAllContent = string.Empty;
                        if (elasticContentType == ContentType.Article)
                        {
                            articleTypeNameForAllContent = results[i].ArticleTypeName;
                        }

                        this.RenderSearchResultItem(results[i].CommonResult, htmlWriter, elasticContentType, articleTypeNameForAllContent);
                    }

                    htmlWriter.RenderEndTag();
                    this.ltlMoreSearchResult.Text = stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// This method is used to render the Results count string for each of the tab sections of content similar to the previous elastic search page.
        /// </summary>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void RenderTabResultCountText(HtmlTextWriter htmlWriter)
        {
            // Same clamping as SetTitle. It runs during rendering, before SetTitle changes Title,
            // so the heading shows the module's configured title.
            var resultCount = this._resultCount > this._totalResults ? this._totalResults : this._resultCount;
            var count = this._resultCount > this._initialResuts ? this._initialResuts : this._resultCount;
            var text = string.Format("Showing 1 to {0} of {1} {2} for \"{3}\"", count, resultCount, this.Title, this._searchString);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.WriteEncodedText(text);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to render product search results on display.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        private void RenderProductSearchResultItem(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter)
        {
            // Products with no recorded manufacturer map to 0, which means no vendor line.
            int manufacturerId = this._productIdToManufacturerId.ContainsKey(result.Id) ? this._productIdToManufacturerId[result.Id] : 0;
            var manufacturer = manufacturerId != 0 ? this._vendorInformation[manufacturerId] : null;
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchResultItemImage(result, htmlWriter, ContentType.Product);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticResultRowDescriptionCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchItemContentType(result, htmlWriter, ContentType.Product, string.Empty);
            this.CreateSearchResultItemLink(result, htmlWriter);
            // The manufacturer name is shown only when the setting is on, and it is written
            // without encoding.
            if (this._showProductVendors && manufacturer != null)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "elastic-result-row-vendor");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                htmlWriter.Write(manufacturer.Name);
                htmlWriter.RenderEndTag();
            }

            this.RenderSearchResultItemSynopsis(result, htmlWriter);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to render article search results on display.
        /// </summary>
        /// <param name="result">The parameter result as SiteSearchCommonResultDocument.</param>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="articleTypeName">The parameter articleTypeName as string.</param>
        private void RenderArticleSearchResultItem(SiteSearchCommonResultDocument result, HtmlTextWriter htmlWriter, string articleTypeName)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticSearchResultRowCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchResultItemImage(result, htmlWriter, ContentType.Article);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ElasticResultRowDescriptionCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            this.RenderSearchItemContentType(result, htmlWriter, ContentType.Article, articleTypeName);
            this.CreateSearchResultItemLink(result, htmlWriter);

            // The article's configuration entity is loaded once per rendered row, and only when
            // sections or ratings are wanted.
            if (!string.IsNullOrEmpty(this._articleSectionsToDisplay) || this._showReviewRating)
            {
                var articleEntity = this._articleService.GetArticleConfigurationEntity(result.Id);
                // The rating section is the first section holding any rating resource.
                var ratingSection = articleEntity.Sections.Where(s => s.Resources.Any(r => r.ResourceType == ResourceType.Rating)).FirstOrDefault();
                
                if (ratingSection != null && this._showReviewRating)
                {
                    foreach (var resource in ratingSection.Resources)
                    {
                        var ratingResource = resource as RatingResource;

                        // Resources that are not RatingResource give null here and so never match
                        // the configured rating name.
                        if (ratingResource?.RatingCustomPropertyName == this._ratingName)
                        {
                            this.RenderUserReviewRating(htmlWriter, result.Id, ratingResource);
                        }
                    }
                }

                // The setting is split on '|', and empty entries are skipped; "Summary|Specs"
                // checks both titles against the article's sections.
                var sectionsToDisplay = this._articleSectionsToDisplay.Split('|');
                for (int i = 0; i < sectionsToDisplay.Length; i++)
                {
                    var sectionTitle = sectionsToDisplay[i];
                    if (!string.IsNullOrEmpty(sectionTitle))
                    {
                        bool doesArticleHaveSection = articleEntity.Sections.Any(s => s.Title == sectionTitle);
                        if (doesArticleHaveSection)
                        {
                            Section currentSection = articleEntity.Sections.Where(s => s.Title == sectionTitle).FirstOrDefault();
                            // A section is shown only when its first resource is text.
                            if (currentSection.Resources.FirstOrDefault() is TextResource textResource)
                            {
                                // The title and text are joined into raw HTML and written without
                                // encoding.
                                string sectionHtml = "<b class='title'>" + sectionTitle + "</b>" + "<span>" + textResource.Text + "</span>";
                                // The fixed section class is combined with the section's own CSS
                                // class.
                                string sectionClass = ElasticSearchResultRowSection + " " + currentSection.CssClass;
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, sectionClass);
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                                htmlWriter.Write(sectionHtml);
                                htmlWriter.RenderEndTag();
                            }
                        }
                    }
                }
            }

            this.RenderSearchResultItemSynopsis(result, htmlWriter);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method is used to rendering the review rating stars.
        /// </summary>
        /// <param name="htmlWriter">The parameter htmlWriter as HtmlTextWriter.</param>
        /// <param name="articleId">The parameter articleId as int.</param>
        /// <param name="ratingResource">The parameter ratingResource as RatingResource.</param>
        private void RenderUserReviewRating(HtmlTextWriter htmlWriter, int articleId, RatingResource ratingResource)
        {
            // Creates its own ArticleService rather than using the field.
            var configurationService = ServiceFactory.CreateService<ArticleService>();

            var customArticleProperties = configurationService.GetArticleCustomProperties(articleId);
            // The property name may be a comma list, and each name is looked up among the site's
            // custom properties.
            var ratingCustomPropertyNames = ratingResource.RatingCustomPropertyName.Split(',');
            var ratingCustomPropertyCollection = configurationService.GetCustomProperties(SiteContext.Current.Site.Id).Where(rc => ratingCustomPropertyNames.Contains(rc.PropertyName));
            // The rating block is written only when the article has a value for at least one of
            // those properties.
            if (customArticleProperties.Where(ac => ratingCustomPropertyCollection.Select(rc => rc.Id).Contains(ac.CustomPropertyId)).Any())
            {
                // schema.org AggregateRating microdata with a fixed range of 1 to 5.
                htmlWriter.AddAttribute("itemprop", "aggregateRating");
                htmlWriter.AddAttribute("itemscope", string.Empty);
                htmlWriter.AddAttribute("itemtype", "http://schema.org/AggregateRating");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.AddAttribute("itemprop", "worstRating");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "1");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute("itemprop", "bestRating");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "5");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                // Names are handled in list order, and a name with no site property or no article
                // value is skipped.
                foreach (var customPropertyName in ratingCustomPropertyNames)
                {
                    var currentRatingProperty = ratingCustomPropertyCollection.Where(rc => rc.PropertyName == customPropertyName).FirstOrDefault();
                    var currentArticleProperty = currentRatingProperty != null
                        ? customArticleProperties.Where(ac => ac.CustomPropertyId == currentRatingProperty.Id).FirstOrDefault()
                        : null;

                    if (currentArticleProperty != null)
                    {
                        float parsedCustomPropertyValue;
                        // The value is parsed with the current culture, and a failed parse gives
                        // 0; it is written back with the invariant culture, so 4.5 becomes "4.5".
                        parsedCustomPropertyValue = float.TryParse(currentArticleProperty.CustomPropertyValue, out parsedCustomPropertyValue) ? parsedCustomPropertyValue : 0;
                        htmlWriter.AddAttribute("ratingScore", parsedCustomPropertyValue.ToString(CultureInfo.InvariantCulture));
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.RenderEndTag();

                        htmlWriter.AddAttribute("itemprop", "ratingValue");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, parsedCustomPropertyValue.ToString(CultureInfo.InvariantCulture));
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                        htmlWriter.RenderEndTag();

                        // Each matched rating is followed by its own "Write a Review" link to the
                        // review type list URL.
                        string title = "Write a Review";
                        string writeAReviewLinkCssClass = "writeAReview";
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, writeAReviewLinkCssClass);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl());
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, writeAReviewLinkCssClass);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(title);
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                    }
                }

                // Closes the AggregateRating div opened above.
                htmlWriter.RenderEndTag();
            }
        }
    }
}
