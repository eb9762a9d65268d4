/*
 * Renders a side-by-side comparison table of products as HTML and adds it to the control's
 * placeholders. OnLoad runs the steps in order. It reads the query string, keeps only enabled
 * products with their vendor data, loads module settings and hierarchical parameters, and then
 * writes every row into one string through a single HtmlTextWriter. Each row is a title cell
 * followed by one cell per compared product, always in the order of _compareProducts, so that
 * columns line up. Rows share the _alternateRow striping flag and the clickThroughTracking
 * builder, which collects tracking objects between BeginTrackingScript and EndTrackingScript. The
 * ids of products that got a primary lead button are collected along the way and then drive the
 * "request info for all" link. Page title, web analytics, breadcrumb and a startup script are
 * published through SiteContext and the provider interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.IO;
using System.Text;

using VerticalPlatform.Core;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Data.CompositeEntities;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Entities;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Collections;
using System.Diagnostics;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Wcag.WcagXhtml;
using ObmeMex.Modules.Articles;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// HorizontalMatrix Class for display the products
    /// based on the horizontal compare
    /// </summary>
    public class HorizontalMatrix : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider
    {
        /// <summary>
        /// Services are created once per control instance, and every render step reuses them.
        /// </summary>
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private LocationService _locationService = ServiceFactory.CreateService<LocationService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

        /// <summary>
        /// Application-relative path of the article list control that RenderRelatedArticles loads
        /// when related news is switched on.
        /// </summary>
        private const string ContentArticleControlPath = @"~/Modules/Article/ContentArticleList.ascx";
        /// <summary>
        /// Fallback text written into a cell whenever no action button or link could be rendered
        /// for a product.
        /// </summary>
        private const string InquireText = "Inquire";
        private WebAnalytics _webAnalytics = new WebAnalytics();
        private Breadcrumb _breadCrumb = new Breadcrumb();

        /// <summary>
        /// Cache behind ProductMatrixPosition; it stays empty until that property first parses the
        /// ppim query value.
        /// </summary>
        private Dictionary<int, int> _matrixPosition = new Dictionary<int, int>();
        /// <summary>
        /// Holds only enabled products, in the order the product service returned them. Every row
        /// iterates this collection, so it defines the column order of the whole table.
        /// </summary>
        ProductCollection _compareProducts = new ProductCollection();
        /// <summary>
        /// Subset of the compared products whose ids appeared in the fpids query value. These get
        /// featured actions and a dfp flag on their links.
        /// </summary>
        ProductCollection _featuredProducts = new ProductCollection();
        Category _category;
        bool _directClickThrough;
        /// <summary>
        /// Starts as the raw compare query value and is then rebuilt to hold only the enabled
        /// product ids, comma separated. Later service calls and the search-option row depend on
        /// the rebuilt form.
        /// </summary>
        string _compareProductIds;
        /// <summary>
        /// Raw parts of fpids split on commas without trimming, so they are compared to product ids
        /// as exact strings.
        /// </summary>
        string[] _featuredProductIds;
        /// <summary>
        /// Vendor information for all compared products, loaded once. Rows use it to look up
        /// manufacturers and sellers by product id.
        /// </summary>
        ProductVendorsInformationCollection _compareProductVendors;
        /// <summary>
        /// Text written in specification and search-option cells when a product has no value to
        /// show.
        /// </summary>
        string _blankSpecificationText;
        int? _descriptionTruncationLength;
        /// <summary>
        /// Shared striping flag flipped by RenderTableRowStartingTag, so alternation counts only
        /// the rows actually rendered.
        /// </summary>
        bool _alternateRow;
        ParameterManager _parameterManager;
        string _primaryLeadActionText;
        string _secondaryLeadActionText;
        string _directClickThroughActionText;
        /// <summary>
        /// Collects click-through tracking objects while rows render. The resulting code is emitted
        /// once by AddStartupScripts.
        /// </summary>
        ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        string _categoryId;
        bool? _displayCatalogNumber;
        bool? _displayCategoryDescription;
        bool? _hideProductDescription;
        bool _isPrinterFriendly;
        /// <summary>
        /// Thumbnail size for product images, and for vendor logos when the vendor content type
        /// supports it.
        /// </summary>
        ThumbImagesSize _imageSize;
        protected const string HaveCitationsCssClass = "haveCitations";
        protected const string NoCitationsCssClass = "noCitations";

        protected HyperLink lnkAllAction;
        protected PlaceHolder phProducts;
        protected PlaceHolder phRelatedArticles;

        public string ProductIds
        {
            get { return _compareProductIds; }
            set { _compareProductIds = value; }
        }

        public string CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        public int? DescriptionTruncationLength
        {
            get { return _descriptionTruncationLength; }
            set { _descriptionTruncationLength = value; }
        }

        public bool? DisplayCatalogNumber
        {
            get { return _displayCatalogNumber; }
            set { _displayCatalogNumber = value; }
        }

        public bool? DisplayCategoryDescription
        {
            get { return _displayCategoryDescription; }
            set { _displayCategoryDescription = value; }
        }

        public bool? HideProductDescription
        {
            get { return _hideProductDescription; }
            set { _hideProductDescription = value; }
        }

        public bool IsPrinterFriendly
        {
            get { return _isPrinterFriendly; }
            set { _isPrinterFriendly = value; }
        }

        /// <summary>
        /// Reads vpim as an integer and returns 0 when it is missing or not numeric. For example,
        /// "vpim=3" gives 3 and "vpim=x" gives 0. The value is passed with every click-through
        /// tracking object.
        /// </summary>
        private int MatrixVendorPosition
        {
            get {
                int position;
                if (!string.IsNullOrEmpty(Request.QueryString["vpim"]) && Int32.TryParse(Request.QueryString["vpim"], out position))
                {
                    return position;
                }
                return 0;
            }
        }
        /// <summary>
        /// Parses ppim lazily on first use into product id to position, in the format
        /// "pid_pos,pid_pos". For example, "12_1,15_2" gives {12:1, 15:2}. Parts without exactly
        /// one underscore, or with non-numeric halves, are skipped. If nothing valid is found the
        /// dictionary stays empty and the query value is parsed again on the next access. A product
        /// id that appears twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<int, int> ProductMatrixPosition
        {
            get
            {
                if (_matrixPosition.Count == 0 && !string.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    string[] positions = Request.QueryString["ppim"].Split(',');
                    foreach (string position in positions)
                    {
                        string[] keyValue = position.Split('_');
                        if (keyValue.Length == 2)
                        {
                            int pid, matrixPos;
                            if (int.TryParse(keyValue[0], out pid) &&
                                int.TryParse(keyValue[1], out matrixPos))
                            {

                                _matrixPosition.Add(pid, matrixPos);
                            }
                        }
                    }
                }
                return _matrixPosition;
            }
        }

        #region Protected method(s)

        /// <summary>
        /// Load method of the HorizontalMatrix.ascx page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Times the whole load so LogTime can record how long it took under the "Load" label.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            base.OnLoad(e);

            // The order matters here. Parameters need _compareProductVendors and _category, which
            // the query-string step fills. Rendering then needs _parameterManager and the action
            // texts set by PopulateParameters.
            PopulateEntitiesFromQueryStringParameters();
            PopulateSettings();
            PopulateParameters();

            // Printer-friendly output skips the page title and all click-through tracking.
            if(!_isPrinterFriendly)
            {
                PopulateTitle();
                // Tracking must begin before RenderProducts, because click-through and vendor-page
                // links add tracking objects while they render.
                clickThroughTracking.BeginTrackingScript(GetModuleInstanceId());
            }

            // The returned ids are the products whose primary lead button was rendered. They feed
            // the all-products lead link below.
            List<int> primaryLeadEnabledProducts = RenderProducts();

            if(!_isPrinterFriendly)
            {
                // Closes the tracking script only after every row has had a chance to add tracking
                // objects.
                clickThroughTracking.EndTrackingScript();
                PopulateWebAnalytics();
            }

            // Runs in printer-friendly mode too. There the list is always empty, because neither
            // the actions row nor the default action renders buttons, so the link ends up hidden.
            RenderAllProductsLeadAction(primaryLeadEnabledProducts);
            RenderRelatedArticles();

            if(!_isPrinterFriendly)
            {
                AddStartupScripts();
            }

            // Publishes a tab label under the key "{ModuleInstanceId}.TabTitle". With three
            // enabled products the value is "Products (3)".
            if(ModuleInstanceInformation != null)
            {
                string key = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ModuleInstanceId, "TabTitle");
                // _compareProducts holds only enabled products, so this count equals the number of
                // columns.
                string val = string.Format(CultureInfo.InvariantCulture, "Products ({0})", _compareProducts.Count(p => p.Enabled));

                SiteContext.Current.Properties.Add(key, val);
            }

            stopwatch.Stop();
            LogTime(Convert.ToInt32(stopwatch.ElapsedMilliseconds), "Load");
        }

        #endregion

        #region Private method(s)

        /// <summary>
        /// Method to populate entities from query string parameters
        /// </summary>
        private void PopulateEntitiesFromQueryStringParameters()
        {
            // Becomes true only if at least one enabled product survives. Otherwise the request is
            // redirected away.
            bool productAvailable = false;

            // A catid that is not numeric is still kept in _categoryId, but _category stays null
            // and can be filled later from the compared products.
            if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                _categoryId = Request.QueryString["catid"];
                var id = 0;
                if (int.TryParse(this._categoryId, out id))
                {
                    _category = _categoryService.GetById(id);
                }
            }

            if (!String.IsNullOrEmpty(Request.QueryString["compare"]))
            {
                _compareProductIds = Request.QueryString["compare"];
            }

            // fpids is split on commas exactly as given. For example, "5,6" marks products 5 and 6
            // as featured, while "5, 6" leaves " 6" unmatched.
            if (!String.IsNullOrEmpty(Request.QueryString["fpids"]))
            {
                string featuredProductIds = Request.QueryString["fpids"];
                if (!string.IsNullOrEmpty(featuredProductIds))
                {
                    _featuredProductIds = featuredProductIds.Split(',');
                }
            }

            // Products are loaded for the current user's location. When catid gave no category,
            // the category service picks one for the compared products.
            if (!String.IsNullOrEmpty(_compareProductIds))
            {
                var products = _productService.GetProducts(_compareProductIds, SiteContext.Current.CurrentUser.Location);
                if (_category == null)
                {
                    _category = _categoryService.GetCategoryForCompareProductsInSameCategory(_compareProductIds);
                }

                // Rebuilds the id list from enabled products only. For example, compare=4,7,9 with
                // product 7 disabled becomes "4,9". Vendor data and later spec and search-option
                // lookups then ignore disabled products.
                _compareProductIds = string.Empty;
                foreach (var product in products)
                {
                    if (product.Enabled)
                    {
                        _compareProducts.Add(product);
                        if (!string.IsNullOrEmpty(_compareProductIds))
                        {
                            _compareProductIds += ",";
                        }
                        _compareProductIds += product.Id.ToString(CultureInfo.InvariantCulture);
                        PopulateFeaturedProducts(product);
                    }
                }
                // Vendor information is fetched with the rebuilt id list, so it covers exactly the
                // columns of the table.
                _compareProductVendors = _productService.GetProductVendorsInformation(_compareProductIds, SiteContext.Current.CurrentUser.Location);
            }

            if (_compareProducts != null)
            {
                if (_compareProducts.Count(p => p.Enabled) > 0)
                {
                    productAvailable = true;
                }
            }

            // Response.Redirect with one argument ends the response by default, so the rendering
            // steps that divide by the product count do not run for an empty list.
            if (!productAvailable)
            {
                Response.Redirect(UrlBuilder.GetProductsUnavailablePage());
            }
        }
        /// <summary>
        /// Adds the product to _featuredProducts when its id text appears among the fpids parts.
        /// Nothing happens when fpids was absent.
        /// </summary>
        private void PopulateFeaturedProducts(Product product)
        {
            if (_featuredProductIds != null)
            {
                if (_featuredProductIds.Contains(product.Id.ToString()))
                {
                    _featuredProducts.Add(product);
                }
            }
        }
        /// <summary>
        /// Method to populate settings
        /// </summary>
        private void PopulateSettings()
        {
            // A parsable setting replaces any truncation length set through the property. An empty
            // or non-numeric setting leaves the property's value in place.
            string truncationLength = GetSetting("HorizontalMatrixProductDescriptionTruncateLength", string.Empty);
            int tl;
            if (!String.IsNullOrEmpty(truncationLength))
            {
                if (Int32.TryParse(truncationLength, out tl))
                {
                    _descriptionTruncationLength = tl;
                }
            }

            // Defaults to the _125 size. A setting that names no ThumbImagesSize member makes
            // Enum.Parse throw.
            string imageSizeString = GetSetting("HorizontalMatrixThumbnailImageSize", ThumbImagesSize._125.ToString());
            if (!String.IsNullOrEmpty(imageSizeString))
            {
                _imageSize = (ThumbImagesSize)Enum.Parse(typeof(ThumbImagesSize), imageSizeString);
            }
        }

        /// <summary>
        /// Method to populate the parameters in matrix majors
        /// </summary>
        private void PopulateParameters()
        {
            // Collects each vendor id once across all products' vendor entries. The
            // comma-separated list scopes the ParameterManager lookups.
            List<int> manufacturerIdList = new List<int>();
            foreach (ProductVendorsInformation productVendorInformation in _compareProductVendors)
            {
                foreach (ProductVendorInformation pvInfo in productVendorInformation.VendorInformation)
                {
                    if (!manufacturerIdList.Contains(pvInfo.Vendor.Id))
                    {
                        manufacturerIdList.Add(pvInfo.Vendor.Id);
                    }
                }
            }

            string manufacturerIdString = StringHelper.GetCommaSeparatedString<int>(manufacturerIdList, x => x);

            // With a known category the manager also resolves category-level and hierarchical
            // parameters for it. Without one, only the product and vendor scope is given.
            if (_category != null)
            {
                _parameterManager = new ParameterManager(SiteId, _category.Id, _compareProductIds, manufacturerIdString);
            }
            else
            {
                _parameterManager = new ParameterManager(SiteId, _compareProductIds, manufacturerIdString);
            }
            _blankSpecificationText = _parameterManager.GetHierarchicalCategoryParameter(ParameterType.HorizontalMatrixBlankSpecificationText);

            // Direct click-through is switched on only by a parameter value that parses as a
            // boolean. The button text then comes from a site parameter, with "Request Info" as
            // the default.
            var directClickThroughParo = _parameterManager.GetCategoryParameter(ParameterType.HorizontalMatrixDirectClickThrough);
            if (directClickThroughParo != null && !string.IsNullOrEmpty(directClickThroughParo.ParameterValue))
            {
                bool directClickThroughValue = false;
                if (bool.TryParse(directClickThroughParo.ParameterValue, out directClickThroughValue))
                {
                    _directClickThrough = directClickThroughValue;
                    _directClickThroughActionText = _parameterManager.GetSiteParameter(ParameterType.HorizontalMatrixDirectClickThroughOptionText);
                    if (string.IsNullOrEmpty(_directClickThroughActionText))
                    {
                        _directClickThroughActionText = "Request Info";
                    }
                }
            }

            // Primary and secondary lead button labels both default to "Get Quote" when the site
            // parameters are empty.
            _primaryLeadActionText = _parameterManager.GetSiteParameter(ParameterType.PrimaryLeadActionText);
            if (string.IsNullOrEmpty(_primaryLeadActionText))
            {
                _primaryLeadActionText = "Get Quote";
            }

            _secondaryLeadActionText = _parameterManager.GetSiteParameter(ParameterType.GetQuoteActionText);
            if (string.IsNullOrEmpty(_secondaryLeadActionText))
            {
                _secondaryLeadActionText = "Get Quote";
            }
        }

        /// <summary>
        /// Method to populate the page title
        /// </summary>
        private void PopulateTitle()
        {
            // Without a category the page title and description are left unchanged.
            if (_category != null)
            {
                Title = _category.Name;
                bool displayCategoryDescription = true;
                // Category description is shown unless DisplayCategoryDescription was explicitly
                // set to false.
                if (_displayCategoryDescription.HasValue)
                {
                    displayCategoryDescription = _displayCategoryDescription.Value;
                }
                if (displayCategoryDescription)
                {
                    SiteContext.Current.Description = _category.Description;
                }
                SiteContext.Current.CurrentPage.Title = _category.Name;
            }
        }

        /// <summary>
        /// Method to render the product table starting tag
        /// </summary>
        private void RenderProductTableStartingTag(HtmlTextWriter htmlWriter)
        {
            // Attributes queued with AddAttribute apply to the next RenderBeginTag call, so they
            // must come before the table tag is opened. RenderProducts closes this table.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "dataGrid");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "border-collapse:collapse;");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);
        }

        /// <summary>
        /// Method to render the products
        /// </summary>
        private List<int> RenderProducts()
        {
            // Renders the whole table into a string and adds it as a single LiteralControl. Row
            // methods open and close their own rows. The fixed call order below is the
            // top-to-bottom row order of the table.
            List<int> primaryLeadEnabledProducts = new List<int>();
            StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);


            // The div opened here and the table opened next are closed by the two RenderEndTag
            // calls after the rows.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderProductTableStartingTag(htmlWriter);
            RenderImages(htmlWriter);
            RenderManufacturerName(htmlWriter);
            RenderSellers(htmlWriter);
            RenderProductName(htmlWriter);
            RenderProductCitations(htmlWriter);
            RenderProductReviews(htmlWriter);
            RenderCatalogNumber(htmlWriter);
            RenderPrice(htmlWriter, primaryLeadEnabledProducts);
            RenderVendorProductPage(htmlWriter);
            RenderSpecifications(htmlWriter);
            RenderSearchGroupSearchOptions(htmlWriter);

            if(!_isPrinterFriendly)
            {
                // The actions row is left out of printer-friendly output. The price row still
                // shows "Inquire" in place of its default action.
                RenderActions(htmlWriter, primaryLeadEnabledProducts);
            }

            htmlWriter.RenderEndTag(); //</TABLE>
            htmlWriter.RenderEndTag(); //</DIV>
            // The markup is added as one literal, so nothing in the table is a server control with
            // state of its own.
            phProducts.Controls.Add(new LiteralControl(stringWriter.ToString()));
            htmlWriter.Dispose();
            stringWriter.Dispose();

            return primaryLeadEnabledProducts;
        }

        /// <summary>
        /// Method to render the title cell
        /// </summary>
        private void RenderTitleCell(HtmlTextWriter htmlWriter, string title)
        {
            // Title cells are the first column of every row. They use the same cell opener as
            // product cells plus the specificationTypes class.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specificationTypes");
            RenderProductCellStartingTag(htmlWriter);
            htmlWriter.Write(title);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to render the title cell
        /// </summary>
        private void RenderTitleCell(HtmlTextWriter htmlWriter, string title, int width)
        {
            // Width is written as a percentage. For example, 15 becomes "width:15%;".
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "width:" + width + "%;");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specificationTypes");
            RenderProductCellStartingTag(htmlWriter);
            htmlWriter.Write(title);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a self-contained img tag. Callers pass the product name as both title and alt
        /// text.
        /// </summary>
        private void RenderImage(HtmlTextWriter htmlWriter, string cssClass, string imageUrl, string title, string alterText)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, alterText);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to render images
        /// </summary>
        private void RenderImages(HtmlTextWriter htmlWriter)
        {
            RenderTableRowStartingTag(htmlWriter);

            // The title column takes 15% and the other 85% is split by integer division. With 3
            // products each cell gets 28%, and with 4 each gets 21%. The list is never empty here,
            // because the load redirects first.
            int titleCellWidth = 15;
            RenderTitleCell(htmlWriter, string.Empty, titleCellWidth);
            int cellWidth = ((100 - titleCellWidth) / _compareProducts.Count);
            foreach (var product in _compareProducts)
            {
                // Image choice falls through three levels. First comes the product image if its
                // display status is Show and it has one. Next comes the manufacturer logo under
                // the vendor display status. Last comes the site's "matrixdefault" image.
                Vendor manufacturer = _compareProductVendors.GetManufacturer(product.Id);
                RenderProductImageCellStartingTag(htmlWriter, "vendorLogo", cellWidth);

                bool imageRendered = false;
                string cssClass = string.Empty;
                string url = string.Empty;

                DisplayStatus productImageStatus = _parameterManager.GetHierarchicalProductDisplayStatusParameter(product.Id, manufacturer.Id, ParameterType.HorizontalMatrixDisplayProductImage);
                if (productImageStatus == DisplayStatus.Show && product.HasImage)
                {
                    imageRendered = true;
                    cssClass = "productImage";
                    url = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, product.Id, _imageSize);
                }

                // The vendor logo is tried whenever no product image was chosen.
                if (productImageStatus != DisplayStatus.Show ||
                        !imageRendered)
                {
                    DisplayStatus imageStatus = _parameterManager.GetVendorDisplayStatusParameter(manufacturer.Id, ParameterType.HorizontalMatrixDisplayCompanyImage);
                    if (imageStatus == DisplayStatus.Show && manufacturer.HasImage)
                    {
                        imageRendered = true;
                        cssClass = "vendorImage";
                        // The logo uses the module's thumbnail size only when the vendor content
                        // type offers that size. Otherwise it uses the vendor default size.
                        url = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, manufacturer.Id,
                            _mediaService.GetImageSizesForContentType(ContentType.Vendor).Any(size => size == _imageSize) ?
                            _imageSize : _mediaService.GetDefaultImagesSizeForContentType(ContentType.Vendor));
                    }
                }

                // The site default image is resolved with ResolveUrl and keeps an empty css class.
                if (!imageRendered)
                {
                    string defaultUrl = _mediaService.GetPublicSiteMediaContentImageAppPath(SiteContext.Current.Site.Code, "matrixdefault", _mediaService.GetDefaultImagesSizeForContentType(ContentType.Site));
                    url = ResolveUrl(defaultUrl);
                }

                RenderImage(htmlWriter, cssClass, url, product.Name, product.Name);
                htmlWriter.RenderEndTag(); //</TD>
            }
            htmlWriter.RenderEndTag(); //</TR>
        }

        /// <summary>
        /// Method to render the table row
        /// </summary>
        private void RenderTableRowStartingTag(HtmlTextWriter htmlWriter)
        {
            // The first rendered row is plain, the second gets alternatingRow, and so on. Because
            // the flag is a field, striping continues across every row method in table order.
            if (_alternateRow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "alternatingRow");
            }
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            _alternateRow = !_alternateRow;
        }

        /// <summary>
        /// Method to render the product cell starting tag in the grid
        /// </summary>
        private void RenderProductCellStartingTag(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productColumn");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
        }

        /// <summary>
        /// Method to render product image cell starting tag
        /// </summary>
        private void RenderProductImageCellStartingTag(HtmlTextWriter htmlWriter, string cssClass, int width)
        {
            // Image cells carry an explicit width so the product columns share the space left
            // beside the title cell.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "width:" + width + "%;");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass
        );
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
        }

        /// <summary>
        /// Method to display manufacturer name
        /// </summary>
        private void RenderManufacturerName(HtmlTextWriter htmlWriter)
        {
            // Two category-level switches control this row: one decides whether it appears at all,
            // the other whether each name links to the vendor detail page.
            DisplayStatus displayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayManufacturerName);
            DisplayStatus linkDisplayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayManufacturerNameAsLink);

            if (displayStatus == DisplayStatus.Show)
            {
                RenderTableRowStartingTag(htmlWriter);
                RenderTitleCell(htmlWriter, "Company");
                foreach (var product in _compareProducts)
                {
                    Vendor manufacturer = _compareProductVendors.GetManufacturer(product.Id);
                    RenderProductCellStartingTag(htmlWriter);
                    // The name shown is that of the manufacturer's parent vendor when it has one,
                    // so subsidiaries display under their parent company.
                    Vendor parentVendor = GetParentVendor(manufacturer);
                    if (linkDisplayStatus == DisplayStatus.Show)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, parentVendor.Name);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetVendorDetailPageUrl(parentVendor.Id));
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(parentVendor.Name);
                        htmlWriter.RenderEndTag(); //</A>
                    }
                    else
                    {
                        htmlWriter.Write(parentVendor.Name);
                    }
                    htmlWriter.RenderEndTag(); //</TD>
                }
                htmlWriter.RenderEndTag(); //</TR>
            }
        }

        private void RenderProductCitations(HtmlTextWriter htmlWriter)
        {
            // The row appears only if at least one product has citations. Once shown, every
            // product gets a cell, even an empty one.
            List<(Product, CitationCollection)> productsCitations = GetProductCitations(_compareProducts);
            if (productsCitations.Any(x => x.Item2.Any()))
            {
                RenderTableRowStartingTag(htmlWriter);
                RenderTitleCell(htmlWriter, "Citations");

                // Tuple deconstruction keeps each product paired with its own citation collection,
                // in column order.
                foreach ((Product product, CitationCollection citations) in productsCitations)
                {
                    RenderProductCellStartingTag(htmlWriter);
                    RenderCitationsCountCell(htmlWriter, product, citations);
                    htmlWriter.RenderEndTag(); // </TD>
                }

                htmlWriter.RenderEndTag(); // </TR>
            }
        }

        private void RenderProductReviews(HtmlTextWriter htmlWriter)
        {
            // The row appears only when at least one product has a rating record. Products without
            // one still get a cell with a link to write a review.
            List<(Product product, ContentRating productRating)> productsRatings = GetProductReviews(_compareProducts);
            if (productsRatings.Any(x => x.productRating != null))
            {
                RenderTableRowStartingTag(htmlWriter);
                RenderTitleCell(htmlWriter, "Reviews");

                foreach ((Product product, ContentRating productRating) in productsRatings)
                {
                    RenderProductCellStartingTag(htmlWriter);
                    RenderRatingCell(htmlWriter, product, productRating);
                    htmlWriter.RenderEndTag(); // </TD>
                }

                htmlWriter.RenderEndTag(); // </TR>
            }
        }

        /// <summary>
        /// Makes one citation service call per compared product and returns the pairs in column
        /// order.
        /// </summary>
        private List<(Product Product, CitationCollection Citations)> GetProductCitations(ProductCollection productList)
        {
            List<(Product, CitationCollection)> productCitations = new List<(Product, CitationCollection)>();
            CitationService citationService = ServiceFactory.CreateService<CitationService>();
            foreach (var product in _compareProducts)
            {
                productCitations.Add((product, citationService.GetCitationsByProductId(product.Id)));
            }

            return productCitations;
        }

        /// <summary>
        /// Writes a div containing an anchor. Products with citations get a count and an href to
        /// the citations section of their detail page. The others get an empty anchor with no href
        /// and the noCitations class.
        /// </summary>
        private void RenderCitationsCountCell(HtmlTextWriter htmlTextWriter, Product product, CitationCollection citations)
        {
            String citationsCount = string.Empty;
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationsCountCell");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (citations.Any())
            {
                // Counts above 1000 collapse to "(>1k)". For example, 42 becomes "(42)", 1000
                // stays "(1000)" and 1001 becomes "(>1k)".
                citationsCount = citations.Count > 1000 ? "(>1k)" : "(" + citations.Count.ToString() + ")";
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetProductDetailPageUrl(product.Id, new StringDictionary() { { "transferto", "citations" } }));
            }
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, citations.Any() ? HaveCitationsCssClass : NoCitationsCssClass);
            // Trim drops the trailing space when there is no count, giving the title "Citations".
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, ("Citations " + citationsCount).Trim());
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(citationsCount);
            htmlTextWriter.RenderEndTag(); // </a>
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Takes the first rating returned for each product, or null when there is none.
        /// RenderProductReviews treats null as "no rating".
        /// </summary>
        private List<(Product product, ContentRating productRating)> GetProductReviews(ProductCollection productList)
        {
            List<(Product product, ContentRating productRating)> productRatings = new List<(Product, ContentRating)>();
            ContentService contentService = ServiceFactory.CreateService<ContentService>();
            foreach (var product in _compareProducts)
            {
                ContentRating productRating = contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, product.Id.ToString(CultureInfo.InvariantCulture)).FirstOrDefault();
                productRatings.Add((product, productRating));
            }

            return productRatings;
        }

        /// <summary>
        /// Writes a linked rating widget. A product with ratings links to the reviews section of
        /// its detail page. One without links to the review list for the product and its
        /// manufacturer.
        /// </summary>
        private void RenderRatingCell(HtmlTextWriter htmlTextWriter, Product product, ContentRating productRating)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (productRating == null)
            {
                // A null rating is replaced by a new ContentRating, so the score and count below
                // can be read without null checks.
                productRating = new ContentRating();
            }

            string url;
            if (productRating.RatingCount > 0)
            {
                url = UrlBuilder.GetProductDetailPageUrl(product.Id, new StringDictionary() { { "transferto", "reviews" } });
            }
            else
            {
                // The manufacturer id is passed to the review list URL when found, and null
                // otherwise.
                Vendor vendor = _productService.GetManufacturer(product.Id);
                int? selectedCompanyId = null;
                if (vendor != null)
                {
                    selectedCompanyId = vendor.Id;
                }
                url = UrlBuilder.GetReviewTypeListUrl(product.Id, selectedCompanyId);
            }

            string title = "Product Reviews";

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
            // The score goes into a custom ratingScore attribute, formatted with the invariant
            // culture so the decimal separator does not depend on the server culture.
            htmlTextWriter.AddAttribute("ratingScore", productRating.Rating.ToString(CultureInfo.InvariantCulture));
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.RenderEndTag(); //end .rating

            // The "(n)" count is written only when there is at least one rating. For example, five
            // ratings show "(5)".
            if (productRating.RatingCount > 0)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write("(" + productRating.RatingCount + ")");
                htmlTextWriter.RenderEndTag(); //end .rating count
            }
            htmlTextWriter.RenderEndTag(); // </a>
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to get the parent vendor object
        /// </summary>
        private Vendor GetParentVendor(Vendor vendor)
        {
            // Goes up one level only. A vendor without ParentVendorId is returned as is, and
            // otherwise its parent is loaded by id.
            Vendor parentVendor = null;
            if (!vendor.ParentVendorId.HasValue)
            {
                parentVendor = vendor;
            }
            else
            {
                parentVendor = _productService.GetVendor(vendor.ParentVendorId.Value);
            }

            return parentVendor;

        }

        /// <summary>
        /// Joins the seller names with commas and lets StringHelper drop the trailing comma. For
        /// example, sellers A and B give "A,B".
        /// </summary>
        private string GetSellerNames(Product product)
        {
            VendorCollection sellerCollection = _compareProductVendors.GetSellers(product.Id);
            StringBuilder sellerName = new StringBuilder();
            foreach (var seller in sellerCollection)
            {
                sellerName.Append(seller.Name);
                sellerName.Append(",");
            }

            return StringHelper.RemoveEndingComma(sellerName.ToString());
        }

        /// <summary>
        /// Method to render sellers
        /// </summary>
        private void RenderSellers(HtmlTextWriter htmlWriter)
        {
            // The row needs the category-level display switch and at least one product with a
            // non-empty seller list. Every product then gets a cell, even if it is empty.
            DisplayStatus displayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplaySellers);
            if (displayStatus == DisplayStatus.Show)
            {
                List<string> sellerNameList = new List<string>();
                foreach (var product in _compareProducts)
                {
                    sellerNameList.Add(GetSellerNames(product));
                }
                int totalSellers = sellerNameList.Where(x => !string.IsNullOrEmpty(x)).Count();

                if (totalSellers > 0)
                {
                    RenderTableRowStartingTag(htmlWriter);
                    RenderTitleCell(htmlWriter, "Sellers");
                    foreach (var sellerName in sellerNameList)
                    {

                        RenderProductCellStartingTag(htmlWriter);
                        htmlWriter.Write(sellerName);
                        htmlWriter.RenderEndTag(); //END TD
                    }
                    htmlWriter.RenderEndTag(); //</TR>
                }
            }
        }

        /// <summary>
        /// Method to get the product url
        /// </summary>
        private string GetProductUrl(Product product)
        {
            // Adds ppim as "productId_position" to the detail page URL, using 0 when the position
            // is unknown. For example, product 12 at position 3 gives "12_3".
            StringDictionary parameters = new StringDictionary();
            int matrixPos = 0;
            if (ProductMatrixPosition.ContainsKey(product.Id))
            {
                matrixPos = ProductMatrixPosition[product.Id];
            }
            var productKeyValue = product.Id + "_" + matrixPos;
            parameters.Add("ppim", productKeyValue);
            return UrlBuilder.GetProductDetailPageUrl(product.Id, parameters);
        }

        private void PopulateWebAnalytics()
        {
            // Feeds the analytics object with each product plus its matrix position and
            // manufacturer, keyed by product id. The ContainsKey guards keep a product from being
            // added twice. This runs only outside printer-friendly mode.
            foreach (Product product in _compareProducts)
            {
                _webAnalytics.Products.Add(product);
                if (ProductMatrixPosition.ContainsKey(product.Id) && !_webAnalytics.MatrixPosition.ContainsKey(product.Id))
                {
                    _webAnalytics.MatrixPosition.Add(product.Id, ProductMatrixPosition[product.Id]);
                }
                Vendor manufacturer = _compareProductVendors.GetManufacturer(product.Id);
                if (!_webAnalytics.Vendors.ContainsKey(product.Id))
                {
                    _webAnalytics.Vendors.Add(product.Id, manufacturer);
                }
            }
        }

        /// <summary>
        /// Method to render the product name
        /// </summary>
        private void RenderProductName(HtmlTextWriter htmlWriter)
        {
            // The product name row is always rendered. Only the Hide status turns off links; any
            // other status renders the name as a link.
            DisplayStatus displayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayProductNameAsHyperlink);
            RenderTableRowStartingTag(htmlWriter);
            RenderTitleCell(htmlWriter, "Item");
            foreach (var product in _compareProducts)
            {
                RenderProductCellStartingTag(htmlWriter);
                if (displayStatus == DisplayStatus.Hide)
                {
                    htmlWriter.Write(product.Name);
                }
                else
                {
                    string productUrl = GetProductUrl(product);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productLink");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, product.Name);
                    // GetFeaturedProductUrl adds the featured flag to the ppim-bearing URL for
                    // featured products.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, GetFeaturedProductUrl(product, productUrl));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(product.Name);
                    htmlWriter.RenderEndTag(); //</A>
                }
                htmlWriter.RenderEndTag(); //</TD>
            }
            htmlWriter.RenderEndTag(); //</TR>
        }

        /// <summary>
        /// Method to render the catalog number
        /// </summary>
        private void RenderCatalogNumber(HtmlTextWriter htmlWriter)
        {
            // An explicitly set DisplayCatalogNumber property wins over the module setting. The
            // setting defaults to "True" and must equal "True" exactly, so "true" in lower case
            // turns the row off.
            bool displayCatalogNumber = false;
            if (DisplayCatalogNumber.HasValue)
            {
                displayCatalogNumber = DisplayCatalogNumber.Value;
            }
            else
            {
                displayCatalogNumber = GetSetting("HorizontalMatrixDisplayCatalogNumber", "True") == "True";
            }

            if (displayCatalogNumber)
            {
                // The row is skipped when no product has a catalog number. Once shown, products
                // without one get an empty cell.
                if (_compareProducts.Where(x => !String.IsNullOrEmpty(x.CatalogNumber)).Count() > 0)
                {
                    RenderTableRowStartingTag(htmlWriter);
                    RenderTitleCell(htmlWriter, "Catalog Number");
                    foreach (Product product in _compareProducts)
                    {
                        RenderProductCellStartingTag(htmlWriter);
                        htmlWriter.Write(product.CatalogNumber);
                        htmlWriter.RenderEndTag(); //</TD>
                    }
                    htmlWriter.RenderEndTag(); //</TR>
                }
            }
        }

        /// <summary>
        /// Method to render the price
        /// </summary>
        private void RenderPrice(HtmlTextWriter htmlWriter, List<int> primaryLeadEnabledProducts)
        {
            // Prices are hidden from anonymous users only when the site parameter equals "True",
            // which is the text of true.ToString(). Those users see a sign-in link instead.
            bool displayPriceWithoutAuthentication = true;
            string secureProduct = _parameterManager.GetSiteParameter(ParameterType.HorizontalMatrixMyAccountCompareSecure);
            if (secureProduct == true.ToString() && !SiteContext.Current.CurrentUser.Authenticated)
            {
                displayPriceWithoutAuthentication = false;
            }
            RenderTableRowStartingTag(htmlWriter);
            RenderTitleCell(htmlWriter, "Price");
            // Each price cell first holds the product's default action, or "Inquire", and then the
            // price below it.
            foreach (var product in _compareProducts)
            {
                RenderProductCellStartingTag(htmlWriter);
                // Vendor information is fetched again for this single product, and the entry
                // flagged as manufacturer supplies the vendor id and price list.
                ProductVendorInformation manufacturerInformation = _productService.GetProductVendorsInformation(product.Id.ToString(CultureInfo.InvariantCulture), SiteContext.Current.CurrentUser.Location).FirstOrDefault().VendorInformation.FirstOrDefault(p => p.ProductVendor.IsManufacturer);
                
                DisplayStatus priceDisplayStatus = _parameterManager.GetHierarchicalProductDisplayStatusParameter(product.Id, manufacturerInformation.Vendor.Id, ParameterType.HorizontalMatrixDisplayPrice);
                // A vendor whose listing limit is reached, or a product that hides its default
                // action, gets plain "Inquire" text in place of an action button.
                if (_parameterManager.GetBooleanParameterValue(ContentType.Vendor, manufacturerInformation.Vendor.Id, ParameterType.DisableWhenMaxListingTotalReached) ||
                    _parameterManager.GetBooleanParameterValue(ContentType.Product, product.Id, ParameterType.PrimaryLeadHideDefaultProductAction))
                {
                    htmlWriter.Write(InquireText);
                }
                else
                {
                    RenderDefaultAction(htmlWriter, product, manufacturerInformation, primaryLeadEnabledProducts);
                }

                // This site-wide switch is read for each product. When it equals "True" it
                // suppresses prices for every product in the row.
                bool disablePriceDisplayForProduct = _parameterManager.GetSiteParameter(ParameterType.HorizontalMatrixDisablePriceDisplayForProducts) == "True";
 
                // The price appears only when the hierarchical display status is Show and at least
                // one price entry exists. Only the first entry is used.
                if (priceDisplayStatus == DisplayStatus.Show && manufacturerInformation.PriceInformations.Count > 0 && !disablePriceDisplayForProduct)
                {
                    RenderPrice(htmlWriter, manufacturerInformation, displayPriceWithoutAuthentication);
                }
                htmlWriter.RenderEndTag(); //</TD>
            }
            htmlWriter.RenderEndTag(); //</TR>
        }

        /// <summary>
        /// Formats the first price as currency using the user's country culture and a currency
        /// symbol looked up for the price's currency and that country. Without a country, the
        /// symbol and culture stay empty.
        /// </summary>
        private void RenderPrice(HtmlTextWriter htmlWriter, ProductVendorInformation manufacturerInformation, bool displayPrice)
        {
            if (displayPrice)
            {
                string currencySymbol = String.Empty;
                string culture = String.Empty;

                Country currentCountry = SiteContext.Current.CurrentUser.Country;
                if (currentCountry != null)
                {
                    currencySymbol = _locationService.GetCurrencySymbol(manufacturerInformation.PriceInformations[0].Price.CurrencyId, currentCountry.Id);
                    if (!string.IsNullOrEmpty(currentCountry.CultureName))
                    {
                        culture = currentCountry.CultureName;
                    }
                }
                // An empty name gives the invariant culture. For example, 1234.5 with no country
                // then prints "1,234.50", since the symbol is empty.
                CultureInfo cultureInfo = null;
                try
                {
                    cultureInfo = new CultureInfo(culture);
                }
                catch (ArgumentException)
                {
                    cultureInfo = new CultureInfo(string.Empty);
                }
                // The culture created above is not read-only, so its currency symbol can be
                // replaced before formatting.
                cultureInfo.NumberFormat.CurrencySymbol = currencySymbol;
                htmlWriter.Write(String.Format(cultureInfo, "{0:c}", manufacturerInformation.PriceInformations[0].Price.Price));
            }
            else
            {
                // The sign-in link has href "#" and the loginlink class.
                RenderLink(htmlWriter, string.Empty, "Sign In to see prices", "Pricing Info", "loginlink", "#", false);
            }
        }

        /// <summary>
        /// The actions row is labelled with the direct click-through text when that mode is on, and
        /// with the primary lead text otherwise.
        /// </summary>
        private string GetActionRowTitle()
        {
            string actionRowTitle = string.Empty;
            if (_directClickThrough)
            {
                actionRowTitle = _directClickThroughActionText;
            }
            else
            {
                actionRowTitle = _primaryLeadActionText;
            }

            return actionRowTitle;
        }

        /// <summary>
        /// Method to render the actions
        /// </summary>
        private void RenderActions(HtmlTextWriter htmlWriter, List<int> primaryLeadEnabledProducts)
        {
            // Vendors at their listing limit show the site's inquire link text, or InquireText
            // when that is empty. Every other product gets its full action list.
            string inquireLinkText = _parameterManager.GetSiteParameter(ParameterType.InquireLinkText);

            RenderTableRowStartingTag(htmlWriter);
            RenderTitleCell(htmlWriter, GetActionRowTitle());
            foreach (var product in _compareProducts)
            {
                RenderProductCellStartingTag(htmlWriter);

                // Unlike the price row, this lookup uses the vendor information already loaded for
                // all products.
                ProductVendorInformation manufacturerInformation = _compareProductVendors.GetManufacturerInformation(product.Id);

                if (_parameterManager.GetBooleanParameterValue(ContentType.Vendor, manufacturerInformation.Vendor.Id, ParameterType.DisableWhenMaxListingTotalReached))
                {
                    if (string.IsNullOrEmpty(inquireLinkText))
                    {
                        inquireLinkText = InquireText;
                    }

                    htmlWriter.Write(inquireLinkText);
                }
                else
                {
                    RenderActions(htmlWriter, product, manufacturerInformation, primaryLeadEnabledProducts);
                }

                htmlWriter.RenderEndTag(); //</TD>
            }
            htmlWriter.RenderEndTag(); //</TR>
        }

        /// <summary>
        /// Method to render the actions
        /// </summary>
        private void RenderActions(HtmlTextWriter htmlWriter, Product product, ProductVendorInformation manufacturerInformation, List<int> primaryLeadEnabledProducts)
        {
            // The lead service resolves actions from this map of content type to id: product,
            // optional category, manufacturer and site.
            Dictionary<ContentType, int> controlContentIdMappings = new Dictionary<ContentType, int>();
            controlContentIdMappings.Add(ContentType.Product, product.Id);
            if (_category != null)
            {
                controlContentIdMappings.Add(ContentType.Category, _category.Id);
            }
            controlContentIdMappings.Add(ContentType.Vendor, manufacturerInformation.Vendor.Id);
            controlContentIdMappings.Add(ContentType.Site, base.SiteId);

            IEnumerable<ActionInformation> actionInfoCollection;
            // Featured products get the featured action set. All other products get every action
            // except the featured one.
            if (_featuredProducts.FirstOrDefault(p => p.Id == product.Id) == null)
            {
                actionInfoCollection = _leadService.GetActionInformationCollectionExceptFeaturedProductAction(controlContentIdMappings, SiteContext.Current.CurrentUser.Location, product.Id);
            }
            else
            {
                actionInfoCollection = _leadService.GetActionInformationCollectionForFeaturedProductAction(controlContentIdMappings, SiteContext.Current.CurrentUser.Location, product.Id);
            }

            bool atleastOneActionRendered = false;

            bool actionRendered = false;
            // When the product hides its default action, no action is rendered and the cell falls
            // back to InquireText.
            if (!_parameterManager.GetBooleanParameterValue(ContentType.Product, product.Id, ParameterType.PrimaryLeadHideDefaultProductAction))
            {
                // Numbering starts at 2 because the price row's default action uses action-1. It
                // increases only when an action actually renders, so classes stay consecutive:
                // with three candidates and the middle one skipped, the classes are action-2 and
                // action-3.
                int actionIndex = 2;
                foreach (ActionInformation actionInformation in actionInfoCollection)
                {
                    if (actionInformation != null && actionInformation.Action != null &&
                        actionInformation.ActionContent != null && actionInformation.ActionContent.Enabled)
                    {
                        actionRendered = RenderAction(htmlWriter, product, actionInformation, manufacturerInformation, primaryLeadEnabledProducts, actionIndex);
                        if (actionRendered)
                        {
                            actionIndex++;
                        }
                        // Any one rendered action is enough to suppress the "Inquire" fallback.
                        atleastOneActionRendered |= actionRendered;
                    }
                }
            }

            if (!atleastOneActionRendered)
            {
                htmlWriter.Write(InquireText);
            }
        }

        /// <summary>
        /// Method to render the default product lead action
        /// </summary>
        private void RenderDefaultAction(HtmlTextWriter htmlWriter, Product product, ProductVendorInformation manufacturerInformation, List<int> primaryLeadEnabledProducts)
        {
            // Printer-friendly output never renders actions here, so no product ids are added to
            // primaryLeadEnabledProducts.
            if (!_isPrinterFriendly)
            {
                // Both lookups run before the mode is checked, so direct click-through mode still
                // makes both lead service calls.
                ActionInformation defaultActionInfo = GetDefaultActionInfomation(product.Id, manufacturerInformation.Vendor.Id);
                ActionInformation featuredActionInfo = GetFeaturedActionInfomation(product.Id, manufacturerInformation.Vendor.Id);
                bool actionRendered = false;
                int actionIndex = 1;
                // Direct click-through mode replaces the default action with a link to the product
                // website.
                if (_directClickThrough)
                {
                    actionRendered = RenderDirectClickThroughAction(htmlWriter, product, manufacturerInformation, actionIndex);
                }
                else
                {
                    if (defaultActionInfo != null && defaultActionInfo.Action != null &&
                        defaultActionInfo.ActionContent != null && defaultActionInfo.ActionContent.Enabled)
                    {
                        // A featured product whose default action is a click-through uses its
                        // featured action in its place, provided that featured action exists, has
                        // content and is enabled.
                        if (defaultActionInfo.Action.ActionType == ActionType.ClickThroughText && _featuredProducts.FirstOrDefault(p => p.Id == product.Id) != null && featuredActionInfo != null && featuredActionInfo.Action != null &&
                            featuredActionInfo.ActionContent != null && featuredActionInfo.ActionContent.Enabled)
                        {
                            actionRendered = RenderAction(htmlWriter, product, featuredActionInfo, manufacturerInformation, primaryLeadEnabledProducts, actionIndex);
                        }
                        else
                        {
                            actionRendered = RenderAction(htmlWriter, product, defaultActionInfo, manufacturerInformation, primaryLeadEnabledProducts, actionIndex);
                        }
                    }
                }

                // The fallback covers a missing or disabled default action, a click-through with
                // no URL, and a lead action the vendor does not allow.
                if (!actionRendered)
                {
                    htmlWriter.Write(InquireText);
                } 
            }
            else
            {
                htmlWriter.Write(InquireText);
            }
        }

        /// <summary>
        /// Builds the same content map as the actions row and asks the lead service for the
        /// product's default action.
        /// </summary>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId)
        {
            Dictionary<ContentType, int> controlContentIdMappings = new Dictionary<ContentType, int>();
            controlContentIdMappings.Add(ContentType.Product, productId);
            controlContentIdMappings.Add(ContentType.Vendor, manufacturerId);

            if (_category != null)
            {
                controlContentIdMappings.Add(ContentType.Category, _category.Id);
            }
            controlContentIdMappings.Add(ContentType.Site, base.SiteId);

            return _leadService.GetDefaultActionInformation(controlContentIdMappings, SiteContext.Current.CurrentUser.Location, productId);
        }

        /// <summary>
        /// Same map as GetDefaultActionInfomation, but it returns the featured action, which
        /// RenderDefaultAction uses only for featured products.
        /// </summary>
        private ActionInformation GetFeaturedActionInfomation(int productId, int manufacturerId)
        {
            Dictionary<ContentType, int> controlContentIdMappings = new Dictionary<ContentType, int>();
            controlContentIdMappings.Add(ContentType.Product, productId);
            controlContentIdMappings.Add(ContentType.Vendor, manufacturerId);

            if (_category != null)
            {
                controlContentIdMappings.Add(ContentType.Category, _category.Id);
            }
            controlContentIdMappings.Add(ContentType.Site, base.SiteId);

            return _leadService.GetFeaturedActionInformation(controlContentIdMappings, SiteContext.Current.CurrentUser.Location, productId);
        }

        /// <summary>
        /// Renders nothing and returns false when the product has no website URL for this vendor
        /// and location. The caller then writes InquireText. These links are not added to
        /// clickThroughTracking.
        /// </summary>
        private bool RenderDirectClickThroughAction(HtmlTextWriter htmlWriter, Product product, ProductVendorInformation manufacturerInformation, int actionIndex)
        {
            bool actionRendered = false;
            string productWebsiteUrl = _urlService.GetProductWebsiteUrl(product.Id, manufacturerInformation.Vendor.Id, SiteContext.Current.CurrentUser.Location);
            // With index 1 the class is "button leadClickThrough action-1".
            string defaultClickthroughCssClass = "button leadClickThrough action-" + actionIndex;
            string defaultClickthroughText = _directClickThroughActionText;

            if (!string.IsNullOrEmpty(productWebsiteUrl))
            {
                RenderLink(htmlWriter, string.Empty, defaultClickthroughText, defaultClickthroughText, defaultClickthroughCssClass, productWebsiteUrl, false, true);
                actionRendered = true;
            }

            return actionRendered;
        }

        /// <summary>
        /// Method to render the action
        /// </summary>
        private bool RenderAction(HtmlTextWriter htmlWriter, Product product, ActionInformation actionInformation, ProductVendorInformation manufacturerInformation, List<int> primaryLeadEnabledProducts, int actionIndex)
        {
            // Only Lead and ClickThroughText actions can render. Any other action type returns
            // false, so the caller treats it as not rendered.
            bool actionRendered = false;
            switch (actionInformation.Action.ActionType)
            {
                case ActionType.Lead:
                    actionRendered = RenderLeadAction(htmlWriter, product, actionInformation, manufacturerInformation, primaryLeadEnabledProducts, actionIndex);
                    break;
                case ActionType.ClickThroughText:
                    actionRendered = RenderClickThroughAction(htmlWriter, product, actionInformation, manufacturerInformation, actionIndex);
                    break;
            }
            return actionRendered;
        }

        /// <summary>
        /// Method to render the lead action
        /// </summary>
        private bool RenderLeadAction(HtmlTextWriter htmlWriter, Product product, ActionInformation actionInformation, ProductVendorInformation manufacturerInformation, List<int> primaryLeadEnabledProducts, int actionIndex)
        {
            bool actionRendered = false;

            string actionText = string.Empty;
            string actionCssClass = string.Empty;
            string actionTitle = string.Empty;

            // Nothing is rendered unless the manufacturer's product-vendor link is lead enabled.
            // actionText then stays empty and the method returns false.
            if (manufacturerInformation.ProductVendor.LeadEnabled)
            {
                // The primary lead form also needs the vendor-level
                // HorizontalMatrixShowPrimaryLead switch. Its product id is recorded once for the
                // all-products link.
                if (actionInformation.Action.Name == "PrimaryLeadForm")
                {
                    if (_parameterManager.GetBooleanParameterValue(ContentType.Vendor, manufacturerInformation.Vendor.Id, ParameterType.HorizontalMatrixShowPrimaryLead))
                    {
                        actionText = "PrimaryLeadForm";
                        actionCssClass = "button requestInfoButton primary action-" + actionIndex;
                        actionTitle = _primaryLeadActionText;

                        if (!primaryLeadEnabledProducts.Contains(product.Id))
                        {
                            primaryLeadEnabledProducts.Add(product.Id);
                        }
                    }
                }
                else if (actionInformation.Action.Name == "SecondaryLeadForm")
                {
                    bool showSecondaryLeadForm = true;
                    // A vendor SecondaryActionEnabled value of "0" hides the secondary form. For
                    // actions attached at product level, the product-vendor ShowGetQuote flag then
                    // decides instead.
                    if(_productService.GetVendorParameter(manufacturerInformation.Vendor.Id, ParameterType.SecondaryActionEnabled).ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                    {
                        showSecondaryLeadForm = false;
                    }

                    if (actionInformation.ActionContent.ContentType == ContentType.Product)
                    {
                        showSecondaryLeadForm = manufacturerInformation.ProductVendor.ShowGetQuote;
                    }
                    
                    if (showSecondaryLeadForm)
                    {
                        actionText = "SecondaryLeadForm";
                        actionCssClass = "button requestInfoButton secondary action-" + actionIndex;
                        actionTitle = _secondaryLeadActionText;
                    }
                }
                else
                {
                    // Any other lead action uses its own title as label and adds its name as an
                    // extra css class.
                    actionText = actionInformation.Action.Title;
                    actionCssClass = "button requestInfoButton " + actionInformation.Action.Name + " action-" + actionIndex;
                    actionTitle = actionInformation.Action.Title;
                }
            }

            // actionText serves only as the "something to render" flag. The button label comes
            // from actionTitle.
            if (!String.IsNullOrEmpty(actionText))
            {
                int productMatrixPos = 0;
                if (ProductMatrixPosition.ContainsKey(product.Id))
                {
                    productMatrixPos = ProductMatrixPosition[product.Id];
                }
                string navigationUrl = string.Empty;
                if (_category != null)
                {
                    // The lead form URL carries "productId_position". For example, product 12 with
                    // no known position gives "12_0". The category and manufacturer are included
                    // only when a category is known.
                    navigationUrl = UrlBuilder.GetLeadFormUrl(SiteId, actionInformation.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), _category.Id, manufacturerInformation.Vendor.Id, (product.Id + "_" + productMatrixPos));
                }
                else
                {
                    navigationUrl = UrlBuilder.GetLeadFormUrl(SiteId, actionInformation.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), (product.Id + "_" + productMatrixPos));
                }

                RenderButton(htmlWriter, actionCssClass, actionTitle, navigationUrl);
                actionRendered = true;
            }

            return actionRendered;
        }

        /// <summary>
        /// Renders only when the action has a non-empty URL. The link id is
        /// "productId_actionId_moduleInstanceId", for example "12_7_0" when there is no instance
        /// information.
        /// </summary>
        private bool RenderClickThroughAction(HtmlTextWriter htmlWriter, Product product, ActionInformation actionInformation, ProductVendorInformation manufacturerInformation, int actionIndex)
        {
            bool actionRendered = false;
            if (actionInformation.ActionUrl != null && !String.IsNullOrEmpty(actionInformation.ActionUrl.Url))
            {
                string actionId = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", product.Id, actionInformation.Action.Id, GetModuleInstanceId());
                int productMatrixPos = 0;
                if (ProductMatrixPosition.ContainsKey(product.Id))
                {
                    productMatrixPos = ProductMatrixPosition[product.Id];
                }
                // Tracking objects are added in pairs: first the product context with its matrix
                // and vendor positions, then the action itself.
                clickThroughTracking.AddTrackingObject(_category, product, manufacturerInformation.Vendor, productMatrixPos, null, 0, false, MatrixVendorPosition);
                clickThroughTracking.AddTrackingObject(actionInformation.Action, false, false);

                string actionCssClass = "clickthrough action-" + actionIndex;

                RenderLink(htmlWriter, actionId, actionInformation.Action.Title,
                    actionInformation.Action.Title, actionCssClass, actionInformation.ActionUrl.Url, actionInformation.ActionUrl.NewWindow, true);
                actionRendered = true;
            }
            return actionRendered;
        }

        /// <summary>
        /// Method to render the button
        /// </summary>
        private void RenderButton(HtmlTextWriter htmlWriter, string cssClass, string text, string navigationUrl)
        {
            // Renders an input of type button that navigates by setting location.href in its
            // onclick handler. The URL is placed inside single quotes.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "location.href='" + navigationUrl + "'");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, text);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to render the link
        /// </summary>
        private void RenderLink(HtmlTextWriter htmlWriter, string id, string title, string text, string cssClass, string navigationUrl, bool newWindow, bool isClickThroughAction = false)
        {
            // The id and target attributes are optional. nofollow is added only for click-through
            // links whose URL UrlHelper reports as external. Note the parameter order: title comes
            // before the visible text.
            if (!string.IsNullOrEmpty(id))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }
            if (newWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            if (isClickThroughAction && UrlHelper.IsExternalUrl(navigationUrl))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigationUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(text); //link text
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to render the vendor product page
        /// </summary>
        private void RenderVendorProductPage(HtmlTextWriter htmlWriter)
        {
            // URLs are collected first so the row appears only when at least one product has a
            // vendor page. Products without one get an empty cell.
            DisplayStatus displayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayProductDetailsPage);
            if (displayStatus == DisplayStatus.Show)
            {
                Dictionary<int, Url> productUrls = new Dictionary<int, Url>();
                foreach (Product product in _compareProducts)
                {
                    Url url = _productService.GetProductUrl(product.Id, SiteContext.Current.CurrentUser.Location);
                    if (url != null)
                    {
                        productUrls.Add(product.Id, url);
                    }
                }
                if (productUrls.Count > 0)
                {
                    RenderTableRowStartingTag(htmlWriter);
                    RenderTitleCell(htmlWriter, "Vendor Product Page");
                    foreach (Product product in _compareProducts)
                    {
                        RenderProductCellStartingTag(htmlWriter);
                        if (productUrls.ContainsKey(product.Id))
                        {
                            Url url = productUrls[product.Id];
                            Vendor manufacturer = _compareProductVendors.GetManufacturer(product.Id);
                            // The -1 here matches the -1 id of the placeholder action that
                            // AddClickthroughTrackingCodeForProductwebSite registers for the same
                            // link.
                            string linkId = _leadService.CreateClickthroughLinkId(product.Id, -1, GetModuleInstanceId(), false, true);
                            // The link's href is the URL's UrlText. The title reads "Visit " plus
                            // that text, and the visible text is "Company Product Page".
                            RenderLink(htmlWriter, linkId, "Visit " + url.UrlText, "Company Product Page", "productLink clickthrough", url.UrlText, false, true);
                            AddClickthroughTrackingCodeForProductwebSite(product, manufacturer);
                        }
                        htmlWriter.RenderEndTag(); //</TD>
                    }
                    htmlWriter.RenderEndTag(); //</TR>

                }
            }
        }

        /// <summary>
        /// Registers tracking for a vendor product page link using a placeholder ClickThroughText
        /// action with id -1 and the title "Product Website", since no real action backs this link.
        /// </summary>
        private void AddClickthroughTrackingCodeForProductwebSite(Product product, Vendor vendor)
        {
            int productMatrixPos = 0;
            if (ProductMatrixPosition.ContainsKey(product.Id))
            {
                productMatrixPos = ProductMatrixPosition[product.Id];
            }
            clickThroughTracking.AddTrackingObject(_category, product, vendor, productMatrixPos, null, 0, false, MatrixVendorPosition);
            VerticalPlatform.Core.Data.Entities.Action action = new VerticalPlatform.Core.Data.Entities.Action();
            action.Id = -1;
            action.ActionType = ActionType.ClickThroughText;
            action.Title = "Product Website";
            clickThroughTracking.AddTrackingObject(action, false, true);
        }

        /// <summary>
        /// Method to render the specification
        /// </summary>
        private void RenderSpecification(HtmlTextWriter htmlWriter, SpecificationInformation specificationInformation)
        {
            // A specification row needs an enabled, visible type that is also enabled for the
            // category. Values are fetched for all compared products in one call.
            if (specificationInformation.SpecificationType.Enabled &&
                specificationInformation.SpecificationType.IsVisible &&
                specificationInformation.CategorySpecificationType.Enabled)
            {
                SpecificationCollection specificationCollection = _productService.GetSpecifications(_compareProductIds, specificationInformation.SpecificationType.Id.ToString(CultureInfo.CurrentCulture));
                if (specificationCollection != null)
                {
                    // The row is skipped when no product has an enabled, non-empty value for this
                    // type.
                    if (specificationCollection.Any(x =>  x.Enabled && !string.IsNullOrEmpty(x.SpecificationValue)))
                    {
                        bool hideSpec = false;
                        // The "description" type, matched case-insensitively, can be hidden
                        // through the HideProductDescription property. When the property is unset
                        // it is shown.
                        if (specificationInformation.SpecificationType.SpecType.ToLowerInvariant() == "description" && _hideProductDescription.HasValue)
                        {
                            hideSpec = _hideProductDescription.Value;
                        }

                        if (!hideSpec)
                        {
                            RenderTableRowStartingTag(htmlWriter);
                            string specType = string.Empty;
                            // With a known category, the category-specific display name is used as
                            // the row label when it has one. Otherwise the label is the type's own
                            // name.
                            if (_category != null && specificationInformation.CategorySpecificationType != null && !string.IsNullOrEmpty(specificationInformation.CategorySpecificationType.DisplayName))
                            {
                                specType = specificationInformation.CategorySpecificationType.DisplayName;
                            }
                            else
                            {
                                specType = specificationInformation.SpecificationType.SpecType;
                            }

                            RenderTitleCell(htmlWriter, specType);

                            foreach (var product in _compareProducts)
                            {
                                // Takes the first value whose ContentId is the product, or null.
                                // RenderSpecification then writes the blank text for null.
                                Specification specification = specificationCollection.Where(x => x.ContentId == product.Id).FirstOrDefault();
                                RenderSpecification(htmlWriter, specificationInformation.SpecificationType, specification);
                            }
                            htmlWriter.RenderEndTag(); //</TR>
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a truncation length set, writes the truncated HTML and, when text was cut, a hidden
        /// span with the full text plus a "... Read more" span. Without a length, the full value is
        /// written.
        /// </summary>
        private void RenderDescriptionSpecification(HtmlTextWriter htmlWriter, Specification specification)
        {
            if (_descriptionTruncationLength.HasValue)
            {
                string truncatedText = HtmlHelper.TruncateHtml(specification.SpecificationValue, _descriptionTruncationLength.Value);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "truncatedDesc");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(truncatedText);
                htmlWriter.RenderEndTag(); //</span #truncatedDesc>
                // The hidden full text and "Read more" appear only when truncation actually
                // shortened the value.
                if (specification.SpecificationValue.Length > truncatedText.Length)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "fullDesc");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.Write(specification.SpecificationValue);
                    htmlWriter.RenderEndTag();//</span #fullDesc>
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "seeMore");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "seeMoreBtn");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "cursor:pointer; color:blue; text-decoration:underline;");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.Write("... Read more");
                    htmlWriter.RenderEndTag();
                }
            }
            else
            {
                htmlWriter.Write(specification.SpecificationValue);
            }
        }


        /// <summary>
        /// Method to render the specification
        /// </summary>
        private void RenderSpecification(HtmlTextWriter htmlWriter, SpecificationType specificationType, Specification specification)
        {
            // A value is shown only when it is enabled, non-empty and has the Vendor bit set in
            // DisplayOptions. Any other case writes _blankSpecificationText.
            RenderProductCellStartingTag(htmlWriter);
            if (specification != null &&
                specification.Enabled &&
                !string.IsNullOrEmpty(specification.SpecificationValue)
                && (specification.DisplayOptions & (int)DisplayOption.Vendor) == (int)DisplayOption.Vendor)
            {
                if (specificationType.SpecType.ToLowerInvariant() == "description")
                {
                    RenderDescriptionSpecification(htmlWriter, specification);
                }
                else
                {
                    htmlWriter.Write(specification.SpecificationValue);
                }
            }
            else
            {
                htmlWriter.Write(_blankSpecificationText);
            }
            htmlWriter.RenderEndTag(); //</TD>
        }

        /// <summary>
        /// Returns the known category, or else the first category of each compared product, each id
        /// once. It is called for both the specification and search-group rows, so it repeats its
        /// lookups.
        /// </summary>
        private List<int> GetCategoryIds()
        { 
            List<int> categoryIds = new List<int>();
            if (_category != null)
            {
                categoryIds.Add(_category.Id);
            }
            else
            {
                //if no category found use the first category of each compared product
                foreach (var product in _compareProducts)
                {
                    CategoryCollection categoryCollection = _categoryService.GetCategoriesByProductId(product.Id);
                    if (categoryCollection.Count > 0 && !categoryIds.Contains(categoryCollection[0].Id))
                    {
                        categoryIds.Add(categoryCollection[0].Id);
                    }
                }
            }
            return categoryIds;
        }

        /// <summary>
        /// Method to render the specifications
        /// </summary>
        private void RenderSpecifications(HtmlTextWriter htmlWriter)
        {
            // Only specification types flagged ShowInHorizontalMatrix become rows, in the order
            // the service returns them.
            foreach (SpecificationInformation specificationInformation in _productService.GetSpecificationInformation(GetCategoryIds().ToArray()))
            {
                if (specificationInformation.CategorySpecificationType.ShowInHorizontalMatrix)
                {
                    RenderSpecification(htmlWriter, specificationInformation);
                }
            }
        }

        private void RenderSearchGroupSearchOptions(HtmlTextWriter htmlTextWriter)
        {
            // Finds the search groups marked for category display in these categories, each group
            // id once, and sorts them by name.
            CategorySearchGroupCollection displaySearchGroupsForCategories = _searchCategoryService.GetCategorySearchGroupsByCategoryIdDisplayOption(StringHelper.GetCommaSeparatedString(GetCategoryIds()), (int)DisplayOption.Category);
            List<SearchGroup> searchGroupsToDisplay = _searchCategoryService.GetSearchGroups(StringHelper.GetCommaSeparatedString(displaySearchGroupsForCategories.Select(csg => csg.SearchGroupId).Distinct())).OrderBy(sg => sg.Name).ToList();

            // One call returns the options for all products and groups, keyed by product id.
            Dictionary<int, SearchOptionCollection> productSearchOptions =
                _productService.GetProductSearchOptionsByProductIdListSearchGroupIdList(
                    _compareProductIds, StringHelper.GetCommaSeparatedString(searchGroupsToDisplay.Select(searchGroup => searchGroup.Id)));

            // Each group always gets a row, even when no product has an option in it; those cells
            // show the blank text.
            searchGroupsToDisplay.ForEach(delegate(SearchGroup searchGroup)
                    {
                        RenderTableRowStartingTag(htmlTextWriter);
                        RenderTitleCell(htmlTextWriter, searchGroup.Name);

                        // Columns follow the rebuilt _compareProductIds, which lists ids in the
                        // same order as _compareProducts, so cells line up with the other rows.
                        // The ids were built from product.Id values, so int.Parse gets only
                        // numeric parts.
                        _compareProductIds.Split(',').Select(int.Parse).ToList().ForEach(delegate(int id)
                        {
                            List<SearchOption> searchOptions = new List<SearchOption>();

                            if (productSearchOptions.ContainsKey(id))
                            {
                                searchOptions =
                                    productSearchOptions[id].Where(
                                        so => so.SearchGroupId == searchGroup.Id).ToList();
                            }

                            RenderSearchGroupSearchOptions(htmlTextWriter, searchOptions);
                        });

                        htmlTextWriter.RenderEndTag();
                    });
        }

        /// <summary>
        /// Writes one product cell: the option names joined by
        /// StringHelper.GetSpacedCommaSeparatedString, or the blank specification text when there
        /// are none.
        /// </summary>
        private void RenderSearchGroupSearchOptions(HtmlTextWriter htmlTextWriter, List<SearchOption> searchOptions)
        {
            RenderProductCellStartingTag(htmlTextWriter);
            if (searchOptions.Any())
            {
                htmlTextWriter.Write(StringHelper.GetSpacedCommaSeparatedString(
                    searchOptions.Select(so => so.Name)));
            }
            else
            {
                htmlTextWriter.Write(_blankSpecificationText);
            }
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Method to render the related articles
        /// </summary>
        private void RenderRelatedArticles()
        {
            // Related articles need a known category and the category-level display switch. The
            // loaded list is bound to that category.
            if (_category != null)
            {
                DisplayStatus contentArticleListControlDisplayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayRelatedNews);
                if (contentArticleListControlDisplayStatus == DisplayStatus.Show)
                {
                    ContentArticleList contentArticleListControl = (ContentArticleList)LoadControl(ContentArticleControlPath);

                    if (contentArticleListControl != null)
                    {
                        contentArticleListControl.ContentType = ContentType.Category;
                        contentArticleListControl.ContentId = _category.Id;
                        phRelatedArticles.Controls.Add(contentArticleListControl);
                    }
                }
            }
        }

        /// <summary>
        /// Method to render the all products lead action
        /// </summary>
        private void RenderAllProductsLeadAction(List<int> primaryLeadEnabledProducts)
        {
            // The "request info for all" link appears only when enabled and at least one primary
            // lead button was rendered. Otherwise the server link is hidden.
            DisplayStatus displayStatus = _parameterManager.GetHierarchicalCategoryDisplayStatusParameter(ParameterType.HorizontalMatrixDisplayLeadAllProducts);
            if (displayStatus == DisplayStatus.Show && primaryLeadEnabledProducts.Count() > 0)
            {
                string productIds = StringHelper.GetCommaSeparatedString(primaryLeadEnabledProducts, x=>x);
                string navigationUrl = string.Empty;

                // ppim is built only for products with a known position, and the leading comma is
                // removed afterwards. For example, products 4 and 9 with positions {4:1} give ids
                // "4,9" and ppim "4_1".
                StringBuilder productMatrixPos = new StringBuilder();
                foreach (var pId in primaryLeadEnabledProducts)
                {
                    if (ProductMatrixPosition.ContainsKey(pId))
                    {
                        productMatrixPos.Append(',');
                        productMatrixPos.Append(pId);
                        productMatrixPos.Append('_');
                        productMatrixPos.Append(ProductMatrixPosition[pId]);
                    }
                }
                if (productMatrixPos.Length > 0)
                {
                    productMatrixPos.Remove(0,1);
                }

                if (_category != null)
                {
                    navigationUrl = UrlBuilder.GetLeadFormUrl(SiteId, "PrimaryLeadForm", productIds, _category.Id, null, productMatrixPos.ToString());
                }
                else
                {
                    navigationUrl = UrlBuilder.GetLeadFormUrl(SiteId, "PrimaryLeadForm", productIds, productMatrixPos.ToString());
                }

                
                // The link text comes from a hierarchical category parameter and defaults to
                // "Request Info All".
                string requestInfoAllText = _parameterManager.GetHierarchicalCategoryParameter(ParameterType.HorizontalMatrixRequestInfoAllText);
                if (string.IsNullOrEmpty(requestInfoAllText))
                {
                    requestInfoAllText = "Request Info All";
                }

                lnkAllAction.Text = requestInfoAllText;
                lnkAllAction.NavigateUrl = navigationUrl;
            }
            else
            {
                lnkAllAction.Visible = false;
            }
        }

        /// <summary>
        /// Registers the tracking script once per page under the "HorizontalMatrix" key, and only
        /// when tracking code was produced. The ready handler attaches clickThroughTrack to
        /// .horizontalMatrixModule, and the collected tracking code follows it.
        /// </summary>
        private void AddStartupScripts()
        {
            string resourceName = "HorizontalMatrix";
            //Do not accidentally render it multiple times.
            if (!SiteContext.Current.PageScripts.ContainsKey(resourceName))
            {
                string trackingCode = clickThroughTracking.GetTrackingCode();
                if (!String.IsNullOrEmpty(trackingCode))
                {
                    string script = @"$(document).ready(function() {$("".horizontalMatrixModule"").clickThroughTrack({});});" + trackingCode;

                    SiteContext.Current.PageScripts.Add(resourceName, script);
                }
            }
        }

        #endregion Private method(s)

        #region IBreadcrumbProvider Members

        /// <summary>
        /// Builds the navigation links from the request and response. Each call appends them to the
        /// same _breadCrumb instance, so repeated calls add the links again.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            BreadCrumb.BreadcrumbManager breadcrumbManager = new BreadCrumb.BreadcrumbManager(this.Request, this.Response);
            breadcrumbManager.PopulateBreadcrumbItems();
            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }

        #endregion

        #region IWebAnalyticsProvider Members

        /// <summary>
        /// The category id and formatted name are added only when a category is known. Products,
        /// positions and vendors come from PopulateWebAnalytics during the load.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            if (_category != null)
            {
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            return _webAnalytics;
        }
        #endregion

        /// <summary>
        /// Returns 0 when no module instance information is available. This value appears in
        /// tracking ids and link ids.
        /// </summary>
        private int GetModuleInstanceId()
        {
            int moduleInstanceId = 0;

            if (ModuleInstanceInformation != null)
            {
                moduleInstanceId = ModuleInstanceId;
            }

            return moduleInstanceId;
        }

        /// <summary>
        /// Featured products get "dfp=true", joined with "&amp;" when the URL already has a query
        /// and with "?" otherwise. For example, "/p/12?ppim=12_3" becomes
        /// "/p/12?ppim=12_3&amp;dfp=true".
        /// </summary>
        public string GetFeaturedProductUrl(Product product, string productUrl)
        {
            if (_featuredProducts.FirstOrDefault(p => p.Id == product.Id) != null)
            {
                if (productUrl.Contains("?"))
                    productUrl += "&" + "dfp" + "=" + "true";
                else
                    productUrl += "?" + "dfp" + "=" + "true";
            }

            return productUrl;
        }
    }
}
