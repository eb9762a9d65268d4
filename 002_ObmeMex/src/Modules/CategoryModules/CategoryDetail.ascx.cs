/*
 * Renders the detail block for one category named by the catid query value, and supplies the page
 * with its title, web analytics data, breadcrumb and content metadata. OnLoad first resolves the
 * category and its optional parent and grandparent, along with a home-page flag; the later steps
 * read those fields. The image and description are written into a string in an order taken from a
 * site setting. An empty result marks the module as empty instead of filling the literal. The
 * breadcrumb, analytics and metadata getters hand back state built from what OnLoad resolved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

using ObmeMex.BreadCrumb;

using  VerticalPlatform.Core.Data.Collections;

namespace ObmeMex.Modules.CategoryModules
{
    public partial class CategoryDetail : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IContentMetadataProvider
    {
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private readonly FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private readonly PageService _pageService = ServiceFactory.CreateService<PageService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// Resolved from catid. OnLoad throws before any rendering if it cannot be found, so later
        /// steps read it as present.
        /// </summary>
        private Category _category;
        /// <summary>
        /// The parent and grandparent are read from pcatid and gpcatid, and only for an enabled
        /// category. Each stays null when its query value is missing or not a number. The
        /// grandparent is read only once a parent was found.
        /// </summary>
        private Category _parentCategory;
        private Category _grandParentCategory;

        /// <summary>
        /// Stays false unless the rendered description markup turns out to be empty.
        /// </summary>
        private bool _isEmpty;

        /// <summary>
        /// Filled by SetWebAnalyticsData and returned as is by GetWebAnalytics.
        /// </summary>
        private WebAnalytics _webAnalytics = new WebAnalytics();

        private Breadcrumb _breadcrumb = new Breadcrumb();

        // Flag to check whether the current page is Home Page or not.
        private bool _homePage;

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Order matters: SetTitle and SetWebAnalyticsData read the category and the home-page
            // flag that this call sets.
            PopulateEntitiesFromQueryString();
            SetTitle();
            SetWebAnalyticsData();

            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(CultureInfo.CurrentCulture)))
            {
                RenderCategoryDescription(htmlWriter);
                // Checks whether any markup at all was written. When neither an image nor a
                // description was rendered, the literal is left untouched and IsEmpty reports
                // true.
                if (string.IsNullOrEmpty(htmlWriter.InnerWriter.ToString()))
                {
                    _isEmpty = true;
                }
                else
                {
                    categoryDescriptionLiteral.Text = htmlWriter.InnerWriter.ToString();
                }
            }

            UpdateDependentModules();
        }

        /// <summary>
        /// Reads the url query string, extracts the category and the parent category and populates
        /// the corresponding object for the module to use.
        /// </summary>
        private void PopulateEntitiesFromQueryString()
        {
            int categoryId;
            // A missing or non-numeric catid stops the module with a ModuleException rather than
            // rendering without a category.
            if (!int.TryParse(Request.QueryString["catid"], out categoryId))
            {
                throw new ModuleException("Invalid category id");
            }

            // The parsed id goes back into a string because GetCategory takes raw query text.
            _category = GetCategory(categoryId.ToString(CultureInfo.InvariantCulture));

            if (_category == null)
            {
                throw new ModuleException("Category not available");
            }
            
            // A disabled category gets a 404 rather than a module error. This check comes after
            // the existence check above.
            if (_category.Enabled)
            {
                _parentCategory = GetCategory(Request.QueryString["pcatid"]);

                if (_parentCategory != null)
                {
                    _grandParentCategory = GetCategory(Request.QueryString["gpcatid"]);
                }
            }
            else
            {
                throw new HttpException(404, "Page not found", 404);
            }

            // Flags the home page, so the title is left alone and the breadcrumb hides the current
            // page.
            if (SiteContext.Current.CurrentPage.Id == SiteContext.Current.Site.HomepageId)
            {
                _homePage = true;
            }
        }

        private void SetTitle()
        {
            if (!_homePage)
            {
                SetTitleFromCategoryInstance();
            }
        }

        /// <summary>
        /// Set the page title and Category Name from the category entity that is retrieved from query string.
        /// </summary>
        private void SetTitleFromCategoryInstance()
        {
            // Sets both the module title and the current page's title to the category name.
            Title = _category.Name;
            SiteContext.Current.CurrentPage.Title = _category.Name;
        }

        private void RenderCategoryDescription(HtmlTextWriter htmlWriter)
        {
            if (_category != null)
            {
                // The setting is a comma-separated list of integer codes of
                // CategoryDescriptionDisplaySetting, and its order is the render order. A list
                // giving Description's code before Image's puts the text above the picture.
                string categoryDescriptionSettings = GetSetting("CategoryDescriptionDisplaySettings");

                if (!string.IsNullOrEmpty(categoryDescriptionSettings))
                {
                    string[] separatedCategoryDescriptionDisplaySettings = categoryDescriptionSettings.Split(',');

                    foreach (var descriptionDisplaySetting in separatedCategoryDescriptionDisplaySettings)
                    {
                        // int.Parse with the invariant culture accepts surrounding spaces, as in
                        // '1, 2', but throws on any non-numeric entry. Codes that match neither
                        // case are skipped, and a repeated code renders its part twice.
                        var descriptionDisplaySettingTypeIndex = int.Parse(descriptionDisplaySetting, CultureInfo.InvariantCulture);
                        switch ((CategoryDescriptionDisplaySetting)descriptionDisplaySettingTypeIndex)
                        {
                            case CategoryDescriptionDisplaySetting.Image:
                                RenderImage(htmlWriter);
                                break;

                            case CategoryDescriptionDisplaySetting.Description:

                                RenderDescription(htmlWriter);
                                break;
                        }
                    }
                }
            }
        }

        private void RenderImage(HtmlTextWriter htmlWriter)
        {
            // A category without an image adds nothing here, which can leave the whole block
            // empty.
            if (_category.HasImage)
            {
                string categoryImageUrl = _mediaService.GetContentImage(SiteContext.Current.Site,
                    ContentType.Category, _category.Id);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "categoryImage");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, _category.Name);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, categoryImageUrl);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlWriter.RenderEndTag();
            }
        }

        private void RenderDescription(HtmlTextWriter htmlWriter)
        {
            if (!string.IsNullOrEmpty(_category.Description))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "description");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                int truncateLength;
                string truncateLengthSetting = GetSetting("CategoryDescriptionModuleTruncateLength");

                // Truncates only when the setting parses and is shorter than the text. With a
                // 200-character description and a setting of 150, the first 150 characters are
                // written; a missing setting, or one of 200 or more, writes the text whole.
                if (int.TryParse(truncateLengthSetting, out truncateLength) && truncateLength < _category.Description.Length)
                {
                    htmlWriter.Write(_category.Description.Substring(0, truncateLength));
                }
                else
                {
                    htmlWriter.Write(_category.Description);
                }

                htmlWriter.RenderEndTag();
            }
        }
        
        private void SetWebAnalyticsData()
        {
            if (_category != null)
            {
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            // The previous page is recorded only when there is a referrer with a non-empty path.
            if (Request.UrlReferrer != null && !string.IsNullOrEmpty(Request.UrlReferrer.AbsolutePath))
            {
                // The site root maps to the page named Home. Any other path is resolved through
                // its fixed URL, and a path with no fixed URL leaves PreviousPage unset.
                if (Request.UrlReferrer.AbsolutePath == "/")
                {
                    _webAnalytics.PreviousPage = _siteService.GetPage(SiteContext.Current.Site.Id, "Home");
                }
                else
                {
                    FixedUrl slug = _fixedUrlService.GetFixedUrl(Request.UrlReferrer.AbsolutePath);
                    if (slug != null)
                    {
                        _webAnalytics.PreviousPage = _pageService.GetPage(slug.PageId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for null, empty or non-numeric input without calling the service, which is
        /// how missing parent ids are skipped.
        /// </summary>
        private Category GetCategory(string categoryId)
        {
            Category category = null;

            int parsedCategoryId;
            if (int.TryParse(categoryId, out parsedCategoryId))
            {
                category = _categoryService.GetById(parsedCategoryId);
            }

            return category;
        }

        #region CMS-IF specific methods

        /// <summary>
        /// VerticalPlatform calls this method after creating the breadcrumb and adds the breadcrumb
        /// </summary>
        /// <returns>Breadcrumb object that is populated in this module</returns>
        public Breadcrumb GetBreadcrumb()
        {
            if (_category != null)
            {
                // Builds the trail from the category chain, stores it in a cookie through
                // SetBreadcrumbCookie, and then copies its links into the breadcrumb.
                BreadcrumbManager manager = new BreadcrumbManager(Request, Response);

                manager.PopulateBreadcrumbItems(_category, _parentCategory, _grandParentCategory);

                manager.SetBreadcrumbCookie();
                _breadcrumb.NavigationLinkList.AddRange(manager.GetNavigationLinks());
                _breadcrumb.IsDisplayCurrentPageAtTheEnd = false;

                // If it is a Home Page, Hide Current Page.
                if (_homePage)
                {
                    _breadcrumb.IsHideCurrentPage = true;
                }
            }
            else if (_homePage)
            {
                // Even without a category, the home page still hides its current-page entry.
                _breadcrumb.IsHideCurrentPage = true;
            }
            
            return _breadcrumb;
        }

        /// <summary>
        /// VerticalPlatform calls this method after creating the Web Analytics object and adds it
        /// </summary>
        /// <returns>WebAnalytics object that is populated in this module</returns>
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }

        public ContentMetadata GetContentMetadata()
        {
            // Reads _category.Id directly, so it expects OnLoad to have resolved the category
            // first.
            var contentMetadata = ServiceFactory.CreateService<ContentService>().GetContentMetadata((int)ContentType.Category, _category.Id);
            return contentMetadata;
        }

        #endregion
    }
}
