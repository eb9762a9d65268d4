/*
 * Renders one article as a page module. The flow first works out which article to show, trying in
 * order the auto-play site property, the query string, a category or sub-home default, a vendor
 * parameter, and finally the page's article type. It then loads the article and copies
 * article-type parameters into the flag fields. Next it builds section markup, resource controls,
 * and rating and comment controls into divArticleModule. OnLoad runs this sequence, then adds Open
 * Graph tags, the associated product list and a page-view entry; OnPreRender registers the scroll
 * and click-through scripts and sets the page title. A page may hold one primary instance and
 * several secondary ones: secondaries show only the template sections listed in
 * ArticleDetailAssociatedSections, and the primary skips those sections. The breadcrumb, analytics
 * and metadata providers read the state that loading leaves in _article and the flag fields. The
 * advertisement provider works out the article id again by itself.
 */
namespace ObmeMex.Modules.Articles
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using VerticalPlatform.Core.Data;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Data.Entities.Settings;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.Dto.Articles;
    using VerticalPlatform.Core.Web.Providers;
    using VerticalPlatform.Core.Web.UI;
    using VerticalPlatform.Core.Web.UI.Articles;
    using VerticalPlatform.Core.Web.UI.Articles.Parameters;
    using MelraDex.Web;
    using MelraDex.Web.Providers;
    using MelraDex.Web.UI;
    using Article = VerticalPlatform.Core.Data.Entities.Article;

    /// <summary>
    /// Implements the breadcrumb, advertisement, web analytics and content metadata provider
    /// interfaces, so the hosting page can query the module for each of these after or alongside
    /// the normal control life cycle.
    /// </summary>
    public class ArticleDetail : ModuleBase, IBreadcrumbProvider, IAdvertisementProvider, IWebAnalyticsProvider, IContentMetadataProvider
    {
        /// <summary>
        /// Prefix joined with a section id to form the element id that the scroll script targets,
        /// so asid=15 scrolls to "section15".
        /// </summary>
        private const string SectionCssClass = "section";
        private const string SectionPopupCssClass = "jqmWindow";
        private const char CommaSeperater = ',';

        /// <summary>
        /// The value -1 is the only one OnLoad treats as "no article". The category and sub-home
        /// branches can overwrite it with 0 when no default article exists, and OnLoad then still
        /// calls DisplayArticle.
        /// </summary>
        private int _articleId = -1;
        private int _pageIndex = 1;
        /// <summary>
        /// Starts true and is turned off only when the IsCommentListDisplayedInline parameter is
        /// exactly "False". When false, DisplayAddComment shows a link to the comment page instead
        /// of an embedded form.
        /// </summary>
        private bool _isInlineAddComment = true;
        private bool _isRegistrationRequiredToRate;
        private bool _isCommentsAndRatingPerSection;
        private bool _isRatingEnabled;
        private bool _isToolsEnabled;
        private bool _isCommentsEnabled;
        /// <summary>
        /// Set by any non-empty "arev" query value. It lets a disabled article render and stops
        /// AddPageViewEntry from recording a view.
        /// </summary>
        private bool _reviewArticle;
        private bool _isInlineComment;
        private bool _isRegistrationRequiredToComment;
        private string _fixedImageWidth = "0";
        private string _fixedImageHeight = "0";
        /// <summary>
        /// Stays null when the ArticleDetailAssociatedSections setting is empty. Null sends a
        /// secondary module to the template-based rule in RenderArticleSection instead of an
        /// explicit section list.
        /// </summary>
        private string[] _templateSectionsToDisplay;
        private string _authorDisplaySettings = string.Empty;
        /// <summary>
        /// Filled from the "asid" query value after the article is displayed, and read only in
        /// OnPreRender to emit the scroll script.
        /// </summary>
        private int? _articleSectionId = null;
        private bool _useArticleTitleAsModuleTitle;
        private string _pageTitle = string.Empty;
        private bool _isPrimaryModule;
        /// <summary>
        /// Read from module settings at the end of SetArticleDetails. When true, an unresolved
        /// article or a rendering that produced no section controls marks the module empty.
        /// </summary>
        private bool _hideWhenEmpty ;
        /// <summary>
        /// Running total of controls added by RenderSection across all rendered sections. A total
        /// of 0 with _hideWhenEmpty set makes IsEmpty true. Headers and footers of sections
        /// rendered with no content add nothing.
        /// </summary>
        private int _sectionContentCounter ;
        private bool _isShowUnpublishedArticles;
        /// <summary>
        /// Product ids from the article-type parameter, handed unchanged to the related-products
        /// renderer.
        /// </summary>
        private string _fixedProductIds = string.Empty;

        /// <summary>
        /// Each service is created once per control instance and shared by every method of the
        /// module for the request.
        /// </summary>
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        /// <summary>
        /// The same instance is returned by every GetBreadcrumb call; only its current page title
        /// is set here.
        /// </summary>
        private Breadcrumb _breadCrumb = new Breadcrumb();
        private SecurityManager _securityManager = new SecurityManager();
        private WebAnalytics _webAnalytics = new WebAnalytics();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        /// <summary>
        /// Accumulates tracking script between BeginTrackingScript and EndTrackingScript in
        /// CreateClickThroughTrackingCode. AddStartupScripts then reads the finished code, so both
        /// must run in that order.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickthroughCodeBuilder = new ClickThroughTrackingCodeBuilder();
        /// <summary>
        /// Page script key that lets only the first click-through script with this key be
        /// registered per page.
        /// </summary>
        private const string JavasciptKey = "ArticleDetail";

        /// <summary>
        /// Assigned in DisplayArticle before the visibility checks, so it stays null until an
        /// article is loaded. GetBreadcrumb, SetSchemaData and GetContentMetadata test it for null.
        /// </summary>
        private Article _article;
        private bool _isEmpty;
        /// <summary>
        /// Zero unless the vendor branch of SetArticleDetails parsed the "vendor" value.
        /// int.TryParse also writes 0 when parsing fails, and 0 means "not a vendor page" in
        /// DisplayArticle.
        /// </summary>
        private int _vendorId;
        private bool _enableClickthrough;
        /// <summary>
        /// Action id parsed from the ClickthroughAction parameter. A missing or non-numeric value
        /// leaves 0, which stops DisplayArticle from building any tracking script.
        /// </summary>
        private int _clickthroughTypeId;
        /// <summary>
        /// Set as soon as any lead form resource is processed, even if no form control ends up
        /// being added. GetWebAnalytics therefore also checks ArticleLeadForm.
        /// </summary>
        private bool _isArticleLeadFrom;
        /// <summary>
        /// Holds the last inline lead form created. Its analytics replace the module's own in
        /// GetWebAnalytics.
        /// </summary>
        private ObmeMex.Modules.LeadForm.LeadForm ArticleLeadForm;

        protected System.Web.UI.HtmlControls.HtmlGenericControl divArticleDetail;
        protected System.Web.UI.HtmlControls.HtmlGenericControl schemaData;
        protected System.Web.UI.WebControls.PlaceHolder phSchemaDataHolder;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divArticleModule;
        /// <summary>
        /// DisplayArticle moves this container under divArticleDetail only when the article has
        /// more than one page. Adding a control to another control collection removes it from its
        /// previous parent.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl divPaging;
        protected ObmeMex.Controls.Pager PagerArticleDetail;
        /// <summary>
        /// Receives comment lists and comment links. DisplayArticle moves it under divArticleDetail
        /// only for a primary module with comments enabled.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl divComments;

        /// <summary>
        /// Scans every module instance on the page and gathers the template section ids that
        /// secondary article modules claim. Only instances whose IsPrimaryArticleDetailModule
        /// setting exists and is exactly "False" count; instances without the setting are ignored
        /// here. Entries that are not numbers are dropped and duplicates are kept. For example, two
        /// secondaries with "3,7" and "7,x" give 3, 7, 7.
        /// </summary>
        public static Collection<int> GetOtherArticleDetailModuleAssignedTemplateSectionIds(int pageId)
        {
            Collection<int> collection = new Collection<int>();
            ModuleService moduleService = ServiceFactory.CreateService<ModuleService>();
            foreach (ModuleInstance moduleInstance in moduleService.GetModuleInstanceByPageId(pageId))
            {
                ModuleInstanceSettingsCollection settings = moduleService.GetModuleInstanceSettings(moduleInstance.Id);

                // The comparison is case-sensitive, so a stored "false" would not mark the
                // instance as secondary. A null section setting is skipped before Split is called.
                if (settings.Contains("IsPrimaryArticleDetailModule") && settings["IsPrimaryArticleDetailModule"].Value == "False"
                    && settings.Contains("ArticleDetailAssociatedSections") && settings["ArticleDetailAssociatedSections"].Value != null)
                {
                    // Entries are not trimmed, but NumberStyles.Integer allows leading and
                    // trailing white space, so " 7" still parses as 7.
                    foreach (string i in settings["ArticleDetailAssociatedSections"].Value.Split(','))
                    {
                        int templateSectionId;
                        if (int.TryParse(i, NumberStyles.Integer, CultureInfo.InvariantCulture, out templateSectionId))
                        {
                            collection.Add(templateSectionId);
                        }
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Returns true when there is no template or the template has no PageId. A template tied to
        /// a page therefore makes a secondary module without an explicit section list render
        /// nothing.
        /// </summary>
        private static bool ShowAllSections(ArticleTypeTemplate articleTypeTemplate)
        {
            if (articleTypeTemplate != null)
            {
                return (articleTypeTemplate.PageId == null);
            }

            return true;
        }

        /// <summary>
        /// Reports the flag set by OnLoad or DisplayArticle when the module should be hidden.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #region IBreadcrumbProvider Members

        /// <summary>
        /// Strips anything that looks like a tag from the article title with a lazy match that may
        /// span newlines. For example, "&lt;b&gt;Pumps&lt;/b&gt; guide" becomes "Pumps guide".
        /// Without a loaded article, the breadcrumb is returned unchanged.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            if (_article != null)
            {
                _breadCrumb.CurrentPageTitle = Regex.Replace(_article.Title, "<(.|\\n)*?>", string.Empty);                
            }
            return _breadCrumb;
        }

        #endregion

        /// <summary>
        /// Resolves _articleId by precedence: a positive AutoPlayArticleKey site property, then
        /// "aid", then the default article for "catid". Next comes the vendor profile article on
        /// the VendorDetail page, then the default article of the "shid" sub-home's category.
        /// GetAdvertisementPositions also calls this, so it can run twice in one request; every
        /// branch writes the same fields from the same request data.
        /// </summary>
        private void SetArticleDetails()
        {
            bool isNavigatedByUrlParametersReceived = false;
            bool isDefaultArticleForCategory = false;

            // Any non-empty value counts, so "arev=0" also turns review mode on.
            if (!string.IsNullOrEmpty(Request.QueryString["arev"]))
            {
                _reviewArticle = true;
            }

            int autoPlayArticleId;

            // The site property wins only when it exists, parses, and is above zero; otherwise the
            // query string branches are tried.
            if (SiteContext.Current.Properties.ContainsKey("AutoPlayArticleKey") &&
                int.TryParse(SiteContext.Current.Properties["AutoPlayArticleKey"].ToString(), out autoPlayArticleId) &&
                autoPlayArticleId > 0)
            {
                _articleId = autoPlayArticleId;
                isNavigatedByUrlParametersReceived = true;
            }

            else if (!string.IsNullOrEmpty(Request.QueryString["aid"]))
            {
                // int.Parse throws FormatException for a non-numeric "aid", and the exception
                // propagates out of OnLoad.
                _articleId = int.Parse(Request.QueryString["aid"], CultureInfo.InvariantCulture);
                isNavigatedByUrlParametersReceived = true;
            }
            else if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                // When the category has no flagged default, GetDefaultArticleId returns 0 and
                // isDefaultArticleForCategory stays false. The page article-type fallback below
                // can then still replace the id.
                int categoryId = int.Parse(Request.QueryString["catid"], CultureInfo.InvariantCulture);
                _articleId = GetDefaultArticleId(categoryId);
                if(_articleId>0)
                {
                    isDefaultArticleForCategory = true;
                }
            }
            else if (!string.IsNullOrEmpty(Request["vendor"]) &&
                SiteContext.Current.CurrentPage.Name == "VendorDetail" &&
                int.TryParse(Request["vendor"], out _vendorId))
            {
                // The vendor branch sets neither flag, so a page article type that carries an
                // ArticleDetailArticleId parameter overrides the vendor article id in the fallback
                // below. Request["vendor"] reads the combined query, form, cookie and
                // server-variable collections, not only the query string.
                VendorParameter vendorParameter = _productService.GetVendorParameter(_vendorId, ParameterType.VendorProfileModuleAssignedArticleId);
                int vendorArticleId;
                if (vendorParameter != null && int.TryParse(vendorParameter.ParameterValue, out vendorArticleId))
                {
                    _articleId = vendorArticleId; 
                }
            }
            else if (!string.IsNullOrEmpty(Request.QueryString["shid"]))
            {
                // Uses the same default-article lookup as "catid", but starts from the sub-home's
                // category; an unknown sub-home leaves _articleId as it was.
                int subHomeId = int.Parse(Request.QueryString["shid"], CultureInfo.InvariantCulture);
                var subHome = _categoryService.GetSubHomebyId(subHomeId);
                if (subHome != null)
                {
                    _articleId = GetDefaultArticleId(subHome.CategoryId);
                    if(_articleId>0)
                    {
                        isDefaultArticleForCategory = true;
                    }
                }
            }

            // Fallback used when neither an explicit id nor a category default was found. It uses
            // the article type attached to the page, optionally remapped through an
            // article-type-to-article-type association. Its ArticleDetailArticleId parameter, when
            // non-empty, becomes the article id.
            if (!isNavigatedByUrlParametersReceived && !isDefaultArticleForCategory)
            {
                ArticleType articleType = _articleService.GetArticleTypeAssociatedWithPage(PageId);

                if (articleType != null)
                {
                    // Only an association whose ContentId equals the page's article type is used.
                    // Its AssociatedContentId names the article type whose parameter is read.
                    ContentToContent contentToContent =
                    _contentService.GetContentToContentByContentTypes(SiteId, ContentType.ArticleType, ContentType.ArticleType, articleType.Id)
                                    .FirstOrDefault(c => c.ContentId == articleType.Id);
                    if (contentToContent != null)
                    {
                        articleType = _articleService.GetArticleType(contentToContent.AssociatedContentId);
                    }

                    ArticleTypeParameter articleTypeParameter =
                        _articleService.GetArticleTypeParameter(articleType.Id, ParameterType.ArticleDetailArticleId);

                    if (articleTypeParameter != null && !String.IsNullOrEmpty(articleTypeParameter.Value))
                    {
                        // Convert.ToInt32 throws for a non-numeric parameter value rather than
                        // falling back.
                        _articleId = Convert.ToInt32(articleTypeParameter.Value, CultureInfo.InvariantCulture);
                    }
                }
            }

            // Read on every call so that both OnLoad and the advertisement path see the current
            // hide-when-empty setting.
            _hideWhenEmpty = GetBooleanSetting("ArticleDetailHideWhenEmpty", false);
        }

        /// <summary>
        /// Returns the ContentId of the first article-to-category link whose
        /// IsDefaultArticleForCategory setting is true, in the order the service returns them. It
        /// returns 0 when no link is flagged or there are no links.
        /// </summary>
        private int GetDefaultArticleId(int categoryId)
        {
            int defaultArticleId = 0;

            foreach (var contentToContent in _contentService.GetContentToContentByContentTypesAssociatedContentId
                                            (ContentType.Article, ContentType.Category, categoryId, SiteId))
            {
                if(_contentService.GetContentToContentSetting<bool>(contentToContent.Id,"IsDefaultArticleForCategory"))
                {
                    defaultArticleId=contentToContent.ContentId;
                    break;
                }
            }

            return defaultArticleId;
        }

        /// <summary>
        /// On Load event handler. Logs execution time.
        /// </summary>
        /// <param name="e">Event argument.</param>
        protected override void OnLoad(EventArgs e)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            base.OnLoad(e);
            // Must run first because every later step depends on _articleId, _vendorId and
            // _reviewArticle.
            SetArticleDetails();
            // An unresolved article skips display and Open Graph tags. Without _hideWhenEmpty, the
            // module still renders its markup with no article content.
            if (_articleId != -1)
            {
                // A non-numeric "pi" value throws here.
                if (!string.IsNullOrEmpty(Request.QueryString["pi"]))
                {
                    _pageIndex = int.Parse(Request.QueryString["pi"], CultureInfo.InvariantCulture);
                }

                // DisplayArticle may redirect to the unavailable-article page, throw a 404
                // HttpException, or only mark the module empty; in the last case _article is still
                // set for the next call.
                DisplayArticle();
                // Reads _article, which DisplayArticle assigns before any of its early returns, so
                // the tags are written even when the module ends up empty.
                SetOpenGraphMetaTags();
            }
            else
            {
                if (_hideWhenEmpty)
                {
                    _isEmpty = true;
                }
            }

            // Read after display because only OnPreRender uses it, to scroll to the requested
            // section.
            if (!string.IsNullOrEmpty(Request.QueryString["asid"]))
            {
                _articleSectionId = int.Parse(Request.QueryString["asid"], CultureInfo.InvariantCulture);
            }

            // _isPrimaryModule starts false and is set only inside SetSettings or the
            // disabled-article branch, so this call and AddPageViewEntry do work only once an
            // article has been loaded.
            AddAssociatedProductsToContext();

            // Records the view after display so that the pager's current row, set during
            // DisplayArticle, is known.
            AddPageViewEntry();
            
            UpdateDependentModules();

            sw.Stop();

            // Logs the whole load duration in milliseconds under the "Load" label.
            LogTime((int)sw.ElapsedMilliseconds, "Load", null);
        }

        /// <summary>
        /// On PreRender event handler. Calls scroll J/S if article section Id is passed in querystring.
        /// </summary>
        /// <param name="e">Event argument.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
           

            // Scripts are registered only on the first request, not on postbacks. The keys keep
            // several modules on one page from adding the same script twice.
            if (!IsPostBack)
            {
                if (_articleSectionId != null)
                {
                    string pageScriptKey = "ArticleDetailSection";
                    if (!SiteContext.Current.PageScripts.ContainsKey(pageScriptKey))
                    {
                        // With asid=15 this builds
                        // "VP.ArticleDetail.ScrollToElement('section15');", matching the section
                        // element id prefix in SectionCssClass.
                        string allSectionIdsWithCommaSeperater = "VP.ArticleDetail.ScrollToElement('" + SectionCssClass + _articleSectionId.Value.ToString() + "');";
                        SiteContext.Current.PageScripts.Add(pageScriptKey, allSectionIdsWithCommaSeperater);
                    }
                }

                string clickThroughScriptKey = "ArticleDetailClickThrough";
                if (!SiteContext.Current.PageScripts.ContainsKey(clickThroughScriptKey))
                {
                    // Binds click-through tracking to every .articleModule element under its own
                    // key, whether or not click-through tracking is enabled for the article type.
                    string clickThroughScript = "$(document).ready(function() {$(\".articleModule\").clickThroughTrack({});});";
                    SiteContext.Current.PageScripts.Add(clickThroughScriptKey, clickThroughScript);
                }
            }

            // Runs on every request, postbacks included. When no article was rendered, _pageTitle
            // is still empty and the page title is set to the empty string.
            SiteContext.Current.CurrentPage.Title = _pageTitle;
        }

        private void AddPageViewEntry()
        {
            // A view is queued only by the primary module, only for the first article page (pager
            // row 1), and never in review mode. Secondary modules and later pages therefore do not
            // count extra views.
            if (_isPrimaryModule && PagerArticleDetail.StartingRowNumber == 1 && !_reviewArticle)
            {
                MessagingService messagingService = ServiceFactory.CreateService<MessagingService>();

                ContentPageView pageView = new ContentPageView();
                pageView.SiteId = _article.SiteId;
                pageView.PageId = SiteContext.Current.CurrentPage.Id;
                pageView.VendorId = null;
                pageView.ContentTypeId = ContentType.Article;
                pageView.ContentId = _articleId;
                // The client IP is stored both as text and as its numeric form produced by
                // IPAddressHelper, for the queued page-view record.
                pageView.IP = IPAddressHelper.GetRequestIP(Request);
                pageView.IPNumeric = IPAddressHelper.IPAddressToNumber(pageView.IP);

                // The view is handed to the messaging service queue rather than written during the
                // request.
                messagingService.QueueContentPageViewDetails(pageView);
            }
        }

        private void AddAssociatedProductsToContext()
        {
            if (_isPrimaryModule)
            {
                // Looks up products linked to this article on the article's site and keeps only
                // those whose Product exists and is enabled. The primary module publishes their
                // ids to SiteContext.ProductIdList for other modules on the page.
                List<int> productIds = _contentService.GetContentToContentInformationCollection(ContentType.Product, ContentType.Article, _articleId.ToString(CultureInfo.InvariantCulture), _article.SiteId)
                                                        .Where(ap => ap.Product != null && ap.Product.Enabled)
                                                        .Select(ap => ap.Product.Id)
                                                        .ToList();

                SiteContext.Current.ProductIdList = StringHelper.GetCommaSeparatedString(productIds);
            }
        }

        /// <summary>
        /// Copies article-type parameters into the flag fields. Parameter text must be exactly
        /// "True" or "False" to match. Flags are only ever switched on here, never reset, so when
        /// DisplayArticle runs again after a comment event, earlier values stay.
        /// </summary>
        private void SetSettings(int articleTypeId)
        {
            ArticleTypeParameterCollection articleParameters = _articleService.GetArticleTypeParameters(articleTypeId);
            if (articleParameters.GetParameterValue(ParameterType.EnableCommentsAndRatingPerSection) == "True")
            {
                _isCommentsAndRatingPerSection = true;
            }
            if (articleParameters.GetParameterValue(ParameterType.EnableToolsOnArticleDetails) == "True")
            {
                _isToolsEnabled = true;
            }
            // The registration requirement for rating is read only when rating itself is enabled.
            // The same nesting applies to comments just below.
            if (articleParameters.GetParameterValue(ParameterType.RateArticle) == "True")
            {
                _isRatingEnabled = true;
                if (articleParameters.GetParameterValue(ParameterType.RequireRegistrationForRating) == "True")
                {
                    _isRegistrationRequiredToRate = true;
                }
            }
            if (articleParameters.GetParameterValue(ParameterType.AddCommentToArticle) == "True")
            {
                _isCommentsEnabled = true;

                if (articleParameters.GetParameterValue(ParameterType.RequireRegistrationToComment) == "True")
                {
                    _isRegistrationRequiredToComment = true;
                }
            }
            if (articleParameters.GetParameterValue(ParameterType.IsCommentListDisplayedInline) == "False")
            {
                _isInlineAddComment = false;
            }

            // _isInlineComment decides in DisplayComments whether a comment list control or a
            // "view comments" link is shown.
            if (articleParameters.GetParameterValue(ParameterType.IsCommentAddedInline) == "True")
            {
                _isInlineComment = true;
            }

            _fixedImageWidth = articleParameters.GetParameterValue(ParameterType.FixedImageWidth);
            _fixedImageHeight = articleParameters.GetParameterValue(ParameterType.FixedImageHeight);
            _authorDisplaySettings = articleParameters.GetParameterValue(ParameterType.AuthorDisplaySettings);

            // For secondary article modules, which sections which will come on section page
            string templateSectionString =
                GetSetting("ArticleDetailAssociatedSections", string.Empty);
            if (!string.IsNullOrEmpty(templateSectionString))
            {
                _templateSectionsToDisplay = templateSectionString.Split(',');
            }

            _fixedProductIds = articleParameters.GetParameterValue(ParameterType.FixedProductIds);
            _useArticleTitleAsModuleTitle = GetBooleanSetting("ArticleDetailUseArticleTitleAsModuleTitle", _useArticleTitleAsModuleTitle);
            // The primary flag comes from module settings and is only known after this runs. Code
            // that runs before SetSettings treats the module as secondary.
            _isPrimaryModule = GetBooleanSetting("IsPrimaryArticleDetailModule", _isPrimaryModule);

            if (articleParameters.GetParameterValue(ParameterType.EnableClickthroughTracking) == "True")
            {
                _enableClickthrough = true;
                // Action id for click-through tracking; TryParse leaves 0 on a missing or bad
                // value, which later disables the tracking script.
                int.TryParse(articleParameters.GetParameterValue(ParameterType.ClickthroughAction), out _clickthroughTypeId);
            }
        }

        private void DisplayArticle()
        {
            // Clearing first lets ArticleComment_ArticleCommentEvent call this method again
            // without adding duplicate sections to divArticleModule.
            divArticleModule.Controls.Clear();

            // The article is requested for the current user's location.
            Article article = _articleService.GetArticle(_articleId, SiteContext.Current.CurrentUser.Location);

            if (article == null)
            {
                Response.Redirect(UrlBuilder.GetArticleUnavailablePage());
            }

            _article = article;

            // Lets a module be configured to show disabled articles, alongside the review flag
            // from the query string.
            _isShowUnpublishedArticles = GetBooleanSetting("ArticleDetailShowUnpublishedArticles", _isShowUnpublishedArticles);

            if (article != null)
            {
                // An article is shown when it is enabled, when unpublished articles are allowed by
                // setting, or in review mode. Otherwise the else branch either hides a secondary
                // module or answers with 404.
                if (article.Enabled || _isShowUnpublishedArticles || _reviewArticle)
                {
                    // The vendor check always runs, even when _vendorId is 0, because the
                    // condition below uses the non-short-circuit | operator. It is passed the
                    // ShowOnVendorDetailPageOnly setting and the current page name.
                    bool shouldRenderVendorProfileModule = _productService.ShouldRenderVendorProfileModule(_vendorId, VendorProfileDisplaySettings.ShowOnVendorDetailPageOnly, SiteContext.Current.CurrentPage.Name);

                    if (_vendorId == 0 | shouldRenderVendorProfileModule)
                    {
                        ArticleType articleType = _articleService.GetArticleType(article.TypeId);
                        // Must precede everything below, because rendering, paging, comments and
                        // click-through all read the flags it sets.
                        SetSettings(articleType.Id);

                        // All associations of this article on the site. Linked products are
                        // fetched together from a comma list of their ids, and only the first
                        // linked vendor is used.
                        ContentToContentCollection contentToContents = _contentService.GetContentToContentByContentTypes(SiteId, ContentType.Article, null, _article.Id);
                        ProductCollection products = new ProductCollection();
                        Vendor vendor = null;

                        if (contentToContents.Any(x => x.AssociatedContentType == ContentType.Product))
                        {
                            string productIds = StringHelper.GetCommaSeparatedString(contentToContents.Where(x => x.AssociatedContentType == ContentType.Product)
                            .Select(x => x.AssociatedContentId));
                            products = _productService.GetProducts(productIds);
                        }

                        if (contentToContents.Any(x => x.AssociatedContentType == ContentType.Vendor))
                        {
                            vendor = _productService.GetVendor(contentToContents.FirstOrDefault(x => x.AssociatedContentType == ContentType.Vendor).AssociatedContentId);
                        }

                        // Tracking code is built only when click-through is enabled and a positive
                        // action id was parsed. The builder must be finished before
                        // AddStartupScripts reads its code.
                        if (_enableClickthrough && _clickthroughTypeId > 0)
                        {
                            CreateClickThroughTrackingCode(products, vendor);
                            AddStartupScripts();
                        }

                        // products is never null here, because it starts as an empty collection
                        // when no products are linked.
                        SetWebAnalyticsValues(article, products, vendor);

                        // Get Article Sections
                        VerticalPlatform.Core.Web.Dto.Articles.Article articleInfo = _articleService.GetArticleConfigurationEntity(_articleId);
                        if (_useArticleTitleAsModuleTitle)
                        {
                            // Title is the module's own title, replaced by the article title only
                            // when the module setting asks for it.
                            this.Title = article.Title;
                        }

                        // Set Page Title
                        if (_vendorId != 0 & shouldRenderVendorProfileModule)
                        {
                            Vendor vendor1 = _productService.GetVendor(_vendorId);
                            _pageTitle = HtmlHelper.GetPureText(vendor1.Name);
                        }
                        else
                        {
                            _pageTitle = HtmlHelper.GetPureText(article.Title);
                        }

                        // Secondary modules keep page 1, so they show only sections on the first
                        // article page no matter which page the pager is on.
                        int pageId = 1;
                        int pageCount = 0;

                        if (_isPrimaryModule)
                        {
                            // The page count is the highest section page number; for example,
                            // sections on pages 1, 1, 2 and 3 give 3. With one record per page,
                            // each pager record is one article page read from "adpi", and
                            // StartingRowNumber is the current page.
                            foreach (Section section in articleInfo.Sections)
                            {
                                if (pageCount < section.Page)
                                {
                                    pageCount = section.Page;
                                }
                            }
                            PagerArticleDetail.TotalRecords = pageCount;
                            PagerArticleDetail.RecordsPerPage = 1;
                            PagerArticleDetail.PageIndexParameter = "adpi";
                            pageId = PagerArticleDetail.StartingRowNumber;
                        }

                        // Secondary modules keep this empty, so no section is excluded for them in
                        // RenderArticleSection.
                        Collection<int> sectionsAssignedToOtherModules = new Collection<int>();
                        if (_isPrimaryModule)
                        {
                            sectionsAssignedToOtherModules = GetOtherArticleDetailModuleAssignedTemplateSectionIds(SiteContext.Current.CurrentPage.Id);
                        }

                        // The subtitle label is added before the sections so it appears at the top
                        // of the primary module.
                        if (_isPrimaryModule && !string.IsNullOrEmpty(article.SubTitle))
                        {
                            System.Web.UI.WebControls.Label label = new System.Web.UI.WebControls.Label();
                            label.ID = "subTitle";
                            label.Text = article.SubTitle;
                            label.CssClass = "articleModule subtitle";
                            divArticleModule.Controls.Add(label);
                        }

                        RenderArticleSection(articleInfo, pageId, sectionsAssignedToOtherModules, article);

                        // Checked after all sections are rendered, because _sectionContentCounter
                        // is only complete at this point.
                        if (_sectionContentCounter == 0 && _hideWhenEmpty)
                        {
                           _isEmpty = true; 
                        }


                        // Display Rating for Article
                        DisplayRating(null);

                        // Display Comments for Article
                        DisplayComments(null);

                        // Display Add Comment Input box for Article
                        DisplayAddComment(null);

                        if (_isPrimaryModule)
                        {
                            SetSchemaData();
                        }

                        if (_isPrimaryModule)
                        {
                            // Marks the module as a review body or an article body for microdata,
                            // depending on whether the service classes the article as a review.
                            string articleType1 = _articleService.IsReviewArticle(article.Id, article.SiteId) ? "reviewBody" : "articleBody";

                            divArticleModule.Attributes.Add("itemscope", string.Empty);
                            divArticleModule.Attributes.Add("itemprop", articleType1);
                        }

                        // The pager container is shown only when the article has more than one
                        // page.
                        if (pageCount > 1)
                        {
                            divArticleDetail.Controls.Add(divPaging);
                        }

                        if (_isPrimaryModule && _isCommentsEnabled)
                        {
                            divArticleDetail.Controls.Add(divComments);
                        }
                    }
                    else
                    {
                        // A vendor page that should not show the vendor profile hides the module
                        // without rendering any sections.
                        _isEmpty = true;
                        return;
                    }
                    

                    
                }
                else
                {
                    // SetSettings did not run on this path, so the primary flag is read here. A
                    // secondary module hides itself, and the primary answers with a 404
                    // HttpException.
                    _isPrimaryModule = GetBooleanSetting("IsPrimaryArticleDetailModule", _isPrimaryModule);
                    if (!_isPrimaryModule)
                    {
                        _isEmpty = true;
                        return;
                    }

                    throw new System.Web.HttpException((int)System.Net.HttpStatusCode.NotFound, "Page not found", (int)System.Net.HttpStatusCode.NotFound);
                }
            }
            else
            {
                throw new System.Web.HttpException((int)System.Net.HttpStatusCode.NotFound, "Page not found", (int)System.Net.HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Chooses which sections to render for the current page. The primary renders every section
        /// on pageId except those whose template section is claimed by a secondary module. A
        /// secondary with an explicit list renders the listed template sections on pageId. A
        /// secondary without a list renders all sections on pageId only when ShowAllSections allows
        /// it.
        /// </summary>
        private void RenderArticleSection(VerticalPlatform.Core.Web.Dto.Articles.Article articleInfo, int pageId, Collection<int> sectionsAssignedToOtherModules, Article article)
        {
            foreach (Section section in articleInfo.Sections)
            {
                if (_isPrimaryModule)
                {
                    if (section.TemplateSectionId.HasValue && sectionsAssignedToOtherModules.Contains(section.TemplateSectionId.Value))
                    {
                        continue;
                    }
                    if (section.Page == pageId)
                    {
                        RenderSection(section);
                    }
                }
                else
                {
                    if (_templateSectionsToDisplay != null)
                    {
                        // Each listed id is compared against the section in turn, so an id listed
                        // twice renders the same section twice; entries that are not numbers are
                        // skipped.
                        foreach (string templateSectionId in _templateSectionsToDisplay)
                        {
                            int tempSectionId = 0;
                            if (int.TryParse(templateSectionId, out tempSectionId))
                            {
                                if (section.Page == pageId)
                                {
                                    if (section.TemplateSectionId == tempSectionId)
                                    {
                                        RenderSection(section);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ArticleTypeTemplate articleTypeTemplate = null;
                        if (article.ArticleTemplateId != null)
                        {
                            // The template is looked up again for each section, though it depends
                            // only on the article.
                            articleTypeTemplate = _articleService.GetArticleTypeTemplate(article.TypeId, article.ArticleTemplateId.Value);
                        }
                        if (ShowAllSections(articleTypeTemplate))
                        {
                            if (section.Page == pageId)
                            {
                                RenderSection(section);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds each resource of the section into controls, then writes the header, the controls
        /// and the footer. With no controls, the header and footer are written only when the
        /// section is not set to hide when empty. Resource types not listed in the switch go
        /// through PopulateContentResource as rendered HTML text.
        /// </summary>
        private void RenderSection(Section section)
        {
            List<System.Web.UI.Control> controlHolder = new List<System.Web.UI.Control>();

            foreach (Resource resource in section.Resources)
            {
                switch (resource.ResourceType)
                {
                    case ResourceType.LeadForm:
                        PopulateLeadForm(resource, controlHolder);
                        break;

                    case ResourceType.ArticleTools:
                        PopulateArticleTools(resource, controlHolder);
                        break;

                    case ResourceType.HorizontalMatrix:
                        PopulateHorizontalMatrix(resource, controlHolder);
                        break;

                    case ResourceType.MultimediaGallery:
                        PopulateMultimediaGallery(resource, controlHolder);
                        break;

                    case ResourceType.ExhibitionVendorSpecial:
                        PopulateExhibitionVendorSpecial(controlHolder);
                        break;

                    case ResourceType.MetadataResource:
                        PopulateMetadataResource(resource, controlHolder);
                        break;

                    case ResourceType.RelatedProducts:
                        PopulateRelatedProductResource(resource, controlHolder);
                        break;

                    case ResourceType.RelatedCategories:
                        PopulateRelatedCategoryResource(resource, controlHolder);
                        break;

                    default:
                        PopulateContentResource(resource, controlHolder);
                        break;

                }
            }

            if (controlHolder.Count > 0 || !section.HideWhenEmpty)
            {
                divArticleModule.Controls.Add(new System.Web.UI.LiteralControl(RenderingEngine.GetRenderedSectionHeader(_articleId, section, SiteId, false, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title)));

                foreach (System.Web.UI.Control control in controlHolder)
                {
                    divArticleModule.Controls.Add(control);
                }

                // Only real content controls count toward emptiness; the header and footer
                // literals are not counted.
                _sectionContentCounter += controlHolder.Count;

                divArticleModule.Controls.Add(new System.Web.UI.LiteralControl(RenderingEngine.GetRenderedSectionFooter(section, false)));
            }
        }

        private void PopulateContentResource(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            // The resource is rendered to an HTML string for the article's site; an empty result
            // adds nothing and so does not count as content.
            string renderedResource = RenderingEngine.GetRenderedResource(_articleId, resource, _article.SiteId, false, false, null, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);
            if (!string.IsNullOrEmpty(renderedResource))
            {
                controlHolder.Add(new System.Web.UI.LiteralControl(renderedResource));
            }
        }

        private void PopulateRelatedCategoryResource(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            // Same as a plain content resource, but the renderer receives the current site id
            // through its parameters.
            RelatedCategoryRenderingParameters renderingParameters = new RelatedCategoryRenderingParameters();
            renderingParameters.CurrentSiteId = SiteId;

            string renderedResource = RenderingEngine.GetRenderedResource(_articleId, resource, _article.SiteId, false, false, renderingParameters, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);
            if (!string.IsNullOrEmpty(renderedResource))
            {
                controlHolder.Add(new System.Web.UI.LiteralControl(renderedResource));
            }
        }

        private void PopulateRelatedProductResource(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            RelatedProductRenderingParameters renderingParameters = new RelatedProductRenderingParameters();
            // The query-string parameter names "cids" and "ltid", the fixed product ids and the
            // user's location are passed to the related-products renderer.
            renderingParameters.ContentIdParameterName = "cids";
            renderingParameters.LeadTypeParameterName = "ltid";
            renderingParameters.CurrentSiteId = SiteId;
            renderingParameters.FixedProductIds = _fixedProductIds;
            renderingParameters.Location = SiteContext.Current.CurrentUser.Location;

            string renderedResource = RenderingEngine.GetRenderedResource(_articleId, resource, _article.SiteId, false, false, renderingParameters, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);
            if (!string.IsNullOrEmpty(renderedResource))
            {
                controlHolder.Add(new System.Web.UI.LiteralControl(renderedResource));
            }
        }

        private void PopulateMetadataResource(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            // Metadata resources get the current site id through their own rendering parameters.
            MetadataRenderingParameters renderingParameters = new MetadataRenderingParameters();
            renderingParameters.CurrentSiteId = SiteId;

            string renderedResource = RenderingEngine.GetRenderedResource(_articleId, resource, _article.SiteId, false, false, renderingParameters, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);
            if (!string.IsNullOrEmpty(renderedResource))
            {
                controlHolder.Add(new System.Web.UI.LiteralControl(renderedResource));
            }
        }

        private void PopulateExhibitionVendorSpecial(List<System.Web.UI.Control> controlHolder)
        {
            // Added whenever the control loads; this resource type takes no settings from the
            // resource, only the article id.
            Modules.Exhibition.ExhibitionVendorSpecial exhibitionVendorSpecial = LoadControl("~/Modules/Exhibition/ExhibitionVendorSpecial.ascx") as Modules.Exhibition.ExhibitionVendorSpecial;
            if (exhibitionVendorSpecial != null)
            {
                exhibitionVendorSpecial.ArticleId = _articleId;
                controlHolder.Add(exhibitionVendorSpecial);
            }
        }

        private void PopulateHorizontalMatrix(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            // Each product returned for the resource's ids is fetched again by id to check
            // Enabled. The matrix is added only when at least one enabled product remains.
            HorizontalMatrixResource horizontalMatrixResource = resource as HorizontalMatrixResource;
            var products = new ProductCollection();
            products.AddRange(_productService.GetProducts(horizontalMatrixResource.ProductIds, SiteContext.Current.CurrentUser.Location)
                        .Where(x => _productService.GetProduct(x.Id).Enabled));
            if (products.Count > 0)
            {
                ObmeMex.Modules.Matrix.HorizontalMatrix horizontalMatrix = LoadControl("~/Modules/Matrix/HorizontalMatrix.ascx") as global::ObmeMex.Modules.Matrix.HorizontalMatrix;
                if (horizontalMatrix != null)
                {
                    horizontalMatrix.CategoryId = horizontalMatrixResource.CategoryId;
                    // The matrix receives the resource's original product id string, not the
                    // filtered list built above.
                    horizontalMatrix.ProductIds = horizontalMatrixResource.ProductIds;
                    horizontalMatrix.DisplayCatalogNumber = horizontalMatrixResource.DisplayCatalogNumber;
                    horizontalMatrix.HideProductDescription = horizontalMatrixResource.HideProductDescription;
                    horizontalMatrix.DisplayCategoryDescription = horizontalMatrixResource.DisplayCategoryDescription;
                    int descriptionTruncationLength;
                    // A truncation length that is missing or not a number leaves the matrix's own
                    // default.
                    if (int.TryParse(horizontalMatrixResource.DescriptionTruncationLength, out descriptionTruncationLength))
                    {
                        horizontalMatrix.DescriptionTruncationLength = descriptionTruncationLength;
                    }
                    controlHolder.Add(horizontalMatrix);
                }
            }
        }

        private void PopulateMultimediaGallery(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            var multimediaGalleryType = _articleService.GetArticleResourceAttribute(resource.Id, "MultimediaGalleryType");

            // The MultimediaGalleryType attribute is compared with the numeric text of
            // MultimediaGalleryViewType.Gallery. A match loads the review image gallery for the
            // article; a missing or different value loads the product image gallery.
            if (multimediaGalleryType != null && multimediaGalleryType.ArticleResourceAttributeValue == ((int)MultimediaGalleryViewType.Gallery).ToString(CultureInfo.InvariantCulture))
            {
                var ourtPicksGallery = LoadControl("~/Modules/Reviews/ReviewImageGallery.ascx") as ObmeMex.Modules.Reviews.ReviewImageGallery;
                if (ourtPicksGallery != null)
                {
                    var multimediaGalleryResource = resource as MultimediaGalleryResource;

                    ourtPicksGallery.ArticleId = _articleId;

                    // A non-blank CustomCss wraps the gallery in a Panel carrying that class;
                    // otherwise the gallery control is added directly.
                    if (!string.IsNullOrWhiteSpace(multimediaGalleryResource.CustomCss))
                    {
                        var panel = new System.Web.UI.WebControls.Panel();
                        panel.CssClass = multimediaGalleryResource.CustomCss;
                        panel.Controls.Add(ourtPicksGallery);
                        controlHolder.Add(panel);
                    }
                    else
                    {
                        controlHolder.Add(ourtPicksGallery);
                    }
                }
            }
            else
            {
                ObmeMex.Modules.ProductDetail.ProductImageGallery productImageGallery = LoadControl("~/Modules/ProductDetail/ProductImageGallery.ascx") as ObmeMex.Modules.ProductDetail.ProductImageGallery;

                if (productImageGallery != null)
                {
                    int productId;

                    var multimediaGalleryResource = resource as MultimediaGalleryResource;
                    // A ProductId that is not a number leaves the gallery's ProductId unset.
                    if (int.TryParse(multimediaGalleryResource.ProductId, out productId))
                    {
                        productImageGallery.ProductId = productId;
                    }

                    if (!string.IsNullOrWhiteSpace(multimediaGalleryResource.CustomCss))
                    {
                        var panel = new System.Web.UI.WebControls.Panel();
                        panel.CssClass = multimediaGalleryResource.CustomCss;
                        panel.Controls.Add(productImageGallery);
                        controlHolder.Add(panel);
                    }
                    else
                    {
                        controlHolder.Add(productImageGallery);
                    }
                }
            }
        }

        private void PopulateArticleTools(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            // Tool resources produce nothing unless the article type enables tools. When enabled,
            // each resource chooses which tools appear.
            if (_isToolsEnabled)
            {
                ArticleTools articleTools = LoadControl("~/Modules/Article/ArticleTools.ascx") as ObmeMex.Modules.Articles.ArticleTools;
                if (articleTools != null)
                {
                    ArticleToolsResource articleToolResource = resource as ArticleToolsResource;

                    articleTools.ArticleId = _articleId;
                    articleTools.IsShowShareThisPage = articleToolResource.IsShowShareThisPage;
                    articleTools.IsShowPrint = articleToolResource.IsShowPrint;
                    articleTools.IsShowEmailToFriend = articleToolResource.IsShowEmailToFriend;
                    articleTools.IsShowBookmark = articleToolResource.IsShowBookmark;
                    controlHolder.Add(articleTools);
                }
            }
        }

        /// <summary>
        /// Chooses between associated documents, a popup lead form and an inline lead form. The
        /// lead id is the first entry of ContentIds, so "12,40" gives 12, and a non-numeric first
        /// entry gives 0. Documents are shown when the id is positive and either the form is not
        /// required or a signed-in user already submitted a lead. Without visible documents, a
        /// popup or inline form is chosen.
        /// </summary>
        private void PopulateLeadForm(Resource resource, List<System.Web.UI.Control> controlHolder)
        {
            _isArticleLeadFrom = true;
            LeadFormResource leadFormResource = resource as LeadFormResource;
            int leadId = 0;
            int.TryParse(leadFormResource.ContentIds.Split(',')[0], out leadId);
            LeadService leadService = ServiceFactory.CreateService<LeadService>();
            ContentService contentService = ServiceFactory.CreateService<ContentService>();
            int userId = _securityManager.UserId;

            bool isAssociatedDocumentAvailable = false;
            // Associated Document
            ContentToContentCollection contentToContents = contentService.GetContentToContentByContentTypes(SiteId, ContentType.Product, ContentType.RevenueLine, leadId);
            
            bool isLeadFormRequired = true;
            foreach (ContentToContent contentToContent in contentToContents)
            {
                ContentToContentSetting leadFormRequiredSetting = contentService.GetContentToContentSetting(
                    contentToContent.Id, "IsRequiredToSubmitLeadToDownload");

                if (leadFormRequiredSetting != null && leadFormRequiredSetting.SettingValue == "False")
                {
                    isLeadFormRequired = false;
                }
            }


            // The check runs even when the lead id is 0; its result also controls the popup choice
            // and the mobile overlay button below.
            bool isLeadAlreadySubmited = leadService.IsLeadSubmitted(userId, ContentType.Product, leadId);

            if (leadId > 0)
            {
                if (!isLeadFormRequired || (userId > 0 && isLeadAlreadySubmited))
                {
                    ObmeMex.Controls.AssociatedDocuments associatedDocuments = LoadControl("~/Controls/AssociatedDocuments.ascx") as ObmeMex.Controls.AssociatedDocuments;
                    if (associatedDocuments != null)
                    {
                        associatedDocuments.ID = "associatedDocuments";
                        associatedDocuments.ContentId = leadId;
                        associatedDocuments.TargetContentType = ContentType.Product;
                        associatedDocuments.RenderAssociatedDocuments();
                        // Only documents that actually rendered count, so an empty document
                        // control still lets the lead form be offered.
                        isAssociatedDocumentAvailable = !associatedDocuments.IsEmpty;
                        controlHolder.Add(associatedDocuments);
                    }
                }
            }

            if (!isAssociatedDocumentAvailable)
            {
                if (ShowLeadFormPopupOverlay(leadFormResource, isLeadAlreadySubmited))
                {
                    string navigateUrl = UrlBuilder.GetLeadFormUrl(leadFormResource.LeadTypeId, leadFormResource.ContentIds, leadFormResource.CategoryId, "");
                    int sendConfirmationEmailStatus = leadFormResource.SendConfirmationEmail ? 1 : 0;
                    string redirectUrl = leadFormResource.RedirectUrl;
                    // The script has the shape setAutoload(delay, scrollHeight, buttonFlag,
                    // 'buttonText', 'url', emailFlag, 'redirect'). Booleans are written as 1 or 0,
                    // so a delay of 5 with the button on and no email gives
                    // setAutoload(5,300,1,...,0,...) for a scroll height of 300.
                    string jsScript = string.Format("VP.LeadFormPopup.setAutoload({0},{1},", leadFormResource.OverlayFormTimeDelay, leadFormResource.OverlayFormScrollHeight)
                                        + string.Format("{0},'{1}','{2}',{3},'{4}');", leadFormResource.EnableOverlayPopupButton ? 1 : 0, leadFormResource.OverlayPopupButtonText, navigateUrl, sendConfirmationEmailStatus, redirectUrl);

                    string javascriptKey = "ArticleDetailLeadPopup";
                    // Only the first lead popup registered on the page is kept; later lead form
                    // resources do not replace it.
                    if (!SiteContext.Current.PageScripts.ContainsKey(javascriptKey))
                    {
                        SiteContext.Current.PageScripts.Add(javascriptKey, jsScript);
                    }
                    Modules.LeadForm.LeadFormPopup.EnableLeadFormPopupScripts(Page);
                }
                else if(!leadFormResource.EnableOverlayForm || Request.Browser.IsMobileDevice)
                {
                    ObmeMex.Modules.LeadForm.LeadForm leadform = LoadControl("~/Modules/LeadForm/LeadForm.ascx") as ObmeMex.Modules.LeadForm.LeadForm;
                    if (leadform != null)
                    {
                        leadform.ID = "leadForm";
                        leadform.CategoryId = leadFormResource.CategoryId;
                        leadform.ContentIdsString = leadFormResource.ContentIds;
                        leadform.LeadTypeId = leadFormResource.LeadTypeId;
                        leadform.RemovePageTitle = true;
                        leadform.IsEmbeddedInArticle = true;
                        leadform.RedirectUrl = leadFormResource.RedirectUrl;
                        leadform.ClientSidePagingEnabled = leadFormResource.EnableClientSidePaging;
                        leadform.ConfirmationEmailSend = leadFormResource.SendConfirmationEmail;
                        leadform.RegistrationRequiredToSubmitLead = leadFormResource.IsRegistrationRequired;
                        leadform.DownloadContentUrl = leadFormResource.DownloadContentUrl;
                        leadform.DownloadContentLinkText = leadFormResource.DownloadContentLinkText;
                        // The embedded article id is passed only when both a download URL and a
                        // redirect URL are configured.
                        if (!string.IsNullOrEmpty(leadFormResource.DownloadContentUrl) && !string.IsNullOrEmpty(leadform.RedirectUrl))
                        {
                            leadform.EmbeddedArticleId = _articleId;
                        }
                        controlHolder.Add(leadform);

                        ArticleLeadForm = leadform;

                        // On mobile, where the inline form replaces the popup, an enabled overlay
                        // button is added by script unless a lead was already submitted.
                        if (leadFormResource.EnableOverlayPopupButton && Request.Browser.IsMobileDevice && !isLeadAlreadySubmited)
                        {
                            string script = "VP.ArticleDetail.SetWebinarOverlay('" + leadFormResource.OverlayPopupButtonText + "');";
                            string javascriptKey = "ArticleDetailArticleDetails";
                            SiteContext.Current.PageScripts.Add(javascriptKey, script);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for desktop requests with the overlay form enabled. There, an
        /// anonymous user (UserId 0) always gets the popup. A signed-in user gets it only when the
        /// overlay button is enabled and no lead was submitted yet.
        /// </summary>
        private bool ShowLeadFormPopupOverlay(LeadFormResource leadFormResource, bool isLeadAlreadySubmited)
        {
            bool isOverlayButtonEnabled = false;
            if (leadFormResource.EnableOverlayForm && !Request.Browser.IsMobileDevice)
            {
                isOverlayButtonEnabled = ((leadFormResource.EnableOverlayPopupButton && !isLeadAlreadySubmited) || _securityManager.UserId == 0);
            }

            return isOverlayButtonEnabled;
        }

        /// <summary>
        /// Adds the rating control for the primary module when rating is enabled. In per-section
        /// mode it renders only for a non-null section id, otherwise only for null, so the
        /// article-level call and section calls never both render.
        /// </summary>
        private void DisplayRating(int? sectionId)
        {
            // Render only on Primary Article Module
            if (_isRatingEnabled && _isPrimaryModule)
            {
                if ((_isCommentsAndRatingPerSection && sectionId != null) 
                    || (!_isCommentsAndRatingPerSection && sectionId == null))
                {
                    ArticleRating articleRating = LoadControl("~/Modules/Article/ArticleRating.ascx") as ArticleRating;
                    if (articleRating != null)
                    {
                        articleRating.IsRegistrationRequiredToRate = _isRegistrationRequiredToRate;
                        articleRating.SectionId = sectionId;
                        articleRating.ArticleId = _articleId;
                        articleRating.HideMessage = false;
                        articleRating.Disabled = false;
                        divArticleModule.Controls.Add(articleRating);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the comment entry point for the primary module when comments are enabled, using the
        /// same per-section rule as DisplayRating. Users allowed to comment get either an embedded
        /// form or a link to the comment page. When registration is required and the user is not
        /// signed in, a link that opens the login dialog is added instead.
        /// </summary>
        private void DisplayAddComment(int? sectionId)
        {
            if (_isCommentsEnabled && _isPrimaryModule)
            {
                if ((_isCommentsAndRatingPerSection && sectionId != null) 
                    || (!_isCommentsAndRatingPerSection && sectionId == null))
                {
                    if ((_isRegistrationRequiredToComment && _securityManager.IsAuthenticated)
                        || (!_isRegistrationRequiredToComment))
                    {
                        if (_isInlineAddComment)
                        {
                            var commentControl = LoadControl("~/Modules/Article/ArticleComment.ascx");
                            ArticleComment addComment = commentControl as ArticleComment;
                            if (addComment != null)
                            {
                                // The control id combines the article and section ids, so article
                                // 120 with section 4 gives "acAdd1204". A fixed id keeps the
                                // control's postback state tied to the same control across
                                // requests.
                                string controlId = "acAdd" + _articleId.ToString();
                                if (sectionId != null)
                                {
                                    controlId += sectionId.ToString();
                                }

                                addComment.ID = controlId;
                                // Subscribing here lets a successful comment rebuild the article
                                // through ArticleComment_ArticleCommentEvent.
                                addComment.ArticleCommentEvent += new EventHandler<ArticleCommentEventArgs>(ArticleComment_ArticleCommentEvent);

                                if (sectionId != null)
                                {
                                    addComment.ArticleSectionId = sectionId.Value;
                                }

                                addComment.HideCancelButton = true;

                                addComment.IsEmbeddedInArticleDetail = true;

                                divArticleModule.Controls.Add(commentControl);
                            }
                        }
                        else
                        {
                            DisplayAddCommentsLink(sectionId);
                        }
                    }
                    else
                    {
                        // Builds an anchor with href "#" whose click calls
                        // VP.Login.ShowLoginDialog(), and adds its markup as a literal to
                        // divArticleModule.
                        System.IO.StringWriter stringWriter = new System.IO.StringWriter(CultureInfo.CurrentCulture);
                        System.Web.UI.HtmlTextWriter htmlTextWriter = new System.Web.UI.HtmlTextWriter(stringWriter);
                        htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Class, "addCommentLinkForLogin");
                        htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Onclick, "VP.Login.ShowLoginDialog();");
                        htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Href, "#");
                        htmlTextWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.A);
                        htmlTextWriter.Write("Add Comment");
                        htmlTextWriter.RenderEndTag();
                        divArticleModule.Controls.Add(new System.Web.UI.LiteralControl(stringWriter.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// A status of 1 re-runs DisplayArticle, which clears and rebuilds divArticleModule so the
        /// new comment's effects show; any other status leaves the page as it is.
        /// </summary>
        private void ArticleComment_ArticleCommentEvent(object sender, ArticleCommentEventArgs e)
        {
            if (e.Status == 1)
            {
                DisplayArticle();
            }
        }

        /// <summary>
        /// Writes a wrapper div and link into divComments, pointing at the comment page URL for the
        /// article and optional section.
        /// </summary>
        private void DisplayAddCommentsLink(int? sectionId)
        {
            divComments.Controls.Add(new System.Web.UI.LiteralControl("<div class=\"commentLink\">"));
            divComments.Controls.Add(new System.Web.UI.LiteralControl("<a title=\"Add a comment\" href=\"" + UrlBuilder.GetArticleCommentPageUrl(_articleId, sectionId, null) + "\">add a comment</a>"));
            divComments.Controls.Add(new System.Web.UI.LiteralControl("</div>"));
        }

        /// <summary>
        /// Writes the link to the comment list page into divComments, wrapped in a div with its own
        /// class.
        /// </summary>
        private void DisplayViewCommentsLink(int? sectionId)
        {
            divComments.Controls.Add(new System.Web.UI.LiteralControl("<div class=\"ViewCommentLink\">"));
            divComments.Controls.Add(new System.Web.UI.LiteralControl("<a title=\"View comments list\" href=\"" + GetArticleCommentListPageUrl(_articleId, sectionId) + "\">view comments list</a>"));
            divComments.Controls.Add(new System.Web.UI.LiteralControl("</div>"));
        }

        private string GetArticleCommentListPageUrl(int articleId, int? articleSectionId)
        {
            // This method link to the 'ArticleCommentList' page.
            // The 'ArticleModule' passes article Id, section Id to the ArticleCommentList page via query string. 

            System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection();
            // The article id is written with the invariant culture so the query value is plain
            // digits.
            parameters.Add("aid", articleId.ToString(CultureInfo.InvariantCulture));

            if (articleSectionId != null)
            {
                parameters.Add("asid", articleSectionId.ToString());
            }

            return GenerateNavigateUrl("ArticleCommentList", UrlBuilder.GetParameters(parameters));
        }

        /// <summary>
        /// Shows existing comments for the primary module when comments are enabled, using the same
        /// per-section rule as DisplayRating. An inline setting adds an ArticleCommentList control
        /// with an id built like the add-comment id, for example "acList1204"; otherwise a link to
        /// the list page is added.
        /// </summary>
        private void DisplayComments(int? sectionId)
        {
            ArticleCommentList list = null;
            if (_isPrimaryModule && _isCommentsEnabled)
            {
                if ((_isCommentsAndRatingPerSection && sectionId != null) 
                    || (!_isCommentsAndRatingPerSection && sectionId == null))
                {
                    if (_isInlineComment)
                    {
                        list = LoadControl("~/Modules/Article/ArticleCommentList.ascx") as ArticleCommentList;

                        if (list != null)
                        {
                            string controlId = "acList" + _articleId.ToString();
                            if (sectionId != null)
                            {
                                controlId += sectionId.ToString();
                            }

                            list.ID = controlId;
                            if (sectionId != null)
                            {
                                list.ArticleSectionId = sectionId.Value;
                            }

                            divComments.Controls.Add(list);
                        }
                    }
                    else
                    {
                        DisplayViewCommentsLink(sectionId);
                    }
                }
            }
        }

        #region IAdvertisementProvider Members

        /// <summary>
        /// Reads the article page from "adpi", the same parameter the pager uses, defaulting to 1.
        /// It then resolves the article id again, because the host may ask for ad positions without
        /// relying on OnLoad having run. An unresolved id of -1 is passed on as is.
        /// </summary>
        public string GetAdvertisementPositions()
        {
            int pageIndex = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["adpi"]))
            {
                pageIndex = int.Parse(Request.QueryString["adpi"], System.Globalization.CultureInfo.InvariantCulture);
            }

            SetArticleDetails();

            return GetAdvertisementPositions(_articleId, ModuleInstanceId, pageIndex);
        }

        /// <summary>
        /// Collects the "Position" attribute of the article's advertisement resources into a
        /// comma-separated list. Nothing is returned when there are no such resources or the module
        /// instance has no settings. The result has no trailing comma, so "top," and "right," give
        /// "top,right".
        /// </summary>
        public string GetAdvertisementPositions(int articleId, int moduleInstanceId, int pageIndex)
        {
            var resourceAttributeCollection = _articleService.GetArticleResources(articleId, ResourceType.AdvertisementResource);
            var moduleService = ServiceFactory.CreateService<ModuleService>();

            string positions = string.Empty;
            string attributeName = "Position";
            if (resourceAttributeCollection.Count > 0)
            {
                var moduleSettings = moduleService.GetModuleInstanceSettings(moduleInstanceId);

                if (moduleSettings.Count > 0)
                {
                    // Here a missing IsPrimaryArticleDetailModule setting counts as secondary,
                    // unlike the page scan in
                    // GetOtherArticleDetailModuleAssignedTemplateSectionIds.
                    if (!moduleSettings.Contains("IsPrimaryArticleDetailModule") || moduleSettings["IsPrimaryArticleDetailModule"].Value == "False")
                    {
                        string[] templateSectionString = new string[] { };
                        ModuleInstanceSetting moduleInstanceSetting = moduleSettings["ArticleDetailAssociatedSections"];
                        if (moduleInstanceSetting != null && !string.IsNullOrEmpty(moduleInstanceSetting.Value))
                        {
                            templateSectionString = moduleInstanceSetting.Value.Split(',');
                        }

                        foreach (var resourceAttribute in resourceAttributeCollection)
                        {
                            var section = _articleService.GetArticleSection(resourceAttribute.ArticleSectionId);

                            if (section.TemplateSectionId != null)
                            {
                                // With an empty section list every templated section is accepted.
                                // In this branch pages are not filtered and sections without a
                                // template id are skipped.
                                if (templateSectionString.Count() != 0)
                                {
                                    // The list is compared as text, so an entry with spaces such
                                    // as " 7" does not match template section 7, although the
                                    // integer parsing elsewhere would accept it.
                                    if (!templateSectionString.Contains(section.TemplateSectionId.ToString()))
                                    {
                                        continue;
                                    }
                                }

                                var articleResourceAttribute = _articleService.GetArticleResourceAttribute(resourceAttribute, attributeName);

                                positions = positions + articleResourceAttribute.ArticleResourceAttributeValue + ",";

                            }
                        }
                    }
                    else
                    {

                        // The primary branch excludes sections claimed by secondary modules on the
                        // template's page, rather than the current page. It keeps only resources
                        // whose section is on the requested page.
                        var article = _articleService.GetArticle(articleId);

                        ArticleTypeTemplate typeTemplate = null;
                        if (article.ArticleTemplateId != null)
                        {
                            typeTemplate = _articleService.GetArticleTypeTemplate(article.TypeId, article.ArticleTemplateId.Value);
                        }
                        Collection<int> sectionsAssignedToOtherModules = new Collection<int>();

                        if (typeTemplate != null)
                        {
                            if (typeTemplate.PageId != null)
                            {
                                sectionsAssignedToOtherModules = GetOtherArticleDetailModuleAssignedTemplateSectionIds(typeTemplate.PageId.Value);
                            }
                        }

                        foreach (var resourceAttribute in resourceAttributeCollection)
                        {
                            var section = _articleService.GetArticleSection(resourceAttribute.ArticleSectionId);

                            if (section.TemplateSectionId != null)
                            {
                                if (sectionsAssignedToOtherModules.Contains(section.TemplateSectionId.Value))
                                {
                                    continue;
                                }

                                if (section.PageNumber == pageIndex)
                                {
                                    var articleResourceAttribute = _articleService.GetArticleResourceAttribute(resourceAttribute, attributeName);
                                    // Empty positions are skipped in the primary branch, so they
                                    // never produce empty entries between commas.
                                    if (!string.IsNullOrEmpty(articleResourceAttribute.ArticleResourceAttributeValue))
                                    {
                                        positions = positions + articleResourceAttribute.ArticleResourceAttributeValue + ",";
                                    }
                                }
                            }
                            else
                            {
                                if (section.PageNumber == pageIndex)
                                {
                                    var articleResourceAttribute = _articleService.GetArticleResourceAttribute(resourceAttribute, attributeName);
                                    if (!string.IsNullOrEmpty(articleResourceAttribute.ArticleResourceAttributeValue))
                                    {
                                        positions = positions + articleResourceAttribute.ArticleResourceAttributeValue + ",";
                                    }
                                }

                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(positions))
            {
                // Removes from the last comma onward, which is the trailing separator added after
                // the final position.
                positions = positions.Remove(positions.LastIndexOf(','));
            }

            return positions;

        }
        #endregion

        /// <summary>
        /// Fills the analytics object with the article type id as content type and the article id
        /// as content. When a vendor is linked, the vendor details are set and every listed product
        /// is mapped to that vendor.
        /// </summary>
        private void SetWebAnalyticsValues(Article article, ProductCollection products, Vendor vendor)
        {
            _webAnalytics.ContentTypeId = article.TypeId.ToString(CultureInfo.InvariantCulture);
            _webAnalytics.ContentId = article.Id.ToString(CultureInfo.InvariantCulture);

            if (products != null)
            {
                _webAnalytics.Products.AddRange(products);
            }

            if (vendor != null)
            {
                _webAnalytics.VendorId = vendor.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.VendorName = vendor.Name;
                foreach (Product product in products)
                {
                    _webAnalytics.Vendors.Add(product.Id, vendor);
                }
            }
        }

        /// <summary>
        /// Writes microdata meta tags for the title, the publication date in the current culture's
        /// long date pattern ("D"), and one author tag per associated author. The markup goes into
        /// phSchemaDataHolder as a single literal.
        /// </summary>
        private void SetSchemaData()
        {
            if (_article != null)
            {

                using (System.Web.UI.HtmlTextWriter htmlTextWriter = new System.Web.UI.HtmlTextWriter(new System.IO.StringWriter()))
                {
                    htmlTextWriter.AddAttribute("itemprop", "name");
                    htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Content, _article.Title);
                    htmlTextWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Meta);
                    htmlTextWriter.RenderEndTag();

                    htmlTextWriter.AddAttribute("itemprop", "datePublished");
                    htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Content, _article.DatePublished.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
                    htmlTextWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Meta);
                    htmlTextWriter.RenderEndTag();

                    var associatedAuthors = _articleService.GetAuthorsByArticle(_article.Id);
                    foreach (var author in associatedAuthors)
                    {
                        htmlTextWriter.AddAttribute("itemprop", "author");
                        htmlTextWriter.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Content, author.FullName);
                        htmlTextWriter.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Meta);
                        htmlTextWriter.RenderEndTag();
                    }

                    phSchemaDataHolder.Controls.Add(new System.Web.UI.LiteralControl(htmlTextWriter.InnerWriter.ToString()));
                }
            }
        }

        private void SetOpenGraphMetaTags()
        {
            // The Open Graph dictionary is shared through SiteContext; it is created here when no
            // earlier code on the page has done so.
            if (SiteContext.Current.OpenGraphTags == null)
            {
                SiteContext.Current.OpenGraphTags = new System.Collections.Generic.Dictionary<string, string>();
            }

            // Title, description and URL are written whether or not a key exists, so the last
            // module to run on the page decides these values. The description is the article
            // summary with HTML tags removed.
            if (!SiteContext.Current.OpenGraphTags.ContainsKey("title"))
            {
                SiteContext.Current.OpenGraphTags.Add("title", _article.Title);
            }
            else
            {
                SiteContext.Current.OpenGraphTags["title"] = _article.Title;
            }

            if (!SiteContext.Current.OpenGraphTags.ContainsKey("description"))
            {
                SiteContext.Current.OpenGraphTags.Add("description", StringHelper.RemoveHtmlTags(_article.Summary));
            }
            else
            {
                SiteContext.Current.OpenGraphTags["description"] = StringHelper.RemoveHtmlTags(_article.Summary);
            }

            if (!SiteContext.Current.OpenGraphTags.ContainsKey("url"))
            {
                SiteContext.Current.OpenGraphTags.Add("url", SiteContext.Current.Url);
            }
            else
            {
                SiteContext.Current.OpenGraphTags["url"] = SiteContext.Current.Url;
            }

            // The image tag is set only when the article has a thumbnail code; the service builds
            // the sharing image for the current site.
            if (!string.IsNullOrEmpty(_article.ThumbnailImageCode))
            {
                SiteService siteService = ServiceFactory.CreateService<SiteService>();
                Site currentSite = siteService.GetSite(SiteId);

                string thumbnail = _mediaService.GetArticleThumbnailImageForSharing(currentSite, ContentType.Article, _article.ThumbnailImageCode);

                if (!SiteContext.Current.OpenGraphTags.ContainsKey("image"))
                {
                    SiteContext.Current.OpenGraphTags.Add("image", thumbnail);
                }
                else
                {
                    SiteContext.Current.OpenGraphTags["image"] = thumbnail;
                }

            }
        }

        #region IWebAnalyticsProvider Members
        /// <summary>
        /// Builds the tracking script in a fixed order: begin, one tracking object per linked
        /// product carrying the vendor, the action looked up by _clickthroughTypeId, then end.
        /// </summary>
        private void CreateClickThroughTrackingCode(ProductCollection products, Vendor vendor)
        {
            clickthroughCodeBuilder.BeginTrackingScript();

            foreach (Product product in products)
            {
                clickthroughCodeBuilder.AddTrackingObject(null, product, vendor, 0, null, 0, false, 0);
            }

            LeadService leadService = ServiceFactory.CreateService<LeadService>();

            VerticalPlatform.Core.Data.Entities.Action action = leadService.GetActionByActionId(_clickthroughTypeId);

            clickthroughCodeBuilder.AddTrackingObject(action);
            clickthroughCodeBuilder.EndTrackingScript();
        }

        /// <summary>
        /// Prepends the .articleModule click-through binding to the generated tracking code. An
        /// empty result registers nothing, and the key allows only one such script per page.
        /// </summary>
        private void AddStartupScripts()
        {
            string scriptBlock = clickthroughCodeBuilder.GetTrackingCode();

            if (!string.IsNullOrEmpty(scriptBlock))
            {
                if (!SiteContext.Current.PageScripts.ContainsKey(JavasciptKey))
                {
                    string clickThroughScript = "$(document).ready(function() {$(\".articleModule\").clickThroughTrack({});});" + scriptBlock;
                    SiteContext.Current.PageScripts.Add(JavasciptKey, clickThroughScript);
                }
            }
        }

        /// <summary>
        /// When an inline lead form was embedded, its analytics are returned instead of the
        /// article's, so the host reports the lead form data.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            if (_isArticleLeadFrom && ArticleLeadForm != null)
            {
                return ArticleLeadForm.GetWebAnalytics();
            }

            return _webAnalytics;
        }

        #endregion

        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata contentMetadata = null;
            // The setting is parsed with bool.TryParse, which ignores case, unlike the exact
            // "True" and "False" comparisons used elsewhere. A missing or unparsable value returns
            // null.
            string primaryArticleDetailModuleString = GetSetting("IsPrimaryArticleDetailModule", string.Empty);
            bool isPrimaryArticleDetailModule = false;
            if (bool.TryParse(primaryArticleDetailModuleString, out isPrimaryArticleDetailModule))
            {
               // Metadata is fetched only for a loaded article that is not an article template,
               // and only for the primary module.
               if( _article!=null && !_article.IsArticleTemplate && isPrimaryArticleDetailModule)
               {
                   contentMetadata = _contentService.GetContentMetadata(ContentType.Article, _article.Id);
               }
            }


            return contentMetadata;
        }
    }
}
