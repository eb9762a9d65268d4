/*
 * Renders a configurable list of articles as an ASP.NET user control module, drawn either from the
 * platform's article search data or from an external RSS feed. OnInit does nearly all the work. It
 * reads module settings and query string values into fields, picks a SQL or Elasticsearch data
 * manager and builds an ArticleListQueryParameter. It then runs the article query, retrying with
 * broader queries when the result is empty, and writes each article as HTML into literal controls
 * in the order the display settings give. A clone of the query, taken before visitor-chosen
 * filters are applied, feeds the category, vendor and custom-property drop-downs, so their options
 * ignore the current selection. OnPreRender restores drop-down selections and registers one
 * startup script per module instance, which includes click-through tracking gathered while rows
 * were written.
 */
namespace ObmeMex.Modules.Articles
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;
    using VerticalPlatform.Core;
    using VerticalPlatform.Core.Configuration;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Dao.Implementations;
    using VerticalPlatform.Core.Data.DataManager;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web;
    using VerticalPlatform.Core.Web.Dto.Articles;
    using VerticalPlatform.Core.Web.Providers;
    using VerticalPlatform.Core.Web.UI;
    using VerticalPlatform.Core.Web.UI.Articles;
    using VerticalPlatform.Core.Web.UI.Extensions;
    using VerticalPlatform.Core.Web.UI.Ratings;
    using MelraDex.Web;
    using MelraDex.Web.Providers;
    using MelraDex.Web.UI;
    using VPCoreData = VerticalPlatform.Core.Data;
    using Article = VerticalPlatform.Core.Data.Entities.Article;

    /// <summary>
    /// Article List class.
    /// </summary>
    public class ArticleList : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IVideoProvider
    {
        #region Private Members
        /// <summary>
        /// Fallback for the ArticleListPageSize setting. It is kept as a string because it passes
        /// through GetSetting, and it is parsed wherever the page size is needed.
        /// </summary>
        private const string DefaultArticleListPageSize = "20";
        /// <summary>
        /// Heading text written for a group whose name is null or empty, when group headings are
        /// shown.
        /// </summary>
        private const string NotGrouped = "None";
        /// <summary>
        /// Read-more text used when the SynopsisReadMoreLinkText setting is absent and also when it
        /// is set to an empty string.
        /// </summary>
        private const string DefaultReadMoreText = "read more";
        /// <summary>
        /// Protocol-relative script address. It is written once per list, ahead of the first inline
        /// video, together with a second Brightcove script.
        /// </summary>
        private const string BrightcoveScriptUrl = "//sadmin.brightcove.com/js/APIModules_all.js";

        /// <summary>
        /// Start Date - Couple With "End Date".
        /// </summary>
        private const string StartDateFormat1 = "Start Date";

        /// <summary>
        /// Start date - Couple With "End date".
        /// </summary>
        private const string StartDateFormat2 = "Start date";

        /// <summary>
        /// End Date - Couple With "Start Date".
        /// </summary>
        private const string EndDateFormat1 = "End Date";

        /// <summary>
        /// End date - Couple With "Start date".
        /// </summary>
        private const string EndDateFormat2 = "End date";

        /// <summary>
        /// Filter is Or.
        /// </summary>
        private const string AutomaticFilterType = "Or";

        /// <summary>
        /// CSS class put on article links whose clicks are tracked. It is passed on to the
        /// thumbnail, title and read-more renderers.
        /// </summary>
        private const string ClickThroughTrackingCssClass = "clickthrough";

        /// <summary>
        /// Write a review link text constant.
        /// </summary>
        private const string WriteAReviewLinkText = "Write a Review";

        /// <summary>
        /// Be the first to write a review link text constant.
        /// </summary>
        private const string BeTheFirstToWriteAReviewLinkText = "Be the first to write a review!";

        /// <summary>
        /// Write a review css class.
        /// </summary>
        private const string WriteAReviewCssClass = "writeReview";

        /// <summary>
        /// First review css class.
        /// </summary>
        private const string FirstReviewCssClass = "firstReview";

        /// <summary>
        /// Filter is Or.
        /// </summary>
        private const string CustomFilterType = "Or";

        /// <summary>
        /// No Sorting Specified.
        /// </summary>
        private const string NoSortingSpecified = "0";

        /// <summary>
        /// When set and the article's short title is not blank, rows show the short title instead
        /// of the full title.
        /// </summary>
        private bool _displayShortTitle;
        /// <summary>
        /// Carries state between RenderCustomProperty calls within one row. It is set once a start
        /// date has been rendered as a range together with its end date, so that the end-date
        /// property that follows is skipped and the flag is cleared.
        /// </summary>
        private bool _dateRendered;
        /// <summary>
        /// Prefixes the module title with the sub home display name, or with the default prefix
        /// when no sub home was resolved.
        /// </summary>
        private bool _displaySubHomeTitle;
        /// <summary>
        /// When set, sub home filtering uses only the sub home's own category and leaves out its
        /// child category hierarchy.
        /// </summary>
        private bool _displaySubhomeParentOnly;
        /// <summary>
        /// Guards the two Brightcove script tags so they are written once per list, even though
        /// each row renders its own video thumbnail.
        /// </summary>
        private bool _brightcoveUrlRendered;

        /// <summary>
        /// A value of -1 means the ThumbnailDisplaySize setting has not been read yet. The first
        /// thumbnail parses it and later rows reuse the value.
        /// </summary>
        private int _articleThumbnailImageSize = -1;
        /// <summary>
        /// Custom thumbnail size text. When non-empty it takes precedence over the numeric
        /// thumbnail size, for both images and videos.
        /// </summary>
        private string _articleCustomThumbnailImageSize = string.Empty;
        /// <summary>
        /// Title prefix used by SetSubHomeTitle when sub home prefixing is on but no sub home came
        /// from the query string.
        /// </summary>
        private string _defaultTitlePrefix;
        /// <summary>
        /// The view-more link is written only when both this text and the view-more URL are
        /// non-empty.
        /// </summary>
        private string _viewMoreLinkText;

        /*Each category has a backup list hierachy.
         * This flag sets how many hiearchies are returned. */
        private int _relevancyDistance;
        /// <summary>
        /// Custom property ids taken from the ArticleListCustomFilterByParameterValue setting. They
        /// go into every query until a visitor picks a custom property value, which replaces them
        /// in SetFilterValues.
        /// </summary>
        private List<int> _defaultCustomFilterParameterIds = new List<int>();
        /// <summary>
        /// Default custom property values, trimmed and lower-cased, used together with the ids
        /// above.
        /// </summary>
        private List<string> _defaultCustomFilterParameterValues = new List<string>();
        /// <summary>
        /// Built in OnInit from the view-more setting. A catid query is appended when filter
        /// parameters are passed on and a category is known.
        /// </summary>
        private string _viewMoreLinkUrl;
        /// <summary>
        /// Group-by setting turned into a parameter string. An empty value or -1 means no grouping,
        /// which is also the only case in which the Elasticsearch data manager can be chosen.
        /// </summary>
        private string _groupBy;
        /// <summary>
        /// Sort key from this module's sort query parameter, falling back to the configured
        /// default. The value NoSortingSpecified lets manual listing order the results.
        /// </summary>
        private string _articleSortBy;
        /// <summary>
        /// Order of the current sort. The sorting links flip it for the active key.
        /// </summary>
        private SortOrder _articleSortOrder = SortOrder.Ascending;
        /// <summary>
        /// Order of group values, derived from the same raw group-by setting as the grouping
        /// itself.
        /// </summary>
        private SortOrder _articleGroupSortOrder = SortOrder.Ascending;
        private bool _displaySorting;
        private bool _displayPaging;
        /// <summary>
        /// When on, paging settings are not read and the query is bounded by the randomization
        /// maximums rather than by the pager window.
        /// </summary>
        private bool _enableRandomization;
        private bool _displayPagingOnTop;
        /// <summary>
        /// Read after the articles load. It also decides whether the client-side filter script is
        /// registered at PreRender.
        /// </summary>
        private bool _displayArticleFilter;
        /// <summary>
        /// When set and nothing is found, the fallback queries are skipped and IsEmpty reports
        /// true.
        /// </summary>
        private bool _hideModuleWhenEmpty;
        private bool _articleListOpenInNewWindow;
        /// <summary>
        /// Enables the last fallback in LoadArticles, which reruns the query with most id lists
        /// cleared.
        /// </summary>
        private bool _loadDefaultArticlesWhenEmpty;
        /// <summary>
        /// Read-more link after the synopsis. It is never written for unpublished lists.
        /// </summary>
        private bool _displayReadMoreLink;
        /// <summary>
        /// A non-empty value switches the whole module to RSS mode in OnInit.
        /// </summary>
        private string _rssFeedUrl;
        /// <summary>
        /// Category chosen in the category drop-down, read from this module's afcid_ query
        /// parameter. A value of 0 means no category filter.
        /// </summary>
        private int _filterCategoryId;
        /// <summary>
        /// Vendor chosen in the vendor drop-down, read from this module's afvid_ query parameter. A
        /// value of 0 means no vendor filter.
        /// </summary>
        private int _filterVendorId;
        /// <summary>
        /// Comma-separated ArticleAutoFilter codes. Each code takes the matching id list from the
        /// site's current article filter.
        /// </summary>
        private string _articleListAutoFilter;
        private string _articleListCssClass;
        /// <summary>
        /// These id lists are gathered from settings, auto filters and the query string, then added
        /// to the query parameter by PopulateArticleListQueryParameters.
        /// </summary>
        private List<int> _vendorIds = new List<int>();
        private List<int> _productIds = new List<int>();
        private List<int> _categoryIds = new List<int>();
        private List<int> _articleIds = new List<int>();
        private List<int> _articleTypeIds = new List<int>();
        /// <summary>
        /// Article types associated with the configured types. They are kept in this separate list
        /// only when filtering by site.
        /// </summary>
        private List<int> _crossSiteArticleTypeIds = new List<int>();
        /// <summary>
        /// Ids from the ArticleListManualListing setting. They are used in the query and, when no
        /// sort is specified, to put those articles first in listing order.
        /// </summary>
        private List<int> _manualArticleIds = new List<int>();
        /// <summary>
        /// Filled from the current article filter when this is an authors list. With exactly one
        /// author, the module title names that author.
        /// </summary>
        private List<int> _authorIds = new List<int>();
        /// <summary>
        /// Ordered display settings. Numeric keys name ArticleListDisplaySetting values and other
        /// keys name custom properties; the key order is the order in which items are rendered
        /// inside each row.
        /// </summary>
        private NameValueCollection _articleListDisplaySetting = new NameValueCollection();
        private string _defaultSortParameter;
        private SortOrder _defaultSortOrder;
        /// <summary>
        /// Result of the last query. It drives row rendering, the rating prefetch, the article type
        /// cache and GetFirstVideoArticleId.
        /// </summary>
        private ListArticleInformationCollection _articleInformationCollection = new ListArticleInformationCollection();
        /// <summary>
        /// Custom property values for all listed articles, fetched once per load and searched per
        /// row by RenderCustomProperty.
        /// </summary>
        private ArticleCustomPropertyCollection _articleCustomPropertyCollection = new ArticleCustomPropertyCollection();
        /// <summary>
        /// Lazy cache filled by GetArticleType on first use, from the ids of the loaded articles.
        /// </summary>
        private ArticleTypeCollection _articleTypes;
        /// <summary>
        /// Featured level from the third part of the filtering elements setting. It is null when
        /// that part is absent or not a number.
        /// </summary>
        private int? _featuredLevel;
        /// <summary>
        /// Article whose row gets the active CSS class. SetSelectedArticle chooses it, and 0 means
        /// none.
        /// </summary>
        private int _selectedArticleId;
        /// <summary>
        /// Raw ArticleListCustomFilterParameters setting. Its keys name the groups of custom
        /// property ids behind the filter drop-downs and the cpf_ query parameters.
        /// </summary>
        private string _customFilterParameters;
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// The query that actually runs. It includes the visitor's filter choices.
        /// </summary>
        private ArticleListQueryParameter _parameter = new ArticleListQueryParameter();
        /// <summary>
        /// Clone of the query taken just before filter choices are applied. It feeds the filter
        /// drop-downs, so their options and counts are not narrowed by the current selection.
        /// </summary>
        private ArticleListQueryParameter _parameterWithoutFilter = new ArticleListQueryParameter();
        /// <summary>
        /// Backs IsEmpty. It is set when an empty list is to be hidden, when a randomized list has
        /// no maximum, or when product and type loading finds nothing while empty lists are hidden.
        /// </summary>
        private bool _isEmpty;
        private bool _isRSSFeed;
        /// <summary>
        /// Category ids of the query before sub home narrowing. LoadArticles uses them to retry
        /// when the sub home query returns nothing.
        /// </summary>
        private List<int> _primaryCategoryIdList = new List<int>();
        private bool _displayGroupHeading;
        private bool _isAuthorsList;
        private AuthorInformationCollection _authorInformationCollection = new AuthorInformationCollection();
        /// <summary>
        /// Publish date filter passed to the query. It is read only for unpublished lists.
        /// </summary>
        private string _datePublished = string.Empty;
        /// <summary>
        /// Starts from the module's custom property assignments. It is cleared when no custom
        /// property values exist, and that change reaches the client script.
        /// </summary>
        private bool _hasCustomProperties;
        /// <summary>
        /// Or filtering is turned on in the query only when this equals the Or constant.
        /// </summary>
        private string _automaticFilterType = AutomaticFilterType;
        private List<int> _searchOptionIds = new List<int>();
        /// <summary>
        /// Parsed from ArticleListMaxArticles and null when the setting is missing or not a number.
        /// In RSS mode it also replaces the feed's item count.
        /// </summary>
        private int? _maxArticles;
        /// <summary>
        /// Used as the query end index for randomized lists when set, ahead of the article maximum.
        /// </summary>
        private int? _maxArticlesToRandomized;
        /// <summary>
        /// Any value other than the Or constant turns on And filtering between custom filters.
        /// </summary>
        private string _customFilterType = CustomFilterType;
        /// <summary>
        /// Resolved from the shid query parameter. It is null when that parameter is absent, not an
        /// integer, or not found.
        /// </summary>
        private SubHome _subHome;
        private bool _enableSubHomeFiltering;
        /// <summary>
        /// The sub home category plus, unless parent-only display is on, its child categories. The
        /// default fallback query reuses this list.
        /// </summary>
        private List<int> _subHomeCategoryIds;
        /// <summary>
        /// Together with _showVideo, decides whether rows embed a player or only carry a
        /// data-brightcove-id attribute.
        /// </summary>
        private bool _isVideoList;
        /// <summary>
        /// Unpublished lists show titles without links, give thumbnails no href, omit the read-more
        /// link and filter by the published date setting.
        /// </summary>
        private bool _isUnpublishedList;
        private bool _showVideo;
        /// <summary>
        /// Player id passed to the video renderer for inline players.
        /// </summary>
        private string _brightcoveVideoPlayerId;

        /// <summary>
        /// Filter articles by tags.
        /// </summary>
        private bool _filterByTags;

        /// <summary>
        /// Filter articles by site.
        /// </summary>
        private bool _filterBySite;

        /// <summary>
        /// Filter by tags option.
        /// </summary>
        private string _filteringTags;

        /// <summary>
        /// Flag to ensure unique click through links.
        /// </summary>
        private readonly Dictionary<int, int> _clickThroughEnabledProductBasedArticles = new Dictionary<int, int>();

        /// <summary>
        /// Click through tracking code builder.
        /// </summary>
        private readonly ClickThroughTrackingCodeBuilder _clickThroughTracking = new ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Web analytics object.
        /// </summary>
        private readonly WebAnalytics _webAnalytics = new WebAnalytics();

        /// <summary>
        /// Article service instance.
        /// </summary>
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

        /// <summary>
        /// Category service instance.
        /// </summary>
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// Media service instance.
        /// </summary>
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// No of web analytics enabled articles to display.
        /// </summary>
        private int _noOfAnalyticsEnabledArticles;

        /// <summary>
        /// Content service instance.
        /// </summary>
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();

        /// <summary>
        /// Product service instance.
        /// </summary>
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();

        /// <summary>
        /// Site service instance.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        /// <summary>
        /// Whether to display recent articles.
        /// </summary>
        private bool _displayRecentArticles;

        /// <summary>
        /// No of months to exclude while generating the initial set of articles.
        /// </summary>
        private int _recentArticlesFrom;

        /// <summary>
        /// Dynamically filter by category.
        /// </summary>
        private bool _dynamicFilterCategory;

        /// <summary>
        /// Dynamically filter by vendor.
        /// </summary>
        private bool _dynamicFilterVendor;

        /// <summary>
        /// DataManager instance.
        /// </summary>
        private IArticleSearchDataManager _dataManager;

        /// <summary>
        /// Article Rating Dictionary.
        /// </summary>
        private Dictionary<int, ContentRating> _articleContentRatings = new Dictionary<int, ContentRating>();
        #endregion

        #region Control declaration

        /// <summary>
        /// divArticleModule control instance.
        /// </summary>
        protected HtmlGenericControl divArticleModule;

        /// <summary>
        /// lnkScrollPosition control instance.
        /// </summary>
        protected HtmlAnchor lnkScrollPosition;

        /// <summary>
        /// divArticleFilter control instance.
        /// </summary>
        protected HtmlGenericControl divArticleFilter;

        /// <summary>
        /// categoryFilterDiv control instance.
        /// </summary>
        protected HtmlGenericControl categoryFilterDiv;

        /// <summary>
        /// ddlCategory control instance.
        /// </summary>
        protected DropDownList ddlCategory;

        /// <summary>
        /// vendorFilterDiv control instance.
        /// </summary>
        protected HtmlGenericControl vendorFilterDiv;

        /// <summary>
        /// ddlVendors control instance.
        /// </summary>
        protected DropDownList ddlVendors;

        /// <summary>
        /// divCustomPropertyFilter control instance.
        /// </summary>
        protected HtmlGenericControl divCustomPropertyFilter;

        /// <summary>
        /// divArticleSorting control instance.
        /// </summary>
        protected HtmlGenericControl divArticleSorting;

        /// <summary>
        /// PagerArticleListTop control instance.
        /// </summary>
        protected Controls.Pager PagerArticleListTop;

        /// <summary>
        /// lblMessage control instance.
        /// </summary>
        protected Label lblMessage;

        /// <summary>
        /// phArticle control instance.
        /// </summary>
        protected PlaceHolder phArticle;

        /// <summary>
        /// divViewMoreLink control instance.
        /// </summary>
        protected HtmlGenericControl divViewMoreLink;

        /// <summary>
        /// PagerArticleList control instance.
        /// </summary>
        protected Controls.Pager PagerArticleList;
        #endregion

        /// <summary>
        /// Filter parameter types.
        /// </summary>
        private enum FilterParameterType
        {
            /// <summary>
            /// These values choose the query parameter prefix in GetModuleFilterParameterName.
            /// </summary>
            Category = 1,
            Vendor = 2,
            Custom = 3
        }

        /// <summary>
        /// Get the Article Date Rendered.
        /// </summary>
        /// <param name="htmlWriter">A instance of HtmlTextWriter.</param>
        /// <param name="article">Article data.</param>
        private static void RenderArticleDate(HtmlTextWriter htmlWriter, Article article)
        {
            // The date format is looked up for the article's own site rather than the module's
            // site. The method is static, so it creates its own SiteService.
            SiteParameter dateFormatSetting = ServiceFactory
                 .CreateService<SiteService>()
                 .GetSiteParameter(article.SiteId, ParameterType.DateFormat);

            string publishDate;
            // A missing parameter or the value Default gives a long date with weekday and month
            // names in the current culture. Any other value is used as a custom format string.
            if (dateFormatSetting == null || dateFormatSetting.ParameterValue == "Default")
            {
                publishDate = article.DatePublished.ToString("dddd, MMMM dd, yyyy", CultureInfo.CurrentCulture);
            }
            else
            {
                publishDate = article.DatePublished.ToString(dateFormatSetting.ParameterValue, CultureInfo.CurrentCulture);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListCreated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "published");
            // The abbr title carries the round-trip form of the same date, so machine readers get
            // an exact value while people see the formatted text.
            string relatedSearchDate = article.DatePublished.ToString("o", CultureInfo.CurrentCulture);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, relatedSearchDate);
            htmlWriter.RenderBeginTag("abbr");
            htmlWriter.WriteEncodedText(publishDate);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Gets the data manager.
        /// </summary>
        /// <returns>Data manager instance.</returns>
        private IArticleSearchDataManager GetDataManager()
        {
            IArticleSearchDataManager dataManager = null;
            // Settings are read directly here rather than through the fields, because OnInit calls
            // this before those fields are filled; the field values passed as fallbacks are still
            // their defaults.
            bool useElasticsearch = this.GetBooleanSetting("ArticleListEnableElasticsearch", false);
            // Default sort key with no configured value, used as the fallback for the configured
            // one.
            string defaultSortParameter = ArticleListSettingsHelper.GetSortByParameter(null, null);
            string sortBy = ArticleListSettingsHelper.GetSortByParameter(this.GetSetting("ArticleListDefaultSortByItem", defaultSortParameter), defaultSortParameter);
            string selectedGroupItem = this.GetSetting("ArticleListGroupByItem", string.Empty);
            string groupBy = ArticleListSettingsHelper.GetGroupByParameter(selectedGroupItem);

            // Elasticsearch is considered only when it is enabled and the list neither prefixes
            // sub home titles, randomizes, nor sorts by category hierarchy. The sort key is parsed
            // with int.Parse for this check.
            bool useElasticSearchWithoutFilterParameters =
                useElasticsearch && !this.GetBooleanSetting("ArticleListDisplaySubHomePrefix", this._displaySubHomeTitle)
                                 && !this.GetBooleanSetting("EnableRandomizedArticlesForProducts", this._enableRandomization)
                                 && int.Parse(sortBy) != (int)ArticleSortingCriteria.ByCategoryHierarchy;

            if (!useElasticSearchWithoutFilterParameters)
            {
                dataManager = new ArticleSearchSqlDataManager();
            }
            else
            {
                // Grouped lists still use SQL. Only an empty or -1 group setting selects the
                // Elasticsearch manager, scoped to the current site.
                if (string.IsNullOrEmpty(groupBy) || groupBy == "-1")
                {
                    dataManager = new ArticleSearchElasticsearchDataManager(SiteContext.Current.Site.Id);
                }
                else
                {
                    dataManager = new ArticleSearchSqlDataManager();
                }
            }

            return dataManager;
        }

        /// <summary>
        /// Gets the Article List URL.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="oldParameterValue">The old parameter value.</param>
        /// <returns>The URL.</returns>
        private static string GetUrl(string parameterName, string parameterValue, string oldParameterValue)
        {
            // Builds a link to the current page with one query parameter set. Sorting links and
            // custom property filter links use it.
            string url = SiteContext.Current.Url;
            // The URL is decoded first so that the plain name=value text built below can be found
            // in it.
            url = HttpUtility.UrlDecode(url);
            string parametersValue = parameterName + "=" + parameterValue;
            // When there is no query string yet, the parameter starts one.
            if (url.IndexOf("?", StringComparison.InvariantCulture) < 0)
            {
                url = url + "?" + parametersValue;
            }
            else
            {
                // With an old value, the existing name=old pair is replaced in place. For example,
                // name lsb_7 with old value 2 and new value 5 turns lsb_7=2 into lsb_7=5. If that
                // pair is not found after the first character, the URL comes back unchanged.
                if (oldParameterValue != null)
                {
                    string parametersOldValue = parameterName + "=" + oldParameterValue;
                    if (url.IndexOf(parametersOldValue, StringComparison.InvariantCulture) > 0)
                    {
                        url = url.Replace(parametersOldValue, parametersValue);
                    }
                }
                else
                {
                    // Without an old value the pair is appended, whether or not the name already
                    // appears in the query.
                    url = url + "&" + parametersValue;
                }
            }

            return url;
        }

        /// <summary>
        /// Writes the link.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="cssClassName">Name of the CSS class.</param>
        /// <param name="href">The href.</param>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="isTextEncoded">if set to <c>true</c> [is text encoded].</param>
        /// <param name="rel">The rel.</param>
        /// <param name="newWindow">if set to <c>true</c> [new window].</param>
        /// <param name="articleLinkId">The article link identifier.</param>
        private static void WriteLink(HtmlTextWriter htmlWriter, string cssClassName, string href, string title, string text, bool isTextEncoded, string rel, bool newWindow, string articleLinkId = null)
        {
            // Every attribute is added before RenderBeginTag, because HtmlTextWriter attaches
            // pending attributes to the next tag it opens.
            if (!string.IsNullOrWhiteSpace(articleLinkId))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, articleLinkId);
            }

            if (!string.IsNullOrEmpty(cssClassName))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassName);
            }

            // Both branches set href. Opening in a new window only adds target=_blank.
            if (newWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, href);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, href);
            }

            if (!string.IsNullOrEmpty(title))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }

            if (!string.IsNullOrEmpty(rel))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, rel);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

            // Callers pass false when the text may hold markup, as article titles do. Feed titles,
            // read-more text and sorting labels are passed with encoding on.
            if (isTextEncoded)
            {
                htmlWriter.WriteEncodedText(text);
            }
            else
            {
                htmlWriter.Write(text);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// View more link.
        /// </summary>
        private void DisplayViewMoreLink()
        {
            // Nothing is written unless both the URL and the text are configured.
            if (!string.IsNullOrEmpty(this._viewMoreLinkUrl) && !string.IsNullOrEmpty(this._viewMoreLinkText))
            {
                HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(CultureInfo.CurrentCulture));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "viewMoreLink");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this._viewMoreLinkUrl);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, this._viewMoreLinkText);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                // The link text is written with Write and is not encoded, so markup in the setting
                // reaches the page.
                htmlWriter.Write(this._viewMoreLinkText);
                htmlWriter.RenderEndTag();

                // The anchor is rendered into a string and added as a literal, the same way the
                // other parts of this module add their HTML.
                this.divViewMoreLink.Controls.Add(new LiteralControl(htmlWriter.InnerWriter.ToString()));
            }
        }

        /// <summary>
        /// Ons the init.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnInit(EventArgs e)
        {
            // Times the whole initialization. The elapsed milliseconds are logged at the end under
            // Init.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            base.OnInit(e);

            // A configured feed URL switches the module to RSS mode. In that mode the database
            // filtering, sorting, grouping and selection settings are not read.
            this._rssFeedUrl = this.GetSetting("RSSFeedArticleList", string.Empty);
            if (!string.IsNullOrEmpty(this._rssFeedUrl))
            {
                this._isRSSFeed = true;
            }

            // The data manager is chosen before any query is built, because LoadArticles,
            // LoadArticlesByProductAndArticleType and PopulateArticleUrl all call it.
            this._dataManager = this.GetDataManager();

            // The sub home must be resolved before SetSubHomeTitle, which prefixes the title with
            // its display name.
            this.PopulateSubHome();
            this._displaySubHomeTitle = this.GetBooleanSetting("ArticleListDisplaySubHomePrefix", this._displaySubHomeTitle);
            this._defaultTitlePrefix = this.GetSetting("ArticleListDefaultTitlePrefix", this._defaultTitlePrefix);
            this.SetSubHomeTitle();
            // Sets Category from catid when it is not already set, and search option ids from
            // soids. GetViewMoreLink later reads Category.
            this.PopulatePropertiesFromQueryString();

            // The anchor is named al plus the module instance id, giving each module its own
            // scroll target.
            this.lnkScrollPosition.Attributes.Add("name", "al" + this.ModuleInstanceId);
            if (this._isRSSFeed)
            {
                this.divArticleFilter.Visible = false;
                // Feed mode reads only the paging and display settings. The pager must be
                // initialized before the feed is rendered, because rendering reads its row
                // numbers.
                this._displayPaging = this.GetBooleanSetting("ArticleListPaging", this._displayPaging);
                this._displayPagingOnTop = this.GetBooleanSetting("ArticleListPagingOnTop", this._displayPagingOnTop);
                this.SetArticleListDisplaySettings();
                this.InitializePager();
                this.GenerateArticleListFromRSSFeed();
            }
            else
            {
                this._enableRandomization = this.GetBooleanSetting("EnableRandomizedArticlesForProducts", this._enableRandomization);
                // RandomizationEnabled is stored on the query parameter early, because
                // InitializePager and LoadArticles read it there to decide the page size.
                this._parameter.RandomizationEnabled = this._enableRandomization;
                this._defaultSortParameter = ArticleListSettingsHelper.GetSortByParameter(null, null);

                // Paging settings are skipped for randomized lists, so _displayPaging keeps its
                // false default and the bottom pager stays hidden.
                if (!this._enableRandomization)
                {
                    this._displayPaging = this.GetBooleanSetting("ArticleListPaging", this._displayPaging);
                }
                else
                {
                    string maxArticlesToRandomized = this.GetSetting("ArticleListMaxArticlesToRandomized", string.Empty);
                    int maxNumberOfArticlesToRandomized = 0;

                    // A missing or non-numeric value leaves the randomization maximum null.
                    // PopulateArticleListQueryParameters then falls back to the article maximum.
                    if (int.TryParse(maxArticlesToRandomized, out maxNumberOfArticlesToRandomized))
                    {
                        this._maxArticlesToRandomized = maxNumberOfArticlesToRandomized;
                    }
                }

                this._displayPagingOnTop = this.GetBooleanSetting("ArticleListPagingOnTop", this._displayPagingOnTop);
                this._displayShortTitle = this.GetBooleanSetting("DisplayShortTitle", this._displayShortTitle);
                this._displayReadMoreLink = this.GetBooleanSetting("ArticleListShowReadMoreLink", this._displayReadMoreLink);
                this._articleListAutoFilter = this.GetSetting("ArticleListAutoFilter", string.Empty);
                this._hideModuleWhenEmpty = this.GetBooleanSetting("ArticleListHideWhenEmpty", false);
                this._articleListOpenInNewWindow = this.GetBooleanSetting("ArticleListOpenInNewWindow", false);
                this._loadDefaultArticlesWhenEmpty = this.GetBooleanSetting("LoadDefaultArticlesWhenEmpty", true);
                this._displaySorting = this.GetBooleanSetting("EnableArticleListOnDemandSorting", false);
                // One raw group setting yields both the group-by parameter and the group sort
                // order.
                string groupBy = this.GetSetting("ArticleListGroupByItem", string.Empty);
                this._groupBy = ArticleListSettingsHelper.GetGroupByParameter(groupBy);
                this._articleGroupSortOrder = ArticleListSettingsHelper.GetGroupByFieldSortOrder(groupBy, SortOrder.Ascending);
                this._isAuthorsList = this.GetBooleanSetting("ArticleListIsAuthorsList", false);

                this._articleListCssClass = this.GetSetting("ArticleListCssClass", string.Empty);
                this._customFilterParameters = this.GetSetting("ArticleListCustomFilterParameters");
                this._displayGroupHeading = this.GetBooleanSetting("DisplayArticleGroupHeading", this._displayGroupHeading);
                this._enableSubHomeFiltering = this.GetBooleanSetting("ArticleListSubHomeFiltering", this._enableSubHomeFiltering);

                // A missing or non-numeric value leaves the maximum null, so no limit is passed to
                // the query.
                string maxArticles = this.GetSetting("ArticleListMaxArticles", string.Empty);
                int maxNumberOfArticles = 0;

                if (int.TryParse(maxArticles, out maxNumberOfArticles))
                {
                    this._maxArticles = maxNumberOfArticles;
                }

                // The configured default sort is parsed twice, once for its key and once for its
                // order. The sort in this module's query parameter then overrides both and falls
                // back to these defaults.
                string defaultSortSetting = this.GetSetting("ArticleListDefaultSortByItem", this._defaultSortParameter);
                this._defaultSortParameter = ArticleListSettingsHelper.GetSortByParameter(defaultSortSetting, this._defaultSortParameter);
                this._defaultSortOrder = ArticleListSettingsHelper.GetSortOrder(defaultSortSetting, SortOrder.Ascending);
                string sortBy = this.Request.QueryString[this.GetModuleSortParameterName()];
                this._articleSortBy = ArticleListSettingsHelper.GetSortByParameter(sortBy, this._defaultSortParameter);
                // A missing or invalid distance leaves the field at 0, because TryParse writes 0
                // when it fails.
                int.TryParse(this.GetSetting("RelatedCategoryRelevancyDistance", "0"), out this._relevancyDistance);
                this._articleSortOrder = ArticleListSettingsHelper.GetSortOrder(sortBy, this._defaultSortOrder);
                // Whether any custom property is assigned in this module's settings. Custom
                // property drop-downs and the client filter script depend on it.
                this._hasCustomProperties = ArticleListSettingsHelper.CheckCustomPropertyAssignments(this.ModuleInstanceInformation.ModuleInstanceSettings);

                this._displaySubhomeParentOnly = this.GetBooleanSetting("DisplaySubhomeParentArticles", this._displaySubhomeParentOnly);
                this._viewMoreLinkText = this.GetSetting("ArticleListViewMoreLinkText", string.Empty);
                // Built after PopulatePropertiesFromQueryString so that the current Category can
                // be appended.
                this._viewMoreLinkUrl = this.GetViewMoreLink();
                this._isVideoList = this.GetBooleanSetting("ArticleListVideoList", this._isVideoList);
                this._isUnpublishedList = this.GetBooleanSetting("ArticleListUnpublishedList", this._isUnpublishedList);
                if (this._isUnpublishedList)
                {
                    this._datePublished = this.GetSetting("ArticleListDatePublished", string.Empty);
                }

                this._showVideo = this.GetBooleanSetting("ArticleListShowVideoThumbnail", false);
                this._filterByTags = this.GetBooleanSetting("ArticleListFilterByTags", this._filterByTags);
                this._filterBySite = this.GetBooleanSetting("ArticleListFilterBySite", this._filterBySite);
                this._filteringTags = this.GetSetting("ArticleListFilteringTags", string.Empty);
                this._brightcoveVideoPlayerId = this.GetSetting("ArticleListBrightcoveVideoPlayerId", string.Empty);
                this._automaticFilterType = this.GetSetting("ArticleAutomaticFilterType", this._automaticFilterType);
                this._displayRecentArticles = this.GetBooleanSetting("ArticleListRecentArticles", false);
                this._dynamicFilterCategory = this.GetBooleanSetting("ArticleListDynamicFilterByCategory", true);
                this._dynamicFilterVendor = this.GetBooleanSetting("ArticleListDynamicFilterByVendor", true);

                // Months used when recent articles are shown. A missing setting gives 1, and an
                // invalid one leaves 0.
                int.TryParse(this.GetSetting("ArticleListRecentArticlesFrom", "1"), out this._recentArticlesFrom);

                this._customFilterType = this.GetSetting("CustomFilterFilterType", this._customFilterType);
                // These three calls must come before LoadArticleList. The default custom filters
                // go into the query, the display settings decide what extra data is fetched, and
                // the selected article marks one row as active while rows are written.
                this.SetDefaultCustomFilterParameter();
                this.SetArticleListDisplaySettings();
                this.SetSelectedArticle();
                // Queries, orders and writes the article rows, then builds the sorting links and
                // the filter controls.
                this.LoadArticleList();
                this.DisplayViewMoreLink();

                // With exactly one author, the title names that author: critics get a Reviews by
                // title and other authors an Articles by title.
                if (this._isAuthorsList && this._authorIds.Count == 1)
                {
                    int authorId = 0;
                    Author author = this._articleService.GetAuthor(this._authorIds[authorId]);

                    if (author.AuthorType == AuthorType.Critic)
                    {
                        this.Title = this.Title = "Reviews by " + author.FirstName + " " + author.LastName;
                    }
                    else
                    {
                        this.Title = this.Title = "Articles by " + author.FirstName + " " + author.LastName;
                    }
                }
            }

            stopWatch.Stop();
            this.LogTime((int)stopWatch.ElapsedMilliseconds, "Init", null);
        }

        /// <summary>
        /// Load event.
        /// </summary>
        /// <param name="e">Load event args.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.UpdateDependentModules();
        }

        /// <summary>
        /// Populates the sub home.
        /// </summary>
        private void PopulateSubHome()
        {
            int subHomeId;

            // The sub home is looked up on the current site only when shid holds an integer;
            // otherwise _subHome stays null.
            if (!string.IsNullOrEmpty(this.Request.QueryString["shid"]) &&
                int.TryParse(this.Request.QueryString["shid"], out subHomeId))
            {
                this._subHome = this._categoryService.GetSubHome(SiteContext.Current.Site.Id, subHomeId);
            }
        }

        /// <summary>
        /// Populates the properties from query string.
        /// </summary>
        private void PopulatePropertiesFromQueryString()
        {
            int categoryId;

            // A category already set is kept. catid is only a fallback and is ignored when it is
            // not an integer.
            if (this.Category == null && int.TryParse(HttpContext.Current.Request.QueryString["catid"], out categoryId))
            {
                this.Category = this._categoryService.GetById(categoryId);
            }

            // soids is a comma-separated list. Non-numeric entries are skipped and repeated ids
            // are added once, so 4,x,4,9 adds 4 and 9.
            if (!string.IsNullOrEmpty(this.Request.QueryString["soids"]))
            {
                string[] searchOptionIds = this.Request.QueryString["soids"].Split(',');
                int searchOptionId = 0;

                foreach (string searchOptions in searchOptionIds)
                {
                    if (int.TryParse(searchOptions, out searchOptionId))
                    {
                        if (!this._searchOptionIds.Contains(searchOptionId))
                        {
                            this._searchOptionIds.Add(searchOptionId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        protected Category Category { get; set; }

        /// <summary>
        /// Sets the sub home title.
        /// </summary>
        private void SetSubHomeTitle()
        {
            // Without a sub home, the default prefix is used only when prefixing is on; for
            // example, prefix Lab and title Articles give Lab Articles. With a sub home, its
            // display name takes the place of the prefix.
            if (this._subHome == null && !string.IsNullOrEmpty(this._defaultTitlePrefix) && this._displaySubHomeTitle)
            {
                this.Title = string.Format(CultureInfo.CurrentCulture, "{0} {1}", this._defaultTitlePrefix, this.Title);
            }
            else if (this._displaySubHomeTitle && this._subHome != null)
            {
                this.Title = string.Format(CultureInfo.CurrentCulture, "{0} {1}", this._subHome.DisplayName, this.Title);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            // Reports the flag set during Init by LoadArticles, PopulateArticleListQueryParameters
            // or LoadArticlesByProductAndArticleType.
            get { return this._isEmpty; }
        }

        /// <summary>
        /// Sets the article list display settings.
        /// </summary>
        private void SetArticleListDisplaySettings()
        {
            // When the stored value is empty, the empty collection is kept. Every IsDisplayItem
            // check then returns false and rows get no built-in items.
            string articleListSettings = this.GetSetting("ArticleListDisplaySettings", ArticleListSettingsHelper.GetDefaultArticleListDisplaySettingValue());

            if (!string.IsNullOrEmpty(articleListSettings))
            {
                this._articleListDisplaySetting = ArticleListSettingsHelper.GetArticleListDisplaySettings(articleListSettings);
            }
        }

        /// <summary>
        /// Determines whether [is display item] [the specified setting].
        /// </summary>
        /// <param name="setting">Article list display setting.</param>
        /// <returns>
        ///   <c>true</c> if [is display item] [the specified setting]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDisplayItem(ArticleListDisplaySetting setting)
        {
            bool isDisplayItem = false;

            // Keys are compared as integers with the enum's value. Non-numeric keys, which name
            // custom properties, never match.
            if (this._articleListDisplaySetting.Count > 0)
            {
                foreach (string key in this._articleListDisplaySetting.Keys)
                {
                    int displaySetting = 0;
                    if (int.TryParse(key, out displaySetting) && displaySetting == Convert.ToInt32(setting, CultureInfo.InvariantCulture))
                    {
                        isDisplayItem = true;
                        break;
                    }
                }
            }

            return isDisplayItem;
        }

        /// <summary>
        /// Sets the selected article.
        /// </summary>
        private void SetSelectedArticle()
        {
            // An article already chosen is kept. Otherwise aid wins, then the default article of
            // the category in catid, then the featured article of the article type tied to this
            // page.
            if (this._selectedArticleId == 0)
            {
                if (!string.IsNullOrEmpty(this.Request.QueryString["aid"]))
                {
                    this._selectedArticleId = Convert.ToInt32(this.Request.QueryString["aid"], CultureInfo.InvariantCulture);
                }
                else if (!string.IsNullOrEmpty(this.Request.QueryString["catid"]))
                {
                    int categoryId = int.Parse(this.Request.QueryString["catid"], CultureInfo.InvariantCulture);
                    ContentToContent defaultArticle = this._contentService.GetDefaultArticleToCategory(categoryId);

                    if (defaultArticle != null)
                    {
                        this._selectedArticleId = defaultArticle.ContentId;
                    }
                }
                else
                {
                    ArticleType type = this._articleService.GetArticleTypeAssociatedWithPage(this.PageId);

                    if (type != null)
                    {
                        // If the page's article type is linked to another article type, the
                        // featured article is read from that linked type instead.
                        ContentToContent contents = this._contentService.GetContentToContentByContentTypes(this.SiteId, ContentType.ArticleType, ContentType.ArticleType, type.Id)
                                                                        .FirstOrDefault(c => c.ContentId == type.Id);

                        if (contents != null)
                        {
                            type = this._articleService.GetArticleType(contents.AssociatedContentId);
                        }

                        ArticleTypeParameter parameter = this._articleService.GetArticleTypeParameter(type.Id, ParameterType.FeaturedArticle);

                        // The featured article parameter holds an article id as text. An empty
                        // value selects nothing.
                        if (parameter != null && !string.IsNullOrEmpty(parameter.Value))
                        {
                            this._selectedArticleId = Convert.ToInt32(parameter.Value, CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OnPreRender.
        /// </summary>
        /// <param name="e">OnPreRender event args.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Drop-downs are filled during Init, so the selections taken from the afvid_ and
            // afcid_ query parameters can be restored here, before rendering.
            if (!this._isRSSFeed)
            {
                if (this._filterVendorId > 0)
                {
                    this.ddlVendors.SelectedValue = this._filterVendorId.ToString(CultureInfo.InvariantCulture);
                }

                if (this._filterCategoryId > 0)
                {
                    this.ddlCategory.SelectedValue = this._filterCategoryId.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Runs after Init has written the rows, because the click-through script depends on
            // the articles recorded while they were written.
            this.AddStartupScripts();
        }

        /// <summary>
        /// Adds the startup scripts.
        /// </summary>
        private void AddStartupScripts()
        {
            // The key includes the module instance id, so each list registers its script once and
            // a second registration under the same key is skipped.
            string startupScriptKey = "ArticleList" + this.ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            if (!SiteContext.Current.PageScripts.ContainsKey(startupScriptKey))
            {
                StringBuilder startupScript = new StringBuilder();

                // The client filter object receives the module id, the module div's client id and
                // three flags. bool.ToString gives True or False, so the flags are lower-cased to
                // become JavaScript literals.
                if (this._displayArticleFilter)
                {
                    startupScript.Append("$(document).ready(function(){");
                    startupScript.Append("var articleList" + this.ModuleInstanceId.ToString(CultureInfo.InvariantCulture) + " = new VP.ArticleList('" + this.ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
                    startupScript.Append("', '" + this.divArticleModule.ClientID + "',");
                    startupScript.Append(this._dynamicFilterCategory.ToString().ToLower() + ",");
                    startupScript.Append(this._dynamicFilterVendor.ToString().ToLower() + ",");
                    startupScript.Append(this._hasCustomProperties.ToString().ToLower());
                    startupScript.Append(");});");
                }

                // Click-through tracking is added only when at least one product-based article was
                // recorded. DisplayArticleList began and ended the tracking code that is appended
                // here.
                if (this._clickThroughEnabledProductBasedArticles.Any())
                {
                    startupScript.Append("$(\"#" + this.divArticleModule.ClientID + "\").clickThroughTrack({});");
                    startupScript.Append(this._clickThroughTracking.GetTrackingCode());
                }

                SiteContext.Current.PageScripts.Add(startupScriptKey, startupScript.ToString());
            }
        }

        /// <summary>
        /// Load the article list.
        /// </summary>
        private void LoadArticleList()
        {
            // Each comma-separated code, parsed with int.Parse, takes one id list from the site's
            // current article filter; for example 1,3 applies the two lists whose
            // ArticleAutoFilter values are 1 and 3. Empty entries are skipped.
            if (!string.IsNullOrEmpty(this._articleListAutoFilter))
            {
                string[] autoFilter = this._articleListAutoFilter.Split(',');

                foreach (string filter in autoFilter)
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        switch ((ArticleAutoFilter)int.Parse(filter, CultureInfo.InvariantCulture))
                        {
                            case ArticleAutoFilter.Category:
                                this._categoryIds = SiteContext.Current.ArticleFilter.CategoryIdList;
                                break;
                            case ArticleAutoFilter.Product:
                                this._productIds = SiteContext.Current.ArticleFilter.ProductIdList;
                                break;
                            case ArticleAutoFilter.Vendor:
                                this._vendorIds = SiteContext.Current.ArticleFilter.VendorIdList;
                                break;
                            case ArticleAutoFilter.Article:
                                this._articleIds = SiteContext.Current.ArticleFilter.ArticleIdList;
                                break;
                            // Search options come from the asoids query parameter rather than from
                            // the article filter.
                            case ArticleAutoFilter.SearchOption:
                                this.PopulateSearchOption();
                                break;
                        }
                    }
                }
            }

            // Authors lists always take their authors from the current article filter.
            if (this._isAuthorsList)
            {
                this._authorIds = SiteContext.Current.ArticleFilter.AuthorIdList;
            }

            // Reads the type, category, featured level, search option, manual listing and
            // drop-down filter settings that the query built in LoadArticles needs. Configured
            // categories replace any set by the category auto filter.
            this.LoadArticleFilteringElements();

            // The rm query parameter can switch to loading by product and article type from atid
            // and pid. That path bypasses the configured query and its fallbacks.
            var articleListRetrievalMode = ArticleListRetrievalMode.Default;
            if (!string.IsNullOrEmpty(this.Request.QueryString["rm"]))
            {
                articleListRetrievalMode = (ArticleListRetrievalMode)int.Parse(this.Request.QueryString["rm"], CultureInfo.InvariantCulture);
            }

            // The pager is set up before loading because the query reads its starting and ending
            // row numbers.
            this.InitializePager();

            if (articleListRetrievalMode == ArticleListRetrievalMode.ProductAndArticleType)
            {
                this.LoadArticlesByProductAndArticleType();
            }
            else
            {
                this.LoadArticles();
            }

            if (this._displaySorting)
            {
                this.RenderArticleSortingLinks();
            }
            else
            {
                this.divArticleSorting.Visible = false;
            }

            if (this._articleInformationCollection.Any())
            {
                // Manual order is applied only when the sort key equals NoSortingSpecified and a
                // manual listing exists.
                if (this._articleSortBy == NoSortingSpecified && this._manualArticleIds.Any())
                {
                    this._articleInformationCollection = this.OrderManualArticles(this._articleInformationCollection, this._manualArticleIds);
                }

                // Ratings are prefetched once for all rows. For each article, the first enabled
                // related product that has a content rating supplies it, and
                // RenderUserReviewRating reads this dictionary.
                if (!this._articleContentRatings.Any())
                {
                    foreach (var articleInformation in this._articleInformationCollection)
                    {
                        if (!this._articleContentRatings.ContainsKey(articleInformation.Article.Id))
                        {
                            var contents = this._contentService.GetContentToContentCollection(ContentType.Product, ContentType.Article, articleInformation.Article.Id.ToString());
                            var contentIds = contents.GetCommaSeparatedString(ac => ac.AssociatedContentId);
                            var products = this._productService.GetProducts(contentIds).Where(p => p != null && p.Enabled);
                            var product = products.FirstOrDefault();

                            if (product != null)
                            {
                                var contentRating = this._contentService.GetContentRating(product.SiteId, ContentType.Product, product.Id);

                                if (contentRating != null)
                                {
                                    this._articleContentRatings.Add(articleInformation.Article.Id, contentRating);
                                }
                            }
                        }
                    }
                }

                this.DisplayArticleList(this._articleInformationCollection);
            }
            else
            {
                // An empty result writes no rows and shows this message instead.
                this.lblMessage.Text = "We're sorry, no matching articles were found. Please select different filter options and try your search again.";
            }

            // The filter setting is read after the articles load, because PopulateArticleFilter
            // uses the unfiltered query clone made during loading.
            this._displayArticleFilter = this.GetBooleanSetting("ArticleListDisplayFilter", this._displayArticleFilter);

            if (this._displayArticleFilter)
            {
                this.PopulateArticleFilter();
            }
            else
            {
                this.divArticleFilter.Visible = false;
            }
        }

        /// <summary>
        /// Orders the manual articles.
        /// </summary>
        /// <param name="articleInformationCollection">The ListArticleInformationCollection.</param>
        /// <param name="manualArticleIds">The manualArticleIds count.</param>
        /// <returns>The article information collection.</returns>
        private ListArticleInformationCollection OrderManualArticles(ListArticleInformationCollection articleInformationCollection, List<int> manualArticleIds)
        {
            // Manual ids that are not in the results are dropped and duplicates removed. Manual
            // articles then fill the first slots in listing order and the rest follow in their
            // original order. Example: results 5,9,3,7 with manual 7,5,8 give 7,5,9,3.
            ListArticleInformation[] temporaryArray = new ListArticleInformation[articleInformationCollection.Count];
            manualArticleIds = manualArticleIds.Where(id => articleInformationCollection.Any(a => a.Article.Id == id)).Distinct().ToList();
            // count starts at the number of manual slots and is the next free slot for a
            // non-manual article.
            int count = manualArticleIds.Count;

            for (int index = 0; index < articleInformationCollection.Count; index++)
            {
                if (manualArticleIds.Contains(articleInformationCollection[index].Article.Id))
                {
                    temporaryArray[manualArticleIds.IndexOf(articleInformationCollection[index].Article.Id)] = articleInformationCollection[index];
                }
                else
                {
                    temporaryArray[count] = articleInformationCollection[index];
                    count++;
                }
            }

            ListArticleInformationCollection temporaryCollection = new ListArticleInformationCollection();

            foreach (ListArticleInformation item in temporaryArray)
            {
                temporaryCollection.Add(item);
            }

            return temporaryCollection;
        }

        /// <summary>
        /// Generates the article list from RSS feed.
        /// </summary>
        public void GenerateArticleListFromRSSFeed()
        {
            // Writes one row per feed item in the current pager window and adds the result as a
            // single literal. An XML error writes a message row instead.
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            try
            {
                // The pager's row numbers bound which feed items are written. InitializePager
                // configured the pager just before this call.
                int startingRowNumber = this.PagerArticleList.StartingRowNumber;
                int endingRowNumber = this.PagerArticleList.EndingRowNumber;
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the feed are not
                // fetched.
                xmlDocument.XmlResolver = null;
                // The feed is loaded from the configured URL each time the module initializes.
                // Only XmlException is caught below.
                xmlDocument.Load(this._rssFeedUrl);

                // Only item elements under rss/channel are read, and items anywhere else are
                // ignored.
                XmlNodeList xmlArticleNodeList = xmlDocument.SelectNodes("rss/channel/item");
                int noOfArticles = 0;

                // When the max articles setting is present, it replaces the feed's item count as
                // the total given to the pagers and the loop limit.
                if (this._maxArticles.HasValue)
                {
                    noOfArticles = this._maxArticles.Value;
                }
                else
                {
                    noOfArticles = xmlArticleNodeList.Count;
                }

                // Both pagers get the same total, so top and bottom paging agree.
                this.PagerArticleList.TotalRecords = noOfArticles;
                this.PagerArticleListTop.TotalRecords = noOfArticles;
                bool addAlternatingRowCss = false;

                // The loop stays inside both the pager window and the total. For example, a window
                // from 10 to 19 with a total of 15 writes items 10 through 14.
                for (int i = startingRowNumber; i <= endingRowNumber && i < noOfArticles; i++)
                {
                    // Rows alternate between the plain articleListRow class and the alternatingRow
                    // variant.
                    if (addAlternatingRowCss)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListRow alternatingRow");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    }
                    else
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListRow");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    }

                    // Each missing child element becomes an empty string, so a partial item still
                    // renders.
                    XmlNode xmlContentNode = xmlArticleNodeList[i].SelectSingleNode("title");

                    string articleTitle;

                    if (xmlContentNode != null)
                    {
                        articleTitle = xmlContentNode.InnerText;
                    }
                    else
                    {
                        articleTitle = string.Empty;
                    }

                    xmlContentNode = xmlArticleNodeList[i].SelectSingleNode("link");

                    string articleUrl;

                    if (xmlContentNode != null)
                    {
                        articleUrl = xmlContentNode.InnerText;
                        Uri articleUri;
                        // Only absolute http or https links are kept. Anything else gives the
                        // title link an empty href.
                        if (!Uri.TryCreate(articleUrl, UriKind.Absolute, out articleUri) || (articleUri.Scheme != Uri.UriSchemeHttp && articleUri.Scheme != Uri.UriSchemeHttps))
                        {
                            articleUrl = string.Empty;
                        }
                    }
                    else
                    {
                        articleUrl = string.Empty;
                    }

                    xmlContentNode = xmlArticleNodeList[i].SelectSingleNode("description");

                    string summary;

                    if (xmlContentNode != null)
                    {
                        summary = xmlContentNode.InnerText;
                    }
                    else
                    {
                        summary = string.Empty;
                    }

                    xmlContentNode = xmlArticleNodeList[i].SelectSingleNode("pubDate");

                    string createdDate;

                    if (xmlContentNode != null)
                    {
                        createdDate = xmlContentNode.InnerText;
                    }
                    else
                    {
                        createdDate = string.Empty;
                    }

                    xmlContentNode = xmlArticleNodeList[i].SelectSingleNode("author");

                    string createdByName;

                    if (xmlContentNode != null)
                    {
                        createdByName = xmlContentNode.InnerText;
                    }
                    else
                    {
                        createdByName = string.Empty;
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListTitle");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    // Feed title links always open in a new window, and their text is encoded.
                    ArticleList.WriteLink(htmlWriter, "articleListTitle", articleUrl, articleTitle, articleTitle, true, null, true);

                    htmlWriter.RenderEndTag();

                    DateTime publishedDate;
                    // The site's date format setting is applied to feed dates the same way
                    // RenderArticleDate applies it, and it is looked up for each item.
                    if (this.IsDisplayItem(ArticleListDisplaySetting.CreatedDate)
                        && DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out publishedDate))
                    {
                        SiteParameter dateFormatSetting = this._siteService.GetSiteParameter(this.SiteId, ParameterType.DateFormat);

                        string createdDateForDisplay;
                        if (dateFormatSetting == null || dateFormatSetting.ParameterValue == "Default")
                        {
                            // pubDate is parsed with the invariant culture and then formatted in
                            // the current culture. An item whose date is missing or does not
                            // parse shows no date.
                            createdDateForDisplay = publishedDate.ToString(
                                "dddd, MMMM dd, yyyy",
                                CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            createdDateForDisplay = publishedDate.ToString(
                                dateFormatSetting.ParameterValue,
                                CultureInfo.CurrentCulture);
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListCreated");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.WriteEncodedText(createdDateForDisplay);
                        htmlWriter.RenderEndTag();
                    }

                    // Feed summaries are cut with a plain Substring and written encoded, so markup
                    // in the description appears as text. A read-more link follows only when text
                    // was cut; for example, length 100 with a 250-character description shows the
                    // first 100 characters and the link.
                    if (this.IsDisplayItem(ArticleListDisplaySetting.Summary))
                    {
                        var articleSynopsis = summary;
                        string articleSynopsisLength = this.GetSetting("ArticleSynopsisLength", string.Empty);
                        // Here an absent read-more setting gives empty link text, unlike the
                        // database list, which falls back to read more.
                        string synopsisReadMoreLinkText = this.GetSetting("SynopsisReadMoreLinkText", string.Empty);
                        int length = 0;

                        int.TryParse(articleSynopsisLength, out length);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListSummary");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        bool truncateText = length > 0 && articleSynopsis.Length > length;

                        if (truncateText)
                        {
                            articleSynopsis = articleSynopsis.Substring(0, length);
                        }

                        htmlWriter.WriteEncodedText(articleSynopsis);

                        if (truncateText)
                        {
                            ArticleList.WriteLink(htmlWriter, null, articleUrl, articleTitle, synopsisReadMoreLinkText, true, null, true);
                        }

                        htmlWriter.RenderEndTag();
                    }

                    if (this.IsDisplayItem(ArticleListDisplaySetting.Author))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListAuthor");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.WriteEncodedText(createdByName);
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.RenderEndTag();
                    addAlternatingRowCss = !addAlternatingRowCss;
                }
            }
            catch (XmlException xmlException)
            {
                // A malformed feed produces a single message row, and the exception is logged.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListRow");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.WriteEncodedText("RSS feed cannot be loaded.");
                htmlWriter.RenderEndTag();
                Log.Error(xmlException);
            }

            // The output is added even after an error, so rows written before the failure stay
            // along with the message.
            this.phArticle.Controls.Add(new LiteralControl(stringWriter.ToString()));
        }

        /// <summary>
        /// Populates the article filter.
        /// </summary>
        private void PopulateArticleFilter()
        {
            // The category and vendor drop-downs are each filled or hidden by their own switch.
            // Custom property drop-downs appear only when the module has custom property
            // assignments.
            if (this._dynamicFilterCategory)
            {
                this.PopulateCategoryFilter();
            }
            else
            {
                this.categoryFilterDiv.Visible = false;
            }

            if (this._dynamicFilterVendor)
            {
                this.PopulateVendorFilter();
            }
            else
            {
                this.vendorFilterDiv.Visible = false;
            }

            if (this._hasCustomProperties)
            {
                this.PopulateCustomPropertyArticleListFilter();
            }
        }

        /// <summary>
        /// Custom property filter.
        /// </summary>
        private void PopulateCustomPropertyArticleListFilter()
        {
            // Distinct values per property name, in first-seen order, become the drop-down items.
            Dictionary<string, List<string>> articleListFilterBYCustomPropertyNames = new Dictionary<string, List<string>>();
            // Property ids per property name. Several configured ids can share one name and are
            // merged into one drop-down.
            Dictionary<string, List<int>> customPropertyCombination = new Dictionary<string, List<int>>();

            // Each settings key lists custom property ids. Values are fetched with the unfiltered
            // query, so every option stays available whatever is currently selected.
            foreach (string key in
                ArticleListSettingsHelper.GetSettingValues(this._customFilterParameters, null).Keys)
            {
                List<int> customPropertyIds = ArticleListSettingsHelper.GetCustomPropertyIdList(key);

                foreach (ArticleCustomProperty articleCustomProperty in this._articleService.GetArticleCustomProperties(this._parameterWithoutFilter, customPropertyIds))
                {
                    int customPorpertyId = articleCustomProperty.CustomPropertyId;
                    string customPropertyName = articleCustomProperty.CustomPropertyName;
                    string customPropertyValue = articleCustomProperty.CustomPropertyValue;

                    if (articleCustomProperty != null && !string.IsNullOrEmpty(customPropertyValue))
                    {
                        if (articleListFilterBYCustomPropertyNames.Keys.Contains(customPropertyName))
                        {
                            if (!articleListFilterBYCustomPropertyNames[customPropertyName].Contains(customPropertyValue))
                            {
                                articleListFilterBYCustomPropertyNames[customPropertyName].Add(customPropertyValue);
                            }
                        }
                        else
                        {
                            articleListFilterBYCustomPropertyNames.Add(customPropertyName, new List<string> { customPropertyValue });
                        }

                        if (customPropertyCombination.Keys.Contains(customPropertyName) &&
                            !customPropertyCombination[customPropertyName].Contains(customPorpertyId))
                        {
                            customPropertyCombination[customPropertyName].Add(customPorpertyId);
                        }
                        else if (!customPropertyCombination.Keys.Contains(customPropertyName))
                        {
                            customPropertyCombination.Add(customPropertyName, new List<int> { customPorpertyId });
                        }
                    }
                }
            }

            // Display Drop down list for applicable Custom Properties.
            foreach (string customPropertyName in articleListFilterBYCustomPropertyNames.Keys)
            {
                PlaceHolder customPropertyPlaceHolder = new PlaceHolder();
                DropDownList customPropertyDropdown = new DropDownList();

                // sorting Id
                customPropertyCombination[customPropertyName].Sort();
                // Ids are sorted and joined with underscores; in module 7, ids 42 and 5 give the
                // suffix 5_42. SetFilterValues builds its cpf_ parameter names the same way, so
                // names match when both see the same ids.
                string customPropertyIdString = customPropertyCombination[customPropertyName].GetCommaSeparatedString().Replace(',', '_');

                customPropertyDropdown.ID = "ddlCustomProperty_" + this.ModuleInstanceId + "_" + customPropertyIdString;
                customPropertyDropdown.CssClass = "ddlCustomProperty_" + this.ModuleInstanceId;

                string defaultText = "Select " + customPropertyName;
                // -1 is the placeholder value, which SetFilterValues ignores.
                customPropertyDropdown.Items.Add(new ListItem(defaultText, "-1"));

                foreach (string customPropertyValue in articleListFilterBYCustomPropertyNames[customPropertyName])
                {
                    // Each item uses the property value as both its text and its value.
                    customPropertyDropdown.Items.Add(new ListItem(customPropertyValue));
                }

                // applying custom list filter (default Parameters if it exists)
                string valuesForCustomPropertyIds = this.ModuleInstanceId + "_" + customPropertyIdString;
                string parameterName = "cpf_" + valuesForCustomPropertyIds;
                string parameterValue = null;

                // A cpf_ query value selects the matching item, so the drop-down shows the active
                // filter.
                if (!string.IsNullOrEmpty(this.Request.QueryString[parameterName]))
                {
                    parameterValue = this.Request.QueryString[parameterName];
                    customPropertyDropdown.SelectedValue = parameterValue;
                }

                customPropertyPlaceHolder.Controls.Add(customPropertyDropdown);

                this.divCustomPropertyFilter.Controls.Add(customPropertyPlaceHolder);
            }

            // When no values were found the flag is cleared, so the client script is told there
            // are no custom property filters.
            if (articleListFilterBYCustomPropertyNames.Count == 0)
            {
                this._hasCustomProperties = false;
            }
        }

        /// <summary>
        /// Displays the article list.
        /// </summary>
        /// <param name="articleInformationCollection">Article information collection.</param>
        private void DisplayArticleList(ListArticleInformationCollection articleInformationCollection)
        {
            // Read before the rows are written, because PopulateArticleUrl stops recording
            // click-through articles at this number. A value of 0 or an invalid setting records
            // none.
            int.TryParse(this.GetSetting("NoOfWebAnalyticEnabledArticles", "0"), out this._noOfAnalyticsEnabledArticles);

            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            bool isAlternatingRow = false;
            // Starting value for the current group. A heading is written each time the group name
            // changes, so rows of one group share one heading only when results arrive ordered by
            // group.
            string currentGroup = "NoGroup";

            foreach (ListArticleInformation articleInformation in (IEnumerable<ListArticleInformation>)articleInformationCollection)
            {
                if (this._displayGroupHeading && currentGroup != articleInformation.GroupName)
                {
                    currentGroup = articleInformation.GroupName;

                    // An empty group name gets the NotGrouped class and the text None.
                    if (string.IsNullOrEmpty(articleInformation.GroupName))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "NotGrouped");
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                    htmlWriter.WriteEncodedText(string.IsNullOrEmpty(articleInformation.GroupName) ? NotGrouped : articleInformation.GroupName);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }

                // Alternation counts articles only, so heading items do not shift it.
                this.DisplayArticle(articleInformation, isAlternatingRow, htmlWriter);
                isAlternatingRow = !isAlternatingRow;
            }

            // After all rows are written, the recorded products are fetched in one call, with the
            // manufacturer as vendor when one is known, and added to web analytics and the
            // tracking script.
            if (this._clickThroughEnabledProductBasedArticles.Count > 0 && this._noOfAnalyticsEnabledArticles > 0)
            {
                this._clickThroughTracking.BeginTrackingScript(this.ModuleInstanceId);
                string productIds = this._clickThroughEnabledProductBasedArticles.Select(x => x.Value).GetCommaSeparatedString();
                ProductCollection products = this._productService.GetProducts(productIds);
                // Vendor information is requested for the current user's location.
                ProductVendorsInformationCollection productVendorInformation = this._productService.GetProductVendorsInformation(productIds, SiteContext.Current.CurrentUser.Location);

                foreach (Product product in (Collection<Product>)products)
                {
                    ProductVendorsInformation productVendorInformationItem = productVendorInformation.FirstOrDefault(x => x.ProductId == product.Id);
                    Vendor vendor = null;

                    if (productVendorInformationItem != null)
                    {
                        ProductVendorInformation manufacturer = productVendorInformationItem.VendorInformation.FirstOrDefault(x => x.ProductVendor.IsManufacturer);

                        if (manufacturer != null)
                        {
                            vendor = manufacturer.Vendor;
                        }
                    }

                    this._webAnalytics.Products.Add(product);
                    this._webAnalytics.Vendors.Add(product.Id, vendor);
                    this._clickThroughTracking.AddTrackingObject(this.Category, product, vendor, 0, null);
                }

                // The analytics event is added once per list, not once per product.
                this._webAnalytics.Events.Add("event42");

                // One action object closes the tracking data. Its id matches the id passed to
                // CreateClickthroughLinkId in DisplayArticle.
                var action = new VPCoreData.Entities.Action { Id = 2000, ActionType = ActionType.Medium, Title = "Product Based Articles" };
                this._clickThroughTracking.AddTrackingObject(action, false, false);
                this._clickThroughTracking.EndTrackingScript();
            }

            // Closes the ul opened above; the whole list goes into one literal.
            htmlWriter.RenderEndTag();
            this.phArticle.Controls.Add(new LiteralControl(stringWriter.ToString()));
        }

        /// <summary>
        /// Displays the article.
        /// </summary>
        /// <param name="articleInformation">Article information.</param>
        /// <param name="isAlternatingRow">if set to <c>true</c> [is alternate row].</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void DisplayArticle(ListArticleInformation articleInformation, bool isAlternatingRow, HtmlTextWriter htmlWriter)
        {
            string pageUrl = string.Empty;
            // Row classes are articleListRow, the configured list class and module, plus external
            // for external articles, active for the selected article and alternatingRow on every
            // second row.
            string cssClassSpecification = "articleListRow " + this._articleListCssClass + " module";
            bool isProductBasedArticle = false, isClickThroughEnabled = false;

            string clickThroughTrackingCssClass = null, articleLinkId = null;

            if (articleInformation.Article.IsExternal)
            {
                cssClassSpecification = "articleListRow " + this._articleListCssClass + " external module";
                // External articles link through a URL built from their external URL id and skip
                // PopulateArticleUrl, so they are never marked product based or tracked.
                pageUrl = UrlBuilder.GetExternalUrl(int.Parse(articleInformation.Article.ExternalUrlId.ToString(), CultureInfo.InvariantCulture), null, ContentType.Article, articleInformation.Article.Id);
            }
            else
            {
                pageUrl = this.PopulateArticleUrl(articleInformation.Article, ref isProductBasedArticle, ref isClickThroughEnabled);
            }

            // A link id and the tracking class are used only for articles that PopulateArticleUrl
            // recorded, and it stops recording at the configured number.
            if (isProductBasedArticle && isClickThroughEnabled && this._clickThroughEnabledProductBasedArticles.ContainsKey(articleInformation.Article.Id))
            {
                clickThroughTrackingCssClass = ClickThroughTrackingCssClass;
                articleLinkId = ServiceFactory.CreateService<LeadService>().CreateClickthroughLinkId(this._clickThroughEnabledProductBasedArticles[articleInformation.Article.Id], 2000, this.ModuleInstanceId, false, false);
            }

            this.SetActiveCssClass(ref cssClassSpecification, articleInformation.Article.Id);

            if (isAlternatingRow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassSpecification + " alternatingRow");
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassSpecification);
            }

            // In a video list without inline players, the row carries the article's first video
            // id, or an empty string when it has no video.
            if (this._isVideoList && !this._showVideo && !articleInformation.Article.IsExternal)
            {
                htmlWriter.AddAttribute("data-brightcove-id", this.GetDefaultVideoId(articleInformation.Article.Id));
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            string articleTitle = this.GetArticleTitle(articleInformation);

            // Items are rendered in the stored key order. Numeric keys map to built-in renderers,
            // and every other key is treated as a custom property key.
            foreach (string key in this._articleListDisplaySetting.AllKeys)
            {
                int value = 0;

                if (int.TryParse(key, out value))
                {
                    switch ((ArticleListDisplaySetting)Convert.ToInt32(key, CultureInfo.InvariantCulture))
                    {
                        case ArticleListDisplaySetting.Caption:
                            RenderArticleCaption(htmlWriter, articleInformation.Article);
                            break;

                        case ArticleListDisplaySetting.ThumbnailImage:
                            this.RenderArticleThumbnailImage(htmlWriter, articleInformation.Article, pageUrl, clickThroughTrackingCssClass, articleLinkId);
                            break;

                        case ArticleListDisplaySetting.ArticleTitle:
                            this.RenderArticleTitle(htmlWriter, articleInformation.Article, pageUrl, articleTitle, clickThroughTrackingCssClass, articleLinkId);
                            break;

                        case ArticleListDisplaySetting.Author:
                            this.RenderArticleAuthorNames(htmlWriter, articleInformation.Article, this._articleListDisplaySetting.AllKeys);
                            break;

                        case ArticleListDisplaySetting.CreatedDate:
                            RenderArticleDate(htmlWriter, articleInformation.Article);
                            break;

                        case ArticleListDisplaySetting.ArticleType:
                            this.RenderArticleType(htmlWriter, articleInformation.Article);
                            break;

                        case ArticleListDisplaySetting.Summary:
                            this.RenderArticleSynopsis(htmlWriter, articleInformation.Article, pageUrl, clickThroughTrackingCssClass, articleLinkId);
                            break;

                        case ArticleListDisplaySetting.Rating:
                            // Uses the article's own rating with no section, unlike UserRating,
                            // which uses the prefetched product rating.
                            this.DisplayRating(articleInformation.Article.Id, null, htmlWriter);
                            break;

                        case ArticleListDisplaySetting.Vendor:
                            this.RenderArticleVendor(htmlWriter, articleInformation.Article);
                            break;

                        case ArticleListDisplaySetting.VideoLength:
                            this.RenderVideoLength(htmlWriter, articleInformation.Article);
                            break;

                        case ArticleListDisplaySetting.UserRating:
                            this.RenderUserReviewRating(htmlWriter, articleInformation.Article);
                            break;
                    }
                }
                else
                {
                    this.RenderCustomProperty(htmlWriter, key, articleInformation.Article.Id);
                }
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the user review rating.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="article">The Article.</param>
        private void RenderUserReviewRating(HtmlTextWriter htmlWriter, Article article)
        {
            // The defaults assume no reviews. They switch to the write-a-review text and class
            // when the rating has at least one review.
            string writeAReviewLink = BeTheFirstToWriteAReviewLinkText;
            string writeAReviewCssClass = FirstReviewCssClass;
            // The outer div carries schema.org AggregateRating microdata. Both wrappers are
            // written even when the article has no product rating, leaving them empty.
            htmlWriter.AddAttribute("itemprop", "aggregateRating");
            htmlWriter.AddAttribute("itemscope", string.Empty);
            htmlWriter.AddAttribute("itemtype", "http://schema.org/AggregateRating");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The rating comes from the dictionary filled in LoadArticleList. Articles without an
            // enabled, rated related product have none.
            var articleRating = this._articleContentRatings.Any() && this._articleContentRatings.ContainsKey(article.Id) ? this._articleContentRatings[article.Id] : null;

            if (articleRating != null)
            {
                int? manufacturerId = null;
                var manufacturer = this._productService.GetManufacturer(articleRating.ContentId);
                if (manufacturer != null)
                {
                    manufacturerId = manufacturer.Id;
                }

                // With reviews, the link goes to the product page's review list anchor. With none,
                // it goes to the review type list for the product and its manufacturer.
                var productDetailLink = articleRating.RatingCount > 0 ? UrlBuilder.GetProductDetailPageUrl(articleRating.ContentId, new StringDictionary()) + "#reviewListModule" : UrlBuilder.GetReviewTypeListUrl(articleRating.ContentId, manufacturerId);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, productDetailLink);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                // Fixed bounds of 1 and 5 state the scale of the rating value.
                htmlWriter.AddAttribute("itemprop", "worstRating");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "1");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute("itemprop", "bestRating");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "5");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute("itemprop", "ratingValue");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, articleRating.Rating.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute("itemprop", "reviewCount");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, articleRating.RatingCount.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlWriter.RenderEndTag();

                // The rating is also put on an empty div's ratingScore attribute.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                htmlWriter.AddAttribute("ratingScore", articleRating.Rating.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.RenderEndTag();

                if (articleRating.RatingCount > 0)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write("(" + articleRating.RatingCount + ")");
                    htmlWriter.RenderEndTag();
                    writeAReviewLink = WriteAReviewLinkText;
                    writeAReviewCssClass = WriteAReviewCssClass;
                }

                // Closes the anchor opened above.
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl(articleRating.ContentId, manufacturerId));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, writeAReviewCssClass);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, writeAReviewLink);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(writeAReviewLink);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Gets the type of the article.
        /// </summary>
        /// <param name="articleTypeId">Article type id.</param>
        /// <returns>Article type.</returns>
        private ArticleType GetArticleType(int articleTypeId)
        {
            // Types are fetched once, for the ids of all loaded articles, and cached. A type id
            // not among them returns null.
            if (this._articleTypes == null)
            {
                string articleIds = ArticleListSettingsHelper.GetArticleIdString(this._articleInformationCollection);
                this._articleTypes = this._articleService.GetArticleTypes(articleIds);
            }

            return this._articleTypes.FirstOrDefault(at => at.Id == articleTypeId);
        }

        /// <summary>
        /// Displays the rating.
        /// </summary>
        /// <param name="articleId">Article id.</param>
        /// <param name="sectionId">Section id.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void DisplayRating(int articleId, int? sectionId, HtmlTextWriter htmlWriter)
        {
            // The rating is fetched per article with a service call and turned into markup by
            // ArticleRating.
            int rating = this._articleService.GetArticleRating(articleId, sectionId);
            htmlWriter.Write(ArticleRating.GetArticleRatingHtml(rating));
        }

        /// <summary>
        /// Load the article filtering elements.
        /// </summary>
        private void LoadArticleFilteringElements()
        {
            // The filtering elements setting has up to four |-separated parts: article type ids,
            // category ids, featured level and search option ids. For example, 3,4|12||7 means
            // types 3 and 4, category 12, no featured level and search option 7.
            string filteringElements = this.GetSetting("ArticleFilteringElements", string.Empty);
            string manualListing = this.GetSetting("ArticleListManualListing", string.Empty);
            this._manualArticleIds = ArticleListSettingsHelper.ToIntList(manualListing);

            string[] articleElements = filteringElements.Split('|');

            if (articleElements.Length > 0 && !string.IsNullOrEmpty(articleElements[0]))
            {
                var articleTypeIds = articleElements[0].Split(',');
                int id = 0;

                for (int i = 0; i < articleTypeIds.Length; i++)
                {
                    // Invalid type ids are skipped. Each valid type also pulls in its associated
                    // article types, which go to the cross-site list when filtering by site and to
                    // the same type list otherwise.
                    if (int.TryParse(articleTypeIds[i], out id))
                    {
                        this._articleTypeIds.Add(int.Parse(articleTypeIds[i], CultureInfo.InvariantCulture));

                        foreach (ContentToContent contentToContent in this._contentService.GetContentToContentByContentTypes(this.SiteId, ContentType.ArticleType, ContentType.ArticleType, id))
                        {
                            if (this._filterBySite)
                            {
                                this._crossSiteArticleTypeIds.Add(contentToContent.AssociatedContentId);
                            }
                            else
                            {
                                this._articleTypeIds.Add(contentToContent.AssociatedContentId);
                            }
                        }
                    }
                }
            }

            // Configured categories replace any list set earlier by the category auto filter.
            if (articleElements.Length > 1 && !string.IsNullOrEmpty(articleElements[1]))
            {
                this._categoryIds = ArticleListSettingsHelper.ToIntList(articleElements[1]);
            }

            if (articleElements.Length > 2 && !string.IsNullOrEmpty(articleElements[2]))
            {
                string featuredLevel = articleElements[2];

                if (!string.IsNullOrEmpty(featuredLevel))
                {
                    int featuredLevelValue = 0;

                    if (int.TryParse(featuredLevel.Trim(), out featuredLevelValue))
                    {
                        this._featuredLevel = featuredLevelValue;
                    }
                    else
                    {
                        this._featuredLevel = null;
                    }
                }
            }

            if (articleElements.Length > 3 && !string.IsNullOrEmpty(articleElements[3]))
            {
                List<int> searchOptionsIds = ArticleListSettingsHelper.ToIntList(articleElements[3]);
                // Configured search options are added to those taken from the query string.
                this._searchOptionIds.AddRange(searchOptionsIds);
            }

            // Drop-down choices come from this module's afcid_ and afvid_ query parameters and are
            // parsed with int.Parse.
            string filteringCategoryId = this.GetFilterParameterValue(FilterParameterType.Category, null);
            string filteringVendorId = this.GetFilterParameterValue(FilterParameterType.Vendor, null);

            if (!string.IsNullOrEmpty(filteringCategoryId))
            {
                this._filterCategoryId = int.Parse(filteringCategoryId, CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(filteringVendorId))
            {
                this._filterVendorId = int.Parse(filteringVendorId, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Render the article synopsis.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        /// <param name="url">URL.</param>
        /// <param name="articleLinkCss">Link css class.</param>
        /// <param name="articleLinkId">Link id.</param>
        private void RenderArticleSynopsis(HtmlTextWriter htmlWriter, Article article, string url, string articleLinkCss, string articleLinkId)
        {
            // The summary is written without encoding because it may contain HTML. Truncation uses
            // TruncateHtml and appends three dots.
            string articleSynopsis = article.Summary;
            string articleSynopsisLength = this.GetSetting("ArticleSynopsisLength", string.Empty);
            string readMoreLinkText = this.GetSetting("SynopsisReadMoreLinkText", DefaultReadMoreText);

            if (string.IsNullOrEmpty(readMoreLinkText))
            {
                readMoreLinkText = DefaultReadMoreText;
            }

            int length = 0;
            int.TryParse(articleSynopsisLength, out length);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListSummary entry-summary");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Example: with a length of 100, a 250-character summary is cut to 100 and gets three
            // dots. A length of 0 or an invalid setting keeps the whole summary.
            if (length > 0 && articleSynopsis.Length > length)
            {
                articleSynopsis = HtmlHelper.TruncateHtml(articleSynopsis, length, string.Empty) + "...";
            }

            // The read-more link always has the readMore class, with the click-through class added
            // when tracking applies.
            if (string.IsNullOrWhiteSpace(articleLinkCss))
            {
                articleLinkCss = "readMore";
            }
            else
            {
                articleLinkCss = "readMore " + articleLinkCss;
            }

            if (this._displayReadMoreLink && !this._isUnpublishedList)
            {
                htmlWriter.Write(articleSynopsis + " ");

                bool newWindow = false;
                // Either the module setting or the article's own flag opens the link in a new
                // window.
                if (this._articleListOpenInNewWindow || article.OpenInNewWindow)
                {
                    newWindow = true;
                }

                // The link title is the full title stripped of markup, and rel is bookmark.
                WriteLink(htmlWriter, articleLinkCss, this.ResolveUrl(url), HtmlHelper.GetPureText(article.Title), readMoreLinkText, true, "bookmark", newWindow, articleLinkId);
            }
            else
            {
                htmlWriter.Write(articleSynopsis);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Render the article type.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        private void RenderArticleType(HtmlTextWriter htmlWriter, Article article)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListType");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // An unknown type leaves the div empty.
            ArticleType articleType = this.GetArticleType(article.TypeId);

            if (articleType != null)
            {
                htmlWriter.WriteEncodedText(articleType.ArticleTypeName);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Render the author names.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        /// <param name="settings">Configured settings.</param>
        private void RenderArticleAuthorNames(HtmlTextWriter htmlWriter, Article article, string[] settings)
        {
            string degree, authorName, organization, speakerTitle;
            // Enum values as strings, compared with the display setting keys so that author parts
            // follow the configured order.
            degree = ((int)ArticleListDisplaySetting.AuthorDegree).ToString();
            authorName = ((int)ArticleListDisplaySetting.Author).ToString();
            organization = ((int)ArticleListDisplaySetting.AuthorOrganization).ToString();
            speakerTitle = ((int)ArticleListDisplaySetting.AuthorSpeakerTitle).ToString();

            AuthorInformationCollection authorInformation = this.GetAuthorInformation(article.Id);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListAuthor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // One span per author. Inside it, degree, name, organization and speaker title appear
            // in display-setting order, each only when configured, and their values are written
            // unencoded.
            for (int i = 0; i < authorInformation.Count; i++)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                foreach (string setting in settings)
                {
                    if (setting.Equals(degree))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author-degree");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        htmlWriter.Write(authorInformation[i].Author.Degree);
                        htmlWriter.Write(" ");
                        htmlWriter.RenderEndTag();
                    }

                    if (setting.Equals(authorName))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        htmlWriter.Write(authorInformation[i].Author.FullName);
                        htmlWriter.Write(" ");
                        htmlWriter.RenderEndTag();
                    }

                    if (setting.Equals(organization))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author-org");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        htmlWriter.Write(authorInformation[i].Author.Organization);
                        htmlWriter.Write(" ");
                        htmlWriter.RenderEndTag();
                    }

                    if (setting.Equals(speakerTitle))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "speaker-title");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                        htmlWriter.Write(authorInformation[i].Author.SpeakerTitle);
                        htmlWriter.Write(" ");
                        htmlWriter.RenderEndTag();
                    }
                }

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Get the author information.
        /// </summary>
        /// <param name="articleId">Article id.</param>
        /// <returns>The author information.</returns>
        private AuthorInformationCollection GetAuthorInformation(int articleId)
        {
            // Picks this article's authors from the list fetched once for all articles in
            // LoadArticles. That list is empty unless the Author item was configured at load time.
            AuthorInformationCollection authorInformation = new AuthorInformationCollection();

            foreach (AuthorInformation item in (IEnumerable<AuthorInformation>)this._authorInformationCollection)
            {
                if (item.ArticleId == articleId)
                {
                    authorInformation.Add(item);
                }
            }

            return authorInformation;
        }

        /// <summary>
        /// Render the article title.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        /// <param name="url">URL.</param>
        /// <param name="title">Article title.</param>
        /// <param name="articleLinkCSS">Article link css class.</param>
        /// <param name="articleLinkId">Article link id.</param>
        private void RenderArticleTitle(HtmlTextWriter htmlWriter, Article article, string url, string title, string articleLinkCSS, string articleLinkId)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListTitle entry-title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);

            // Unpublished lists show the encoded title with no link.
            if (this._isUnpublishedList)
            {
                htmlWriter.WriteEncodedText(this.GetArticleDisplayTitle(title));
            }
            else
            {
                bool newWindow = false;
                if (this._articleListOpenInNewWindow || article.OpenInNewWindow)
                {
                    newWindow = true;
                }

                // Link text is not encoded, so markup in titles is kept. Truncation by
                // GetArticleDisplayTitle applies to the displayed text only, not to the title
                // attribute.
                WriteLink(htmlWriter, articleLinkCSS, this.ResolveUrl(url), HtmlHelper.GetPureText(article.Title), this.GetArticleDisplayTitle(title), false, "bookmark", newWindow, articleLinkId);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Render the article image caption.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        private void RenderArticleCaption(HtmlTextWriter htmlWriter, Article article)
        {
            // The caption is a parameter of the article type, so every article of one type shows
            // the same caption. Nothing is written when it is not set.
            ArticleTypeParameterCollection typeParameter = this._articleService.GetArticleTypeParameters(article.TypeId);

            if (typeParameter.GetParameterValue(ParameterType.ThumbnailCaption) != null)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "article-caption");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "caption-css");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.WriteEncodedText(typeParameter.GetParameterValue(ParameterType.ThumbnailCaption));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Render the article thumbnail image.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        /// <param name="url">URL.</param>
        /// <param name="articleLinkCss">Article link css class.</param>
        /// <param name="articleLinkId">Article link id.</param>
        private void RenderArticleThumbnailImage(HtmlTextWriter htmlWriter, Article article, string url, string articleLinkCss, string articleLinkId)
        {
            // The custom size is reread for every row, while the numeric size is read once because
            // of the -1 marker.
            this._articleCustomThumbnailImageSize = this.GetSetting("ArticleListCustomThumbnailSize", string.Empty);

            if (this._articleThumbnailImageSize == -1)
            {
                this._articleThumbnailImageSize = int.Parse(this.GetSetting("ThumbnailDisplaySize", "1"), CultureInfo.InvariantCulture);
            }

            // Inline players are used for non-external articles in a video list when video
            // thumbnails are on. The Brightcove scripts are written only before the first player.
            if (this._isVideoList && this._showVideo && !article.IsExternal)
            {
                if (!this._brightcoveUrlRendered)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, BrightcoveScriptUrl);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute("language", "JavaScript");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, "//sadmin.brightcove.com/js/BrightcoveExperiences.js");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
                    htmlWriter.RenderEndTag();
                    this._brightcoveUrlRendered = true;
                }

                htmlWriter.Write(this.GetVideoThumbImage(article, this._articleCustomThumbnailImageSize, this._articleThumbnailImageSize));
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListThumbnail");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // The site is the article's own site, so the image and the fallback image follow
                // that site's media settings.
                Site site = ServiceFactory.CreateService<SiteService>().GetSite(article.SiteId);
                var defaultArticleImageSrc = this._mediaService.GetDefaultContentImage(site, ContentType.Article);

                // With a thumbnail code, the image is wrapped in a link. Without one, the site
                // default image is shown without a link, and with neither the div is left empty.
                if (!string.IsNullOrEmpty(article.ThumbnailImageCode))
                {
                    var articleTitle = HtmlHelper.GetPureText(article.Title);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, articleTitle);

                    if (!this._isUnpublishedList)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.ResolveUrl(url));
                    }

                    if (this._articleListOpenInNewWindow || article.OpenInNewWindow)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    }

                    if (!string.IsNullOrWhiteSpace(articleLinkCss))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, articleLinkCss);
                    }

                    if (!string.IsNullOrWhiteSpace(articleLinkId))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, articleLinkId);
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    string imageSource = string.Empty;
                    Size imageSize;

                    // A custom size string wins over the numeric size for the source and for the
                    // width and height.
                    if (!string.IsNullOrEmpty(this._articleCustomThumbnailImageSize))
                    {
                        imageSource = this._mediaService.GetArticleListCustomSizeImage(site, ContentType.Article, article.ThumbnailImageCode, this._articleCustomThumbnailImageSize);
                        imageSize = this._mediaService.GetCustomThumbImageSize(this._articleCustomThumbnailImageSize);
                    }
                    else
                    {
                        imageSource = this._mediaService.GetContentImage(site, ContentType.Article, article.ThumbnailImageCode, (ThumbImagesSize)this._articleThumbnailImageSize);
                        imageSize = this._mediaService.GetImageDimensions((ThumbImagesSize)this._articleThumbnailImageSize);
                    }

                    htmlWriter.AddSchemaDotOrgItemProp("image");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageSource);

                    // If the image fails to load, the browser switches to the default image.
                    // Clearing onerror first stops a loop when the default image also fails.
                    if (!string.IsNullOrEmpty(defaultArticleImageSrc))
                    {
                        htmlWriter.AddAttribute("onerror", "this.onerror=null; this.src='" + defaultArticleImageSrc + "'");
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleImage");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, articleTitle);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, imageSize.Width.ToString());
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, imageSize.Height.ToString());
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
                else if (!string.IsNullOrEmpty(defaultArticleImageSrc))
                {
                    // The default image is sized from the custom size string even when that string
                    // is empty.
                    var imageSize = this._mediaService.GetCustomThumbImageSize(this._articleCustomThumbnailImageSize);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, defaultArticleImageSrc);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleImage");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, imageSize.Width.ToString());
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, imageSize.Height.ToString());
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Population of Article Link Url.
        /// </summary>
        /// <param name="article">Article.</param>
        /// <param name="isProductBasedArticle">Is Product Based Article.</param>
        /// <param name="isClickThroughEnabled">Is Click Through Enabled.</param>
        /// <returns>Url of Link.</returns>
        private string PopulateArticleUrl(Article article, ref bool isProductBasedArticle, ref bool isClickThroughEnabled)
        {
            // isClickThroughEnabled is not reset here. DisplayArticle passes it in as false.
            isProductBasedArticle = false;

            string pageUrl = string.Empty;
            ContentToContent productBasedContentBasedArticle = null;
            // For content-based article types, the link goes to a related product page rather than
            // the article, using product links whose ContentBasedArticle setting is True. If
            // several qualify, the last URL is kept.
            ArticleType articleType = this.GetArticleType(article.TypeId);

            if (articleType != null && articleType.ContentBased)
            {
                foreach (var relatedProduct in this._contentService.GetContentToContentCollection(ContentType.Product, ContentType.Article, article.Id.ToString(CultureInfo.InvariantCulture)))
                {
                    var contentToContentSetting = this._contentService.GetContentToContentSetting(relatedProduct.Id, "ContentBasedArticle");

                    if (contentToContentSetting != null && contentToContentSetting.SettingValue == "True")
                    {
                        // Articles from this site get a site-relative product URL, and articles
                        // from other sites get a full URL.
                        if (article.SiteId == this.SiteId)
                        {
                            pageUrl = UrlProvider.GenerateNavigateUrlForCurrentSite(ContentType.Product, relatedProduct.AssociatedContentId, null, this.SiteId);
                        }
                        else
                        {
                            pageUrl = UrlProvider.GenerateFullNavigateUrl(ContentType.Product, relatedProduct.AssociatedContentId, null);
                        }

                        // Only a non-empty URL makes the article product based.
                        if (!string.IsNullOrEmpty(pageUrl))
                        {
                            isProductBasedArticle = true;
                            ArticleTypeParameter articleTypeParameter = this._articleService.GetArticleTypeParameter(articleType.Id, ParameterType.EnableProductBasedArticleClickthroughTracking);

                            if (articleTypeParameter != null && !string.IsNullOrWhiteSpace(articleTypeParameter.Value))
                            {
                                bool.TryParse(articleTypeParameter.Value, out isClickThroughEnabled);
                            }

                            // Records article-to-product pairs for tracking until the configured
                            // number is reached. For each article the first qualifying product is
                            // kept.
                            if (isClickThroughEnabled && this._clickThroughEnabledProductBasedArticles.Count < this._noOfAnalyticsEnabledArticles && !this._clickThroughEnabledProductBasedArticles.ContainsKey(article.Id))
                            {
                                this._clickThroughEnabledProductBasedArticles.Add(article.Id, relatedProduct.AssociatedContentId);
                            }
                        }
                    }
                }
            }

            // Other articles link to their detail page. When exactly one related item is found
            // across the current product, category, vendor and article filters, the link can jump
            // to the section stored on that relation.
            if (!isProductBasedArticle)
            {
                productBasedContentBasedArticle = new ContentToContent();
                int selectedContentCount = 0;

                if (SiteContext.Current.ArticleFilter.ProductIdList.Count > 0)
                {
                    string productIds = this._articleService.ListToString(SiteContext.Current.ArticleFilter.ProductIdList);
                    ContentToContentCollection ctcCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Product, productIds, this.SiteId);
                    selectedContentCount += ctcCollection.Count;

                    // A single match in any list is remembered, and a later list with one match
                    // replaces it. The section link is used only if the sum of all matches is 1;
                    // one product match plus one category match gives 2, so the plain link is
                    // used.
                    if (ctcCollection.Count == 1)
                    {
                        productBasedContentBasedArticle = ctcCollection[0];
                    }
                }

                if (SiteContext.Current.ArticleFilter.CategoryIdList.Count > 0)
                {
                    string categoryIds = this._articleService.ListToString(SiteContext.Current.ArticleFilter.CategoryIdList);
                    ContentToContentCollection ctcCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Category, categoryIds, this.SiteId);
                    selectedContentCount += ctcCollection.Count;

                    if (ctcCollection.Count == 1)
                    {
                        productBasedContentBasedArticle = ctcCollection[0];
                    }
                }

                if (SiteContext.Current.ArticleFilter.VendorIdList.Count > 0)
                {
                    string vendorIds = this._articleService.ListToString(SiteContext.Current.ArticleFilter.VendorIdList);
                    ContentToContentCollection ctcCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Brand, vendorIds, this.SiteId);
                    selectedContentCount += ctcCollection.Count;

                    if (ctcCollection.Count == 1)
                    {
                        productBasedContentBasedArticle = ctcCollection[0];
                    }
                }

                if (SiteContext.Current.ArticleFilter.ArticleIdList.Count > 0)
                {
                    string articleIds = this._articleService.ListToString(SiteContext.Current.ArticleFilter.ArticleIdList);
                    ContentToContentCollection ctcCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Article, articleIds, this.SiteId);
                    selectedContentCount += ctcCollection.Count;

                    if (ctcCollection.Count == 1)
                    {
                        productBasedContentBasedArticle = ctcCollection[0];
                    }
                }

                StringDictionary parameters = new StringDictionary();
                int pageId = this.GetModulePageId();

                // The first configured category is passed as catid on the detail link.
                if (this._categoryIds != null && this._categoryIds.Count > 0)
                {
                    parameters.Add("catid", this._categoryIds[0].ToString(CultureInfo.InvariantCulture));
                }

                // The page index parameter is passed only when the article's template uses this
                // page and a page index above 0 is in the query.
                if (article.ArticleTemplateId.HasValue)
                {
                    ArticleTypeTemplate template = this._articleService.GetArticleTypeTemplate(article.TypeId, article.ArticleTemplateId.Value);

                    if (template != null)
                    {
                        if (template.PageId.HasValue && pageId > 0)
                        {
                            if (this.PageId == template.PageId.Value)
                            {
                                parameters.Add(this.GetModulePageParameterName(), pageId.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }

                string sectionId = this._contentService.GetContentToContentSetting<string>(productBasedContentBasedArticle.Id, "ArticleSectionId");

                // Section links add the section's page number as adpi and a #section anchor
                // followed by the section id.
                if (selectedContentCount == 1 && !string.IsNullOrEmpty(sectionId))
                {
                    ArticleSection section = this._dataManager.GetArticleSection(Convert.ToInt32(sectionId, CultureInfo.InvariantCulture));
                    parameters.Add("adpi", section.PageNumber.ToString(CultureInfo.InvariantCulture));
                    pageUrl = UrlBuilder.GetArticleDetailUrl(article, parameters, this.SiteId) + "#section" + sectionId;
                }
                else
                {
                    pageUrl = UrlBuilder.GetArticleDetailUrl(article, parameters, this.SiteId);
                }
            }

            return pageUrl;
        }

        /// <summary>
        /// Render the article vendor.
        /// </summary>
        /// <param name="htmlWriter">HTML writer instance.</param>
        /// <param name="article">Article data.</param>
        private void RenderArticleVendor(HtmlTextWriter htmlWriter, Article article)
        {
            // Vendors linked to the article are listed once each, joined by commas. Only enabled
            // vendors of the current site count, and a child vendor is replaced by its enabled
            // parent; a child A of parent P plus vendor B gives P, B.
            ContentToContentInformationCollection vendorInfoCollection =
                this._contentService.GetContentToContentInformationCollection(
                    ContentType.Brand,
                    ContentType.Article,
                    article.Id.ToString(CultureInfo.InvariantCulture));

            string vendorName = string.Empty;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListVendor vendor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            VendorCollection vendorCollection = new VendorCollection();

            foreach (ContentToContentInformation vendorInfo in (IEnumerable<ContentToContentInformation>)vendorInfoCollection)
            {
                if (vendorInfo.Vendor != null && vendorInfo.Vendor.Enabled && vendorInfo.Vendor.SiteId == this.SiteId)
                {
                    if (vendorInfo.Vendor.ParentVendorId != null)
                    {
                        Vendor vendor = this._productService.GetVendor((int)vendorInfo.Vendor.ParentVendorId);

                        if (vendor != null && vendor.Enabled && vendorCollection.FirstOrDefault(v => v.Id == vendor.Id) == null)
                        {
                            vendorCollection.Add(vendor);
                        }
                    }
                    else if (vendorCollection.FirstOrDefault(v => v.Id == vendorInfo.Vendor.Id) == null)
                    {
                        vendorCollection.Add(vendorInfo.Vendor);
                    }
                }
            }

            foreach (Vendor vendorInfo in (IEnumerable<Vendor>)vendorCollection)
            {
                if (string.IsNullOrEmpty(vendorName))
                {
                    vendorName = vendorInfo.Name;
                }
                else
                {
                    vendorName = vendorName + ", " + vendorInfo.Name;
                }
            }

            htmlWriter.WriteEncodedText(vendorName);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Loads the articles.
        /// </summary>
        private void LoadArticles()
        {
            // Builds the query, runs it, and then tries fallback queries when it returns nothing.
            this.PopulateArticleListQueryParameters(this._parameter);
            int pageSize = 0;

            // For randomized lists the page size goes to the data manager. Otherwise it stays 0
            // and paging comes from the start and end indexes.
            if (this._parameter.RandomizationEnabled)
            {
                int.TryParse(this.GetSetting("ArticleListPageSize", DefaultArticleListPageSize), out pageSize);
            }

            ListArticleInformationCollection listArticleInformationCollection = this._dataManager.GetArticleCollection(this._parameter, this._enableRandomization, pageSize);

            // When the page's fixed URL points at an article, that article is removed from the
            // results.
            if (SiteContext.Current.FixedUrl != null)
            {
                listArticleInformationCollection.Remove(listArticleInformationCollection.FirstOrDefault(articleInfo => articleInfo.Article.Id == SiteContext.Current.FixedUrl.ContentId && SiteContext.Current.FixedUrl.ContentType == ContentType.Article));
            }

            // Category hierarchy sorting can return an article more than once, so only the first
            // copy of each is kept.
            if (this._parameter.SortByCategoryHierarchy)
            {
                listArticleInformationCollection = this.GetDistinctArticleInformationList(listArticleInformationCollection);
            }

            // First fallback: a sub home query with no results is retried with the categories
            // saved before sub home narrowing.
            if (!this._hideModuleWhenEmpty && listArticleInformationCollection.Count == 0 && this._subHome != null)
            {
                // The category list is emptied and refilled in place, because the same parameter
                // object is reused for the retry.
                this._parameter.CategoryIdList.RemoveRange(0, this._parameter.CategoryIdList.Count);

                if (this._primaryCategoryIdList.Count > 0)
                {
                    this._parameter.CategoryIdList.AddRange(this._primaryCategoryIdList);
                }

                listArticleInformationCollection = this._dataManager.GetArticleCollection(this._parameter, this._enableRandomization, pageSize);
            }

            if (this._hideModuleWhenEmpty && listArticleInformationCollection.Count == 0)
            {
                this._isEmpty = true;
            }

            // Last fallback, when allowed: reset the query to the default parameters and, if that
            // still finds nothing, drop all categories and try again.
            if (!this._hideModuleWhenEmpty && listArticleInformationCollection.Count == 0 && this._loadDefaultArticlesWhenEmpty)
            {
                this.PopulateArticleListDefaultQueryParameters(this._parameter);
                listArticleInformationCollection = this._dataManager.GetArticleCollection(this._parameter, this._enableRandomization, pageSize);

                if (listArticleInformationCollection.Count == 0 && this._parameter.CategoryIdList.Count > 0)
                {
                    this._parameter.CategoryIdList.RemoveRange(0, this._parameter.CategoryIdList.Count);
                    listArticleInformationCollection = this._dataManager.GetArticleCollection(this._parameter, this._enableRandomization, pageSize);
                }
            }

            // This collection drives row rendering and the rating prefetch.
            this._articleInformationCollection = listArticleInformationCollection;

            // The total is given to both pagers. When it fits within the page size, the bottom
            // pager's index parameter is set to 1; for randomized lists the page size used here is
            // 0, so this only happens when the total is 0.
            if (listArticleInformationCollection.TotalCount.HasValue)
            {
                this.PagerArticleList.TotalRecords = listArticleInformationCollection.TotalCount.Value;
                this.PagerArticleListTop.TotalRecords = listArticleInformationCollection.TotalCount.Value;

                int value = 0;

                if (!this._parameter.RandomizationEnabled)
                {
                    value = int.Parse(this.GetSetting("ArticleListPageSize", DefaultArticleListPageSize), CultureInfo.InvariantCulture);
                }

                if (listArticleInformationCollection.TotalCount.Value <= value)
                {
                    this.PagerArticleList.PageIndexParameter = "1";
                }
            }

            // Custom properties and, when the Author item is configured, author information are
            // fetched once for all listed articles and then looked up per row.
            this._articleCustomPropertyCollection = this._dataManager.GetArticleCustomProperties(ArticleListSettingsHelper.GetArticleIdString(listArticleInformationCollection), this._articleListDisplaySetting);

            if (this.IsDisplayItem(ArticleListDisplaySetting.Author))
            {
                this._authorInformationCollection = this._dataManager.GetAuthorInformation(ArticleListSettingsHelper.GetArticleIdString(listArticleInformationCollection));
            }
        }

        /// <summary>
        /// Populates the article list default query parameters.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void PopulateArticleListDefaultQueryParameters(ArticleListQueryParameter parameter)
        {
            // Clears the id lists, leaving only the sub home categories if any, and keeps the
            // sort, maximum and site. The unfiltered clone is taken again before the drop-down
            // filters are reapplied.
            parameter.ArticleIdList.RemoveRange(0, parameter.ArticleIdList.Count);
            parameter.ArticleTypeIds.RemoveRange(0, parameter.ArticleTypeIds.Count);
            parameter.CategoryIdList.RemoveRange(0, parameter.CategoryIdList.Count);
            parameter.SearchOptionIdList.RemoveRange(0, parameter.SearchOptionIdList.Count);

            if (this._subHomeCategoryIds != null)
            {
                parameter.CategoryIdList.AddRange(this._subHomeCategoryIds);
            }

            parameter.CustomFilterParameterId.RemoveRange(0, parameter.CustomFilterParameterId.Count);
            parameter.CustomFilterParameterValues.RemoveRange(0, parameter.CustomFilterParameterValues.Count);
            parameter.ManualArticleIds.RemoveRange(0, parameter.ManualArticleIds.Count);
            parameter.MaxNumberOfArticles = this._maxArticles;
            parameter.ProductIdList.RemoveRange(0, parameter.ProductIdList.Count);
            parameter.SiteId = this.SiteId;
            parameter.SortBy = this._articleSortBy;
            parameter.VendorIdList.RemoveRange(0, parameter.VendorIdList.Count);
            parameter.AuthorIds.RemoveRange(0, parameter.AuthorIds.Count);
            this._parameterWithoutFilter = parameter.Clone();

            /*Set Filter Values*/
            this.SetFilterValues(parameter);
        }

        /// <summary>
        /// Populate the article list query parameters.
        /// </summary>
        /// <param name="parameter">Query parameter.</param>
        private void PopulateArticleListQueryParameters(ArticleListQueryParameter parameter)
        {
            // Row numbers come from the pager, which InitializePager configured first.
            int startingRowNumber = this.PagerArticleList.StartingRowNumber;
            int endingRowNumber = this.PagerArticleList.EndingRowNumber;

            parameter.ArticleIdList.AddRange(this._articleIds);
            parameter.ArticleTypeIds.AddRange(this._articleTypeIds);
            parameter.CrossSiteArticleTypeIds.AddRange(this._crossSiteArticleTypeIds);
            parameter.CategoryIdList.AddRange(this._categoryIds);
            parameter.MaxNumberOfArticles = this._maxArticles;
            parameter.MaxNumberOfArticlesToRandomized = this._maxArticlesToRandomized;
            parameter.RelevancyDistance = this._relevancyDistance;
            parameter.SearchOptionIdList.AddRange(this._searchOptionIds);
            parameter.RecentArticlesFrom = this._recentArticlesFrom;
            parameter.DisplayRecentArticles = this._displayRecentArticles;

            // A non-numeric sort key counts as 0, which selects neither special sort.
            int sortByValue;
            if (!int.TryParse(this._articleSortBy, out sortByValue))
            {
                sortByValue = 0;
            }

            switch (sortByValue)
            {
                case (int)ArticleSortingCriteria.ByCategoryHierarchy:
                    {
                        parameter.SortByCategoryHierarchy = true;
                    }

                    break;

                case (int)ArticleSortingCriteria.BySearchOptionCount:
                    {
                        parameter.SortBySearchOptionCount = true;
                    }

                    break;
            }

            // Paged lists use the pager window. Randomized lists use the randomization maximum,
            // then the article maximum, and with neither the module is marked empty.
            if (!this._enableRandomization)
            {
                parameter.StartIndex = startingRowNumber;
                parameter.EndIndex = endingRowNumber;
            }
            else
            {
                if (parameter.MaxNumberOfArticlesToRandomized != null)
                {
                    parameter.EndIndex = parameter.MaxNumberOfArticlesToRandomized.Value;
                }
                else if (parameter.MaxNumberOfArticles != null)
                {
                    parameter.EndIndex = parameter.MaxNumberOfArticles.Value;
                }
                else
                {
                    this._isEmpty = true;
                }
            }

            parameter.HideModuleWhenEmpty = this._hideModuleWhenEmpty;
            parameter.AuthorIds.AddRange(this._authorIds);

            if (!string.IsNullOrEmpty(this._articleListAutoFilter))
            {
                parameter.AutoFilteringEnabled = true;
            }

            // Except with hierarchy sorting, every configured category is added again together
            // with its parent categories, so articles on ancestor categories match too. For
            // example, category 12 under 4 under 1 adds 12, 4 and 1.
            if (!parameter.SortByCategoryHierarchy)
            {
                foreach (int item in this._categoryIds)
                {
                    List<int> categoryList = new List<int>();
                    categoryList.Add(item);
                    foreach (var category in this._categoryService.GetParentsHierarchy(item))
                    {
                        categoryList.Add(category.Id);
                    }

                    parameter.CategoryIdList.AddRange(categoryList);
                }
            }

            // Sub home filtering keeps only the query categories inside the sub home: its own
            // category plus its children unless parent-only is set. With sub home 10 and children
            // 11 and 12, query categories 12 and 5 leave 12, while 5 alone gives 11, 12 and 10.
            if (this._subHome != null && this._enableSubHomeFiltering)
            {
                parameter.SubhomeFilteringEnabled = true;
                // Saved for the retry in LoadArticles.
                this._primaryCategoryIdList.AddRange(parameter.CategoryIdList);
                List<int> commonCategoryList = new List<int>();
                this._subHomeCategoryIds = new List<int>();

                if (!this._displaySubhomeParentOnly)
                {
                    // Get Category For SubHome.
                    foreach (Category childCategories in this._categoryService.GetChildCategoryHierarchy(this._subHome.CategoryId))
                    {
                        this._subHomeCategoryIds.Add(childCategories.Id);
                    }
                }

                this._subHomeCategoryIds.Add(this._subHome.CategoryId);

                commonCategoryList = this._subHomeCategoryIds.Intersect(parameter.CategoryIdList).ToList();
                parameter.CategoryIdList.RemoveRange(0, parameter.CategoryIdList.Count);

                if (commonCategoryList.Count <= 0)
                {
                    parameter.CategoryIdList.AddRange(this._subHomeCategoryIds);
                }
                else
                {
                    parameter.CategoryIdList.AddRange(commonCategoryList);
                }
            }

            // Default custom filter ids and values from settings. SetFilterValues replaces them
            // when a visitor picks a value.
            if (this._defaultCustomFilterParameterIds.Count > 0)
            {
                foreach (int defaultCustomPropertyId in this._defaultCustomFilterParameterIds)
                {
                    parameter.CustomFilterParameterId.Add(defaultCustomPropertyId);
                }
            }

            parameter.CustomFilterParameterValues.AddRange(this._defaultCustomFilterParameterValues);

            parameter.FeaturedLevel = this._featuredLevel;

            if (!string.IsNullOrEmpty(this._groupBy) && this._groupBy != "-1")
            {
                parameter.GroupBy.AddRange(ArticleListSettingsHelper.GetCustomPropertyIdList(this._groupBy));
            }

            parameter.ManualArticleIds.AddRange(this._manualArticleIds);
            parameter.ProductIdList.AddRange(this._productIds);
            parameter.SiteId = this.SiteId;
            parameter.SortBy = this._articleSortBy;
            parameter.VendorIdList.AddRange(this._vendorIds);
            // Enabled child vendors of each configured vendor are added, so their articles match
            // too.
            this.PopulateChildVendors(parameter, this._vendorIds);

            parameter.SortByOrder = this._articleSortOrder;
            parameter.GroupByOrder = this._articleGroupSortOrder;
            parameter.FilterByTags = this._filterByTags;
            parameter.FilterBySite = this._filterBySite;
            parameter.FilteringTags = this._filteringTags;
            parameter.DatePublished = this._datePublished;
            parameter.SearchOptionIdList.AddRange(this._searchOptionIds);

            // Or filtering is on only when the automatic filter type equals Or. Custom filters use
            // And when their type is anything other than Or.
            if (this._automaticFilterType == AutomaticFilterType)
            {
                parameter.OrFilterEnabled = true;
            }

            if (this._customFilterType != CustomFilterType)
            {
                parameter.CustomFilterAndFilterEnabled = true;
            }

            // The clone is taken before visitor filters are applied, so drop-down options and
            // counts ignore the current selection.
            this._parameterWithoutFilter = parameter.Clone();

            /*Set Filter Values*/
            this.SetFilterValues(parameter);
        }

        /// <summary>
        /// Sets the filter values.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void SetFilterValues(ArticleListQueryParameter parameter)
        {
            // Each key's ids are sorted and joined with underscores to form this module's cpf_
            // parameter name; module 7 with ids 42 and 5 gives cpf_7_5_42.
            if (!string.IsNullOrEmpty(this._customFilterParameters))
            {
                var filterByCustomProperty = ArticleListSettingsHelper.GetSettingValues(this._customFilterParameters, null);
                bool clearLstCollection = false;

                foreach (string key in filterByCustomProperty.Keys)
                {
                    List<int> customPropertyIds = ArticleListSettingsHelper.GetCustomPropertyIdList(key);

                    // sorting Id
                    customPropertyIds.Sort();
                    var customPropertyIdString = customPropertyIds.GetCommaSeparatedString().Replace(',', '_');
                    string parameterName = "cpf_" + this.ModuleInstanceId + "_" + customPropertyIdString;

                    // The first real selection clears the default custom filters once. Each
                    // selection then adds all of its ids and one value, and the placeholder -1 is
                    // ignored.
                    if (!string.IsNullOrEmpty(this.Request.QueryString[parameterName]) && customPropertyIds.Count > 0)
                    {
                        string customProperty = this.Request.QueryString[parameterName];

                        if (customProperty != "-1")
                        {
                            if (!clearLstCollection)
                            {
                                parameter.CustomFilterParameterValues.RemoveRange(0, parameter.CustomFilterParameterValues.Count);
                                parameter.CustomFilterParameterId.RemoveRange(0, parameter.CustomFilterParameterId.Count);
                                clearLstCollection = true;
                            }

                            foreach (int customPropertyId in customPropertyIds)
                            {
                                parameter.CustomFilterParameterId.Add(customPropertyId);
                            }

                            parameter.CustomFilterParameterValues.Add(customProperty);
                        }
                    }
                }
            }

            // The chosen category and vendor narrow only the filtered query. The vendor filter
            // also brings in that vendor's enabled child vendors.
            if (this._filterCategoryId > 0)
            {
                parameter.FilterCategoryId = this._filterCategoryId;
            }

            if (this._filterVendorId > 0)
            {
                parameter.FilterChildVendorIdList.Clear();

                foreach (Vendor vendor in (IEnumerable<Vendor>)this._productService.GetChildVendorsByParentVendorId(this.SiteId, this._filterVendorId))
                {
                    if (vendor.Enabled)
                    {
                        parameter.FilterChildVendorIdList.Add(vendor.Id);
                    }
                }

                parameter.FilterVendorId = this._filterVendorId;
            }

            if (SiteContext.Current.CurrentUser.Location != null)
            {
                parameter.GeoLocation = SiteContext.Current.CurrentUser.Location;
            }
        }

        /// <summary>
        /// Load the article by the product and article type id.
        /// </summary>
        private void LoadArticlesByProductAndArticleType()
        {
            // atid and pid default to 0 when absent, and products are the content type queried.
            // Results are appended without grouping, and no fallback query is tried.
            int articleTypeId = 0;
            int productId = 0;

            if (!string.IsNullOrEmpty(this.Request.QueryString["atid"]))
            {
                articleTypeId = int.Parse(this.Request.QueryString["atid"], CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(this.Request.QueryString["pid"]))
            {
                productId = int.Parse(this.Request.QueryString["pid"], CultureInfo.InvariantCulture);
            }

            IEnumerable<ListArticleInformation> articleInformationCollection =
                this._dataManager.GetArticles(articleTypeId, Convert.ToInt32(ContentType.Product, CultureInfo.InvariantCulture), productId)
                    .Select(article => new ListArticleInformation
                    {
                        Article = article,
                        GroupName = null
                    });

            this._articleInformationCollection.AddRange(articleInformationCollection);

            if (this._hideModuleWhenEmpty && this._articleInformationCollection.Count == 0)
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// Sets the css class for the active article.
        /// </summary>
        /// <param name="cssClassSpecification">Css class specification.</param>
        /// <param name="articleId">Article id.</param>
        private void SetActiveCssClass(ref string cssClassSpecification, int articleId)
        {
            // Only the selected article's row gets active. With no selection the id is 0.
            if (this._selectedArticleId == articleId)
            {
                cssClassSpecification = cssClassSpecification + " active";
            }
        }

        /// <summary>
        /// Renders the video length.
        /// </summary>
        /// <param name="htmlWriter">The style writer.</param>
        /// <param name="article">Article Id.</param>
        private void RenderVideoLength(HtmlTextWriter htmlWriter, Article article)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "videoLength");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The video length text comes from the article service and is written encoded.
            htmlWriter.WriteEncodedText(this._articleService.GetVideoLength(article.Id));
            htmlWriter.RenderEndTag();
        }

        #region IBreadCrumbProvider Members

        /// <summary>
        /// This method implements the method in IBreadCrumbProvider interface.
        /// </summary>
        /// <returns>Breadcrumb object.</returns>
        public Breadcrumb GetBreadcrumb()
        {
            // Names the current page but asks for it not to be shown at the end of the trail.
            this._breadCrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return this._breadCrumb;
        }

        #endregion

        /// <summary>
        /// Displays the article sorting.
        /// </summary>
        private void RenderArticleSortingLinks()
        {
            // One link per configured sorting key, with the key's display text as its label.
            NameValueCollection sortingParameters = ArticleListSettingsHelper.GetArticleListSortingSettings(this.GetSetting("ArticleListSortingParameters", string.Empty));
            string currentSortParameter = this.Request.QueryString[this.GetModuleSortParameterName()];
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListSortingLinks");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (string key in sortingParameters.AllKeys)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                string parameterValue = key;

                // The active key's link flips the current order. Links for the other keys always
                // start ascending.
                if (!string.IsNullOrEmpty(this._articleSortBy) && this._articleSortBy == key)
                {
                    if (this._articleSortOrder == SortOrder.Ascending)
                    {
                        parameterValue = ArticleListSettingsHelper.GetSortingParameterWithSortOrder(key, SortOrder.Descending);
                    }
                    else
                    {
                        parameterValue = ArticleListSettingsHelper.GetSortingParameterWithSortOrder(key, SortOrder.Ascending);
                    }
                }
                else
                {
                    parameterValue = ArticleListSettingsHelper.GetSortingParameterWithSortOrder(key, SortOrder.Ascending);
                }

                // The link replaces this module's current sort value, or adds one, and resets this
                // module's page index to 1.
                string url = ArticleList.GetUrl(this.GetModuleSortParameterName(), parameterValue, currentSortParameter);
                url = this.SetPageNumber(url, 1);

                string articleLinkDisplayClass = "articleListSortingLink";

                // The active link gets active plus ascending or descending, for styling.
                if (!string.IsNullOrEmpty(this._articleSortBy) && this._articleSortBy == key)
                {
                    articleLinkDisplayClass += " active";

                    if (this._articleSortOrder == SortOrder.Ascending)
                    {
                        articleLinkDisplayClass += " ascending";
                    }
                    else
                    {
                        articleLinkDisplayClass += " descending";
                    }
                }

                ArticleList.WriteLink(htmlWriter, articleLinkDisplayClass, url, "Sort by " + sortingParameters[key], sortingParameters[key], true, null, false);
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
            this.divArticleSorting.Controls.Add(new LiteralControl(stringWriter.ToString()));
        }

        /// <summary>
        /// Renders the custom property.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="customPropertyKey">The custom property key.</param>
        /// <param name="articleId">The article id.</param>
        private void RenderCustomProperty(HtmlTextWriter htmlWriter, string customPropertyKey, int articleId)
        {
            string customPropertyText = string.Empty, customPropertyName = string.Empty;
            ArticleCustomProperty customProperty = null;

            // A key may list several property ids. The first one that has a value for this article
            // wins.
            foreach (int customPropertyId in ArticleListSettingsHelper.GetCustomPropertyIdList(customPropertyKey))
            {
                ArticleCustomProperty articleCustomProperty = this._articleCustomPropertyCollection.FirstOrDefault(acp => acp.ArticleId == articleId && acp.CustomPropertyId == customPropertyId);

                if (articleCustomProperty != null)
                {
                    customProperty = articleCustomProperty;
                    break;
                }
            }

            customPropertyName = string.Empty;

            // Populate Custom Properties
            if (customProperty != null)
            {
                DateTime customPropertyValue;

                // Values that parse as dates get special handling. A Start Date paired with an End
                // Date renders as one range, and the End Date that follows is then skipped.
                if (DateTime.TryParse(customProperty.CustomPropertyValue, out customPropertyValue))
                {
                    CustomProperty processingData = _articleService.GetCustomProperty(customProperty.CustomPropertyId);

                    // For a start date, the article's properties are searched for an end date. A
                    // parsable end date gives a range from ConvertDateFormat and sets
                    // _dateRendered; otherwise the start date uses the long date pattern.
                    if (processingData.PropertyName == StartDateFormat1 || processingData.PropertyName == StartDateFormat2)
                    {
                        foreach (ArticleCustomProperty ac in this._articleCustomPropertyCollection.Where(a => a.ArticleId == articleId))
                        {
                            CustomProperty articleCustomProperty = _articleService.GetCustomProperty(ac.CustomPropertyId);

                            if (articleCustomProperty.PropertyName == EndDateFormat1 || articleCustomProperty.PropertyName == EndDateFormat2)
                            {
                                DateTime articleCustomPropertyValue;
                                if (DateTime.TryParse(ac.CustomPropertyValue, out articleCustomPropertyValue))
                                {
                                    customPropertyText = _articleService.ConvertDateFormat(customPropertyValue, articleCustomPropertyValue);
                                    this._dateRendered = true;
                                    break;
                                }
                            }

                            if (!this._dateRendered)
                            {
                                customPropertyText = customPropertyValue.ToString("D", DateTimeFormatInfo.CurrentInfo);
                            }
                        }
                    }
                    else
                    {
                        // An end date after a rendered range writes nothing, not even its div, and
                        // resets the flag. This relies on the start date's key coming before the
                        // end date's key in the display settings.
                        if (processingData.PropertyName == EndDateFormat1 || processingData.PropertyName == EndDateFormat2)
                        {
                            if (this._dateRendered)
                            {
                                this._dateRendered = false;
                                return;
                            }
                        }

                        customPropertyText = customPropertyValue.ToString("D", DateTimeFormatInfo.CurrentInfo);
                    }
                }
                else
                {
                    // Non-date values are written as they are, encoded below.
                    customPropertyText = customProperty.CustomPropertyValue;
                }

                CustomProperty currentCustomProperty = this._articleService.GetCustomProperty(customProperty.CustomPropertyId);
                // The CSS class is the property name in title case with spaces removed, so event
                // location becomes EventLocation.
                customPropertyName = new System.Globalization.CultureInfo("en-US", false).TextInfo.ToTitleCase(currentCustomProperty.PropertyName).Replace(" ", string.Empty);
            }

            // With no value, the div is still written, with an empty class and no text.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, customPropertyName);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteEncodedText(customPropertyText);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Sets the page number for display.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <returns>The URL.</returns>
        private string SetPageNumber(string url, int pageNumber)
        {
            // The page index is replaced only when the current query already holds this module's
            // parameter; alpi_7=3 becomes alpi_7=1. Otherwise the URL is returned as given.
            string moduleParameterName = this.GetModulePageParameterName();
            string currentPageValue = this.Request.QueryString[moduleParameterName];

            if (!string.IsNullOrEmpty(currentPageValue))
            {
                string oldParameter = moduleParameterName + "=" + currentPageValue;
                string newParameter = moduleParameterName + "=" + pageNumber.ToString(CultureInfo.InvariantCulture);
                url = url.Replace(oldParameter, newParameter);
            }

            return url;
        }

        /// <summary>
        /// Gets the name of the module page parameter.
        /// </summary>
        /// <returns>Parameter Name.</returns>
        private string GetModulePageParameterName()
        {
            // Suffixing the module instance id keeps each list's page index separate when several
            // lists share a page.
            return "alpi_" + this.ModuleInstanceId;
        }

        /// <summary>
        /// Gets the module page id.
        /// </summary>
        /// <returns>Id of Module Page.</returns>
        private int GetModulePageId()
        {
            // Returns -1 when the value is absent or not a number. PopulateArticleUrl passes only
            // values above 0.
            string currentPageValue = this.Request.QueryString[this.GetModulePageParameterName()];
            int pageId = 0;

            if (!int.TryParse(currentPageValue, out pageId))
            {
                pageId = -1;
            }

            return pageId;
        }

        /// <summary>
        /// Gets the name of the module filter parameter.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="customPropertyId">The custom property id.</param>
        /// <returns>Name of Filter Parameter.</returns>
        private string GetModuleFilterParameterName(FilterParameterType type, int? customPropertyId)
        {
            // Category filters read afcid_ and vendor filters afvid_, each followed by the module
            // id. The custom form also appends the property id and reads its Value, so it needs a
            // non-null id.
            string parameterName = string.Empty;

            switch (type)
            {
                case FilterParameterType.Category:
                    parameterName = "afcid_" + this.ModuleInstanceId;
                    break;

                case FilterParameterType.Vendor:
                    parameterName = "afvid_" + this.ModuleInstanceId;
                    break;

                case FilterParameterType.Custom:
                    parameterName = "afvid_" + this.ModuleInstanceId + "_" + customPropertyId.Value.ToString();
                    break;
            }

            return parameterName;
        }

        /// <summary>
        /// Gets the filter parameter value.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="customPropertyId">The custom property id.</param>
        /// <returns>Parameter Value.</returns>
        private string GetFilterParameterValue(FilterParameterType type, int? customPropertyId)
        {
            string value = null;

            // Returns null for absent or empty values, so callers test with IsNullOrEmpty.
            if (!string.IsNullOrEmpty(this.Request.QueryString[this.GetModuleFilterParameterName(type, customPropertyId)]))
            {
                value = this.Request.QueryString[this.GetModuleFilterParameterName(type, customPropertyId)];
            }

            return value;
        }

        /// <summary>
        /// Gets the name of the module sort parameter.
        /// </summary>
        /// <returns>Parameter name.</returns>
        private string GetModuleSortParameterName()
        {
            // This module's sort parameter, read in OnInit and written by the sorting links.
            return "lsb_" + this.ModuleInstanceId;
        }

        /// <summary>
        /// Initializes the pager.
        /// </summary>
        private void InitializePager()
        {
            // Randomized lists get a page size of 0. Both pagers share this module's page index
            // parameter and differ only in whether they are visible.
            int pageSize = 0;

            if (!this._parameter.RandomizationEnabled)
            {
                pageSize = int.Parse(this.GetSetting("ArticleListPageSize", DefaultArticleListPageSize), CultureInfo.InvariantCulture);
            }

            this.PagerArticleList.Visible = this._displayPaging;
            this.PagerArticleList.RecordsPerPage = pageSize;
            this.PagerArticleList.PageIndexParameter = this.GetModulePageParameterName();

            this.PagerArticleListTop.Visible = this._displayPagingOnTop;
            this.PagerArticleListTop.RecordsPerPage = pageSize;
            this.PagerArticleListTop.PageIndexParameter = this.GetModulePageParameterName();
        }

        /// <summary>
        /// Gets the article title.
        /// </summary>
        /// <param name="articleInformation">Article information.</param>
        /// <returns>Article Title.</returns>
        private string GetArticleTitle(ListArticleInformation articleInformation)
        {
            string articleTitle = string.Empty;

            // The short title is used only when the setting is on and the short title is not blank
            // after trimming.
            if (this._displayShortTitle && !string.IsNullOrEmpty(articleInformation.Article.ShortTitle.Trim()))
            {
                articleTitle = articleInformation.Article.ShortTitle;
            }
            else
            {
                articleTitle = articleInformation.Article.Title;
            }

            return articleTitle;
        }

        /// <summary>
        /// Gets the custom property filter links.
        /// </summary>
        /// <param name="customPropertyId">The custom property id.</param>
        /// <param name="customPropertyValues">The custom property values.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="currentValue">The current value.</param>
        /// <returns>Parameter values.</returns>
        private string GetCustomPropertyFilterLinks(int customPropertyId, List<string> customPropertyValues, string parameterName, string currentValue)
        {
            // Builds a Show All link and a hidden div holding one link per value. Each link points
            // to the current URL with the parameter set to that value.
            string parameterKeys = this.ModuleInstanceId + "_" + customPropertyId.ToString();
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterLinks");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Show All
            string showAllLinkId = "lnkShowAll_" + parameterKeys;
            string showAllLinkCssClass = "lnkShowAll_" + this.ModuleInstanceId;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, showAllLinkId);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, showAllLinkCssClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("Show All");
            htmlWriter.RenderEndTag();

            string linkListDivId = "divLinks_" + parameterKeys;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, linkListDivId);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "customPropertyLinkList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            foreach (string customPropertyValue in customPropertyValues)
            {
                string url = GetUrl(parameterName, customPropertyValue, currentValue);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ArticleFilterLink");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.WriteEncodedText(customPropertyValue);
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Sets the default custom filter parameter.
        /// </summary>
        private void SetDefaultCustomFilterParameter()
        {
            // The setting splits into an id part and a values part, and in the values [spd] also
            // separates entries. Values are trimmed and lower-cased, so Red[spd] Blue gives red
            // and blue.
            string articleListCustomFilterByCustomPropertyValues = this.GetSetting("ArticleListCustomFilterByParameterValue");

            if (!string.IsNullOrEmpty(articleListCustomFilterByCustomPropertyValues))
            {
                string[] customValues = ArticleListSettingsHelper.GetDefaultFilterByCustomProperty(articleListCustomFilterByCustomPropertyValues);
                this._defaultCustomFilterParameterIds = ArticleListSettingsHelper.GetCustomPropertyIdList(customValues[0]);
                string delimiterString = "|";
                string[] customPropertyValues = customValues[1].Replace("[spd]", delimiterString).Split('|');

                foreach (string value in customPropertyValues)
                {
                    this._defaultCustomFilterParameterValues.Add(value.Trim().ToLower(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Gets the display title of the article.
        /// </summary>
        /// <param name="title">Article title.</param>
        /// <returns>Truncated title.</returns>
        private string GetArticleDisplayTitle(string title)
        {
            // Example: with a length of 40, a 60-character title is cut by TruncateHtml, which
            // keeps markup, and gets three dots. A length of 0 or an invalid setting keeps the
            // whole title.
            string truncateString = this.GetSetting("ArticleListArticleTitleTruncateLength", string.Empty);
            int truncateLength = 0;

            int.TryParse(truncateString, out truncateLength);

            if (truncateLength > 0 && title.Length > truncateLength)
            {
                title = HtmlHelper.TruncateHtml(title, truncateLength, string.Empty);
                title += "...";
            }

            return title;
        }

        /// <summary>
        /// Gets the video resource.
        /// </summary>
        /// <param name="articleId">Article id.</param>
        /// <returns>Article video resource.</returns>
        private VideoResource GetVideoResource(int articleId)
        {
            VideoResource resource = null;
            // Only the article's first video resource is used. Null is returned when there is
            // none.
            ArticleResource articleResource = this._articleService.GetArticleResources(articleId, ResourceType.Video).FirstOrDefault();

            if (articleResource != null)
            {
                ArticleResourceAttributeCollection resourceAttributes = this._articleService.GetArticleResourceAttributes(articleResource);
                resource = ArticleService.GetVideoResource(articleResource, resourceAttributes);
            }

            return resource;
        }

        /// <summary>
        /// Gets the video thumb image.
        /// </summary>
        /// <param name="article">Article data.</param>
        /// <param name="customThumbnailImageSize">Custom thumbnail image size.</param>
        /// <param name="thumbnailImageSize">Thumbnail image size.</param>
        /// <returns>Thumb image.</returns>
        private string GetVideoThumbImage(Article article, string customThumbnailImageSize, int thumbnailImageSize)
        {
            string resourceImage = string.Empty;
            VideoResource resource = this.GetVideoResource(article.Id);

            // Sized like image thumbnails, with the custom size first, and never autoplays. An
            // empty string is returned when the article has no video.
            if (resource != null)
            {
                Size size;

                if (!string.IsNullOrEmpty(customThumbnailImageSize))
                {
                    size = this._mediaService.GetCustomThumbImageSize(customThumbnailImageSize);
                }
                else
                {
                    size = this._mediaService.GetImageDimensions((ThumbImagesSize)thumbnailImageSize);
                }

                resource.Width = size.Width.ToString(CultureInfo.InvariantCulture);
                resource.Height = size.Height.ToString(CultureInfo.InvariantCulture);
                resource.IsAutoPlay = false;

                resourceImage = RenderingEngine.GetRenderedVideo(article.Id, resource, article.SiteId, false, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title, this._brightcoveVideoPlayerId);
            }

            return resourceImage;
        }

        /// <summary>
        /// Gets the default video id.
        /// </summary>
        /// <param name="articleId">The article id.</param>
        /// <returns>Video Id.</returns>
        private string GetDefaultVideoId(int articleId)
        {
            // Empty string when the article has no video resource.
            VideoResource resource = this.GetVideoResource(articleId);

            if (resource != null)
            {
                return resource.VideoId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Article information list.
        /// </summary>
        /// <param name="articleInformation">Article Information.</param>
        /// <returns>Article Information Collection.</returns>
        public ListArticleInformationCollection GetDistinctArticleInformationList(ListArticleInformationCollection articleInformation)
        {
            // Keeps the first copy of each article, in order. TotalCount is copied from the input.
            ListArticleInformationCollection articleInformationCollection = new ListArticleInformationCollection();

            foreach (ListArticleInformation articleInfo in (IEnumerable<ListArticleInformation>)articleInformation)
            {
                if (articleInformationCollection.FirstOrDefault(a => a.Article.Id == articleInfo.Article.Id) == null)
                {
                    articleInformationCollection.Add(articleInfo);
                }
            }

            articleInformationCollection.TotalCount = articleInformation.TotalCount;
            return articleInformationCollection;
        }

        /// <summary>
        /// Populates the search option.
        /// </summary>
        private void PopulateSearchOption()
        {
            // Adds the integer ids from asoids. Unlike soids, repeated ids are not removed.
            if (!string.IsNullOrEmpty(this.Request.QueryString["asoids"]))
            {
                string[] searchOptionIds = this.Request.QueryString["asoids"].Split(',');
                int searchOptionId = 0;

                for (int i = 0; i < searchOptionIds.Count(); i++)
                {
                    if (int.TryParse(searchOptionIds[i], out searchOptionId))
                    {
                        this._searchOptionIds.Add(searchOptionId);
                    }
                }
            }
        }

        private void PopulateChildVendors(ArticleListQueryParameter parameter, List<int> parentVendorIds)
        {
            // Disabled child vendors are left out. The parent ids themselves were already added by
            // the caller.
            foreach (int parentVendorId in parentVendorIds)
            {
                foreach (Vendor vendor in (IEnumerable<Vendor>)this._productService.GetChildVendorsByParentVendorId(this.SiteId, parentVendorId))
                {
                    if (vendor.Enabled)
                    {
                        parameter.VendorIdList.Add(vendor.Id);
                    }
                }
            }
        }

        #region IWebAnalyticsProvider Members

        /// <summary>
        /// Get the web analytics object.
        /// </summary>
        /// <returns>The web analytics object.</returns>
        public WebAnalytics GetWebAnalytics()
        {
            // Filled in DisplayArticleList during Init. It stays empty when no click-through
            // articles were recorded.
            return this._webAnalytics;
        }

        #endregion

        /// <summary>
        /// Category filter.
        /// </summary>
        private void PopulateCategoryFilter()
        {
            // Options read Name(count) with the category id as value, counted over the unfiltered
            // query. -1 is the placeholder.
            this.ddlCategory.Items.Clear();
            this.ddlCategory.Items.Add(new ListItem("Select Category", "-1"));

            foreach (var item in this._contentService.GetContentArticleCountCollectionForArticleList(ContentType.Category, null, this._parameterWithoutFilter))
            {
                var Listitem = new ListItem(item.ContentName + "(" + item.ArticleCount.ToString(CultureInfo.InvariantCulture) + ")", item.ContentId.ToString(CultureInfo.InvariantCulture));
                this.ddlCategory.Items.Add(Listitem);
            }
        }

        /// <summary>
        /// Vendor filter.
        /// </summary>
        private void PopulateVendorFilter()
        {
            this.ddlVendors.Items.Clear();
            // The placeholder uses the site's vendor association name when one is set, and Vendor
            // otherwise.
            SiteParameter param1 =
                    ServiceFactory.CreateService<SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.VendorAssociationName);

            if (param1 != null && !string.IsNullOrEmpty(param1.ParameterValue))
            {
                this.ddlVendors.Items.Add(new ListItem("Select " + param1.ParameterValue, "-1"));
            }
            else
            {
                this.ddlVendors.Items.Add(new ListItem("Select Vendor", "-1"));
            }

            var vendorArticleCounts = this._contentService.GetContentArticleCountCollectionForArticleList(ContentType.Brand, this.SiteId, this._parameterWithoutFilter);
            ContentArticleCountCollection filteredVendorArticleCounts = new ContentArticleCountCollection();

            // Disabled vendors are dropped, and repeated entries for one vendor are merged by
            // adding their counts, so 3 and 4 become one option showing 7. The merge changes the
            // count on the first entry object itself.
            foreach (ContentArticleCount vendorArticleCount in vendorArticleCounts)
            {
                if (this._productService.GetVendor(vendorArticleCount.ContentId).Enabled)
                {
                    ContentArticleCount filteredVendorArticleCount = filteredVendorArticleCounts.FirstOrDefault(c => c.ContentId == vendorArticleCount.ContentId);

                    if (filteredVendorArticleCount != null)
                    {
                        filteredVendorArticleCount.ArticleCount += vendorArticleCount.ArticleCount;
                    }
                    else
                    {
                        filteredVendorArticleCounts.Add(vendorArticleCount);
                    }
                }
            }

            foreach (ContentArticleCount filteredVendorArticleCount in filteredVendorArticleCounts)
            {
                var Listitem = new ListItem(filteredVendorArticleCount.ContentName + "(" + filteredVendorArticleCount.ArticleCount.ToString(CultureInfo.InvariantCulture) + ")", filteredVendorArticleCount.ContentId.ToString(CultureInfo.InvariantCulture));
                this.ddlVendors.Items.Add(Listitem);
            }
        }

        /// <summary>
        /// Gets the first video article id.
        /// </summary>
        /// <returns>The video article id.</returns>
        public int GetFirstVideoArticleId()
        {
            int articleId = 0;

            // Returns 0 unless first-video autoplay is on and the list has articles.
            if (this.GetBooleanSetting("AutoplayFirstVideo", false) && this._articleInformationCollection.Any())
            {
                articleId = this._articleInformationCollection.FirstOrDefault().Article.Id;
            }

            return articleId;
        }

        /// <summary>
        /// Gets the view more link.
        /// </summary>
        /// <returns>View more link.</returns>
        private string GetViewMoreLink()
        {
            string viewMoreLink = this.GetSetting("ArticleListViewMoreLink", string.Empty);

            // With filter parameters on and a current category, catid is appended after a question
            // mark, so a configured value X becomes X?catid=12 for category 12.
            if (this.GetBooleanSetting("ViewMoreFilterParameters", false) && !string.IsNullOrEmpty(viewMoreLink) && this.Category != null)
            {
                viewMoreLink = viewMoreLink + "?catid=" + this.Category.Id;
            }

            return viewMoreLink;
        }
    }
}
