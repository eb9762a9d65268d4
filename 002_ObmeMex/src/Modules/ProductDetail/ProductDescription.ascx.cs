/*
 * Renders the description block of a product detail page, and builds the analytics, breadcrumb and
 * metadata data that other page parts read. OnLoad reads the product id from the query string and,
 * when it is positive, runs the steps in a fixed order: it fills the analytics object, queues a
 * page-view record, sets the titles, then renders the SEO description and the description into a
 * literal. SetWebAnalyticsData is the only place that assigns _product and _category, so
 * AddPageViewEntry, GetBreadcrumb and GetContentMetadata depend on it having run first. Some
 * query-string properties cache their parsed value in a field, while others parse the string again
 * on every read. The IsEmpty flag that OnLoad computes tells the host whether the module produced
 * no content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Enumerators;
using VerticalPlatform.Core.Data.SqlServer;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using System.Globalization;
using System.Diagnostics;
using ObmeMex.BreadCrumb;
using VerticalPlatform.Core.Helpers;

namespace ObmeMex.Modules.ProductDetail
{
    /// <summary>
    /// GetBreadcrumb, GetWebAnalytics and GetContentMetadata return state built during OnLoad, so
    /// they give empty or null results when no product id was given.
    /// </summary>
    public class ProductDescription : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IContentMetadataProvider
    {
        #region Constants

        private const string DefaultBackToMatrixText = "Back to Matrix";

        #endregion

        #region Services

        /// <summary>
        /// Filled by GetBreadcrumb. AddRange appends, so each call adds its navigation links to
        /// those already present.
        /// </summary>
        private readonly Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Populated in SetWebAnalyticsData and handed out unchanged by GetWebAnalytics.
        /// </summary>
        private readonly WebAnalytics _webAnalytics = new WebAnalytics();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        #endregion

        #region Fields

        /// <summary>
        /// Lazily filled by the Manufacturer property.
        /// </summary>
        private Vendor _manufacturer;
        private Category _category;
        private Product _product;
        /// <summary>
        /// Keeps its last parsed value and stays 0 when "ppim" is absent or has fewer than two
        /// parts.
        /// </summary>
        private int _matrixPosition;
        private int _productId;
        private int _categoryId;
        private bool _hideWhenEmpty;
        /// <summary>
        /// Set in OnLoad and exposed through IsEmpty.
        /// </summary>
        private bool _isEmpty;
        private int _vendorGroupPosition;
        /// <summary>
        /// Stays null unless the search-option lookup returns an entry for this product.
        /// </summary>
        private SearchOptionCollection _productSearchOptions;
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private PageService _pageService = ServiceFactory.CreateService<PageService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

        protected Literal ltlDescription;
        #endregion

        #region Properties

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        /// <summary>
        /// Zero means "not read yet", so a valid pid is cached after the first parse. A missing,
        /// non-numeric or zero pid is parsed again on each access and yields 0, which OnLoad treats
        /// as "no product".
        /// </summary>
        private int ProductId
        {
            get
            {
                int value;
                if (_productId == 0 && !String.IsNullOrEmpty(Request.QueryString["pid"]) && Int32.TryParse(Request.QueryString["pid"], out value))
                {
                    _productId = value;
                }

                return _productId;
            }
        }

        private Vendor Manufacturer
        {
            get
            {
                // A null result is not cached, so when the product has no manufacturer every
                // access calls the service again.
                if (_manufacturer == null)
                {
                    _manufacturer = _productService.GetManufacturer(ProductId);
                }
                return _manufacturer;
            }
        }

        /// <summary>
        /// "ppim" is split on underscores and its second part is the matrix position, e.g. "5_3_2"
        /// gives 3. Unlike the TryParse-based properties, Convert.ToInt32 throws a FormatException
        /// on a non-numeric or empty part such as "5_x" or "5_".
        /// </summary>
        private int MatrixPosition
        {
            get
            {
                if (!String.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    string[] sequence = Request.QueryString["ppim"].Split('_');
                    if (sequence.Length >= 2)
                        _matrixPosition = Convert.ToInt32(sequence[1], CultureInfo.InvariantCulture);
                }
                return _matrixPosition;
            }
        }

        /// <summary>
        /// Reads the third part only when "ppim" has exactly three parts, e.g. "5_3_2" gives 2. For
        /// "5_3" the value stays 0.
        /// </summary>
        private int VendorGroupPosition
        {
            get
            {
                if (!String.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    string[] sequence = Request.QueryString["ppim"].Split('_');
                    if (sequence.Length == 3)
                        _vendorGroupPosition = Convert.ToInt32(sequence[2], CultureInfo.InvariantCulture);
                }
                return _vendorGroupPosition;
            }
        }

        /// <summary>
        /// Returns 0 when "vpim" is missing or not an integer.
        /// </summary>
        private int MatrixVendorPosition
        {
            get
            {
                int position;
                if (!String.IsNullOrEmpty(Request.QueryString["vpim"]) && Int32.TryParse(Request.QueryString["vpim"], out position))
                {
                    return position;
                }

                return 0;
            }
        }

        /// <summary>
        /// Any non-empty "firofb" value counts as true, including "0" or "false".
        /// </summary>
        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool result = false;
                if (!String.IsNullOrEmpty(Request.QueryString["firofb"]))
                    result = true;
                return result;
            }
        }

        /// <summary>
        /// "ncatid" wins over "catid". For example, ncatid=abc&amp;catid=12 falls through to 12.
        /// The value is cached once non-zero.
        /// </summary>
        private int CategoryId
        {
            get
            {
                int categoryId;
                if (_categoryId == 0)
                {
                    if (!String.IsNullOrEmpty(Request.QueryString["ncatid"]) && Int32.TryParse(Request.QueryString["ncatid"], out categoryId))
                    {
                        _categoryId = categoryId;
                    }
                    else if (!String.IsNullOrEmpty(Request.QueryString["catid"]) && Int32.TryParse(Request.QueryString["catid"], out categoryId))
                    {
                        _categoryId = categoryId;
                    }
                }
                return _categoryId;
            }
        }

        /// <summary>
        /// Comma-separated ids; SetWebAnalyticsData converts the commas to colons.
        /// </summary>
        private string MatrixSearchOptions
        {
            get { return Request.QueryString["soids"]; }
        }

        private string SearchText
        {
            get
            {
                return Request.QueryString["search"];
            }
        }

        #endregion

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            //------------------------------------------------------------------------------------
            //------                     Measuring Performance                            --------
            //------------------------------------------------------------------------------------
            Stopwatch sw = Stopwatch.StartNew();

            base.OnLoad(e);

            // Read before the branch because both the product and no-product paths consult it.
            _hideWhenEmpty = GetBooleanSetting(VerticalPlatform.Core.Constants.ModuleSettings.ProductDescriptionModuleHideWhenEmpty, false);
            
            // Analytics must run before AddPageViewEntry, which returns early unless
            // SetWebAnalyticsData has loaded _product.
            if (ProductId > 0)
            {

                //------------------------------------------------------------------------------------
                //------                     Measuring Performance                            --------
                //------------------------------------------------------------------------------------
                Stopwatch sw1 = Stopwatch.StartNew();

                // apply web analytics info
                SetWebAnalyticsData();

                //Adding record to the entity ContentPageView for analytics
                AddPageViewEntry();
                //------------------------------------------------------------------------------------
                //------                     Measuring Performance                            --------
                //------------------------------------------------------------------------------------
                sw1.Stop();
                LogTime((int)sw1.ElapsedMilliseconds, "ProductAnalytics And ViewEntry");

                // Runs independently of the analytics step; it uses only ProductId and CategoryId.
                SetTitle();

                //------------------------------------------------------------------------------------
                //------                     Measuring Performance                            --------
                //------------------------------------------------------------------------------------
                Stopwatch sw2 = Stopwatch.StartNew();

                // The SEO description is rendered first, so its div precedes the heading and
                // description div in the output.
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(CultureInfo.CurrentCulture)))
                {
                    RenderSeoDescription(htmlWriter);
                    RenderDescription(htmlWriter);

                    // The writer holds nothing only when neither specification had a value.
                    if (String.IsNullOrEmpty(htmlWriter.InnerWriter.ToString()))
                    {
                        _isEmpty = true;
                    }

                    // The literal is left unset only when the output is empty and the hide setting
                    // is on; otherwise even empty output is assigned.
                    if (!_isEmpty || !_hideWhenEmpty)
                    {
                        ltlDescription.Text = htmlWriter.InnerWriter.ToString();
                    }
                }
                //------------------------------------------------------------------------------------
                //------                     Measuring Performance                            --------
                //------------------------------------------------------------------------------------
                sw2.Stop();
                LogTime((int)sw2.ElapsedMilliseconds, "ProductDescription And ProductSEODescription");

            }
            else
            {
                // Without a product the literal is never touched, and the module reports empty
                // only when configured to hide.
                if (_hideWhenEmpty)
                {
                    _isEmpty = true;
                }
            }

            // Called after _isEmpty has its final value on both paths.
            UpdateDependentModules();
            //------------------------------------------------------------------------------------
            //------                     Measuring Performance                            --------
            //------------------------------------------------------------------------------------
            sw.Stop();
            // Total time, including base.OnLoad and every step above.
            LogTime((int)sw.ElapsedMilliseconds, "Load");
        }

        /// <summary>
        /// HtmlTextWriter.Write does not HTML-encode, so markup stored in the "description"
        /// specification reaches the page as HTML. Nothing, not even the heading, is written when
        /// the value is missing or empty.
        /// </summary>
        private void RenderDescription(HtmlTextWriter htmlWriter)
        {
            Specification specification = _productService.GetSpecification(ContentType.Product, ProductId, "description");
            if (specification != null && !String.IsNullOrEmpty(specification.SpecificationValue))
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                htmlWriter.Write("Description");
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "description");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write(specification.SpecificationValue);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Same raw write as RenderDescription, but with no heading and a "seoDescription" class.
        /// </summary>
        private void RenderSeoDescription(HtmlTextWriter htmlWriter)
        {
            Specification specification = _productService.GetSpecification(ContentType.Product, ProductId, "seo description");
            if (specification != null && !String.IsNullOrEmpty(specification.SpecificationValue))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "seoDescription");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write(specification.SpecificationValue);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Depends on _product set by SetWebAnalyticsData and silently skips the record when the
        /// product was not found.
        /// </summary>
        private void AddPageViewEntry()
        {
            if (_product == null)
                return;
            MessagingService _messagingService = ServiceFactory.CreateService<MessagingService>();
            // Fetched straight from the service, so the Manufacturer property's cache is not used
            // or filled here. VendorId stays unset when there is no manufacturer.
            Vendor manufacturer = _productService.GetManufacturer(ProductId);

            ContentPageView contentPageView = new ContentPageView();
            contentPageView.SiteId = _product.SiteId;
            contentPageView.PageId = SiteContext.Current.CurrentPage.Id;
            if (manufacturer != null)
                contentPageView.VendorId = manufacturer.Id;
            contentPageView.ContentTypeId = ContentType.Product;
            contentPageView.ContentId = ProductId;
            contentPageView.IP = IPAddressHelper.GetRequestIP(this.Request);
            // The numeric form is derived from the IP string just assigned, so these two lines
            // must stay in this order.
            contentPageView.IPNumeric = IPAddressHelper.IPAddressToNumber(contentPageView.IP);

            // Queued through the messaging service rather than written directly.
            _messagingService.QueueContentPageViewDetails(contentPageView);
        }

        /// <summary>
        /// Sets the web analytics data.
        /// </summary>
        private void SetWebAnalyticsData()
        {
            // The id list holds this single product, and the result is keyed by product id.
            // _productId can be read directly below because the ProductId getter has just cached
            // it.
            Dictionary<int, SearchOptionCollection> options = _productService.GetSearchOptionsByProductIdList(ProductId.ToString());
            if (options.ContainsKey(_productId))
            {
                _productSearchOptions = options[_productId];
            }

            // Both fields are assigned only here, and later page parts rely on them.
            _category = _categoryService.GetById(CategoryId);
            _product = _productService.GetProduct(ProductId);
            
            if (_category != null)
            {
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            if (_product != null)
            {
                //---------------------------
                //   BASED ON BRD 3.1.4.38
                //  If a featured product adquire a free listing
                //  in a category that is not the one that was assigned as featured
                //  This product should be registered as free listing because is not 
                //  rendered in the 'featured' space because its participating in another 
                //  category different to its 'featured' category.
                //   
                //  In this cased, we 'reset' the rank to 2 (Free Lisiting) to track properly
                //  analytics for these products.
                if (_product.Rank == 3 || _product.Rank == 4)
                {
                    // its in featured spot in the page but its actually
                    // a free listing for this category (its, rendered inside a matrix)
                    if (FeaturedItemRenderedOutsideFeaturedBlock)
                        _product.Rank = 2;
                 }
              

                // The three position values default to 0 when their query-string parameters are
                // absent.
                _webAnalytics.ProductId = _product.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.Products.Add(_product);

                _webAnalytics.ProductName = WebAnalytics.FormatWebAnalyticsVariable(_product.Name);
                _webAnalytics.MatrixPosition.Add(_product.Id, MatrixPosition);
                _webAnalytics.VendorGroupPosition.Add(_product.Id, VendorGroupPosition);
                _webAnalytics.MatrixVendorPosition.Add(_product.Id, MatrixVendorPosition);
            }

            // Each Manufacturer read hits the service once when a vendor exists, thanks to the
            // cache.
            if (Manufacturer != null)
            {
                _webAnalytics.VendorId = Manufacturer.Id.ToString(CultureInfo.InvariantCulture);

                if (_product != null)
                {
                    _webAnalytics.Vendors.Add(_product.Id, Manufacturer);
                }

                _webAnalytics.VendorName = WebAnalytics.FormatWebAnalyticsVariable(Manufacturer.Name);
            }

            //get the referer URL and its matching page object - the path is used to lookup in the FixedURL table.
            if (Request.UrlReferrer != null && !String.IsNullOrEmpty(Request.UrlReferrer.AbsolutePath))
            {
                if (Request.UrlReferrer.AbsolutePath == "/")//if the request referring URL is the root, then assign the "Home" page.
                {
                    _webAnalytics.PreviousPage = _siteService.GetPage(SiteContext.Current.Site.Id, "Home");
                }
                else
                {
                    // Any other referrer path is looked up as a fixed URL; PreviousPage stays
                    // unset when no match exists.
                    FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(Request.UrlReferrer.AbsolutePath);
                    if (fixedUrl != null)
                    {
                        _webAnalytics.PreviousPage = _pageService.GetPage(fixedUrl.PageId);
                    }
                }
            }

            //since the product detail may be accesses outside the context of the matrix,
            //we will need to pass the search option ids in order to register the click
            if (!String.IsNullOrEmpty(MatrixSearchOptions))
            {
                // For example, "12,15,20" becomes "12:15:20", the same separator used for the
                // product's own options below.
                _webAnalytics.SearchOptionIds = MatrixSearchOptions.Replace(",", ":");
            }

            //pass the product options
            if (_productSearchOptions != null)
            {
                // Joins the product's option ids with colons, e.g. options 4 and 9 give "4:9".
                _webAnalytics.ProductSearchOptionIds = _productSearchOptions.GetSeparatedString(option => option.Id, ":");
            }
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        private void SetTitle()
        {
            // The module title and the page's SEO title come from separate service calls, both
            // given CategoryId, which is 0 when no category id was supplied.
            Title = _productService.GetProductDetailHeaderContent(ProductId, CategoryId);
            SiteContext.Current.CurrentPage.Title = _productService.GetProductSeoTagContent(ProductId, CategoryId);
        }

        #endregion

        #region IBreadcrumbProvider Implementation

        /// <summary>
        /// Passes _product and _category as loaded during OnLoad, so both are null when no product
        /// id was given. Setting the cookie writes to the response.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            BreadcrumbManager manager = new BreadcrumbManager(Request, Response);
            manager.PopulateBreadcrumbItems(_product, _category);
            manager.SetBreadcrumbCookie();
            _breadCrumb.NavigationLinkList.AddRange(manager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        #endregion

        #region IWebAnalyticsProvider Implementation

        /// <summary>
        /// Returns the same instance filled during load; it is left unpopulated when no product id
        /// was given.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }
        #endregion

        #region IContentMetadataProvider Implementation

        /// <summary>
        /// Returns null unless both the product and the category were found. For example, a page
        /// without catid or ncatid gets null here when its category lookup fails.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            if (_product == null || _category == null)
                return null;
            return _contentService.GetProductMetadata(_product.Id, _category.Id, SiteContext.Current.CurrentPage.Id);
        }

        #endregion

    }
}
