/*
 * Renders the specification block of a product detail page as HTML and collects web-analytics data
 * for the same product. OnInit decides whether the current page is the disabled-product page and
 * reads the site flag for hiding prices. OnLoad then fills analytics, opens a click-through
 * tracking script, renders the markup into a string that goes into a literal, and registers
 * startup scripts. Query-string values are read lazily by private properties and cached in fields,
 * so several render steps share them. Fields such as _parameterManager, _priceLabelText and
 * _priceRendered are set partway through rendering and read by later steps, so the call order
 * inside RenderEnabledProductSpecifications matters.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Web.UI;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.Helpers;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using ObmeMex.Controls;
using ObmeMex.Modules.Matrix;
using ObmeMex.Modules.LeadForm;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.DataHelper;
using VerticalPlatform.Core.Web;
using MelraDex.Web.Api;

namespace ObmeMex.Modules.ProductDetail
{
    /// <summary>
    /// Module that also acts as analytics and breadcrumb provider. GetWebAnalytics and
    /// GetBreadcrumb return state that SetWebAnalyticsData fills during OnLoad, so callers get
    /// complete data only after OnLoad has run.
    /// </summary>
    public class ProductDetailSpecification : ModuleBase, IWebAnalyticsProvider, IBreadcrumbProvider
    {
        /// <summary>
        /// Caches the third underscore-separated token of "ppim". It stays null until a three-token
        /// value has been parsed, so the split is repeated on each read while it is null.
        /// </summary>
        private int? _vendorGroupPosition;
        /// <summary>
        /// True only when the HidePriceDisplay site parameter is exactly "True". It is set in
        /// OnInit, before any price is rendered.
        /// </summary>
        private bool _hidePriceInformationForSite;
        /// <summary>
        /// Created by InstantiateParameterManager while the enabled product view renders.
        /// RenderPrice and RenderDefaultActionList read it, so it must exist before either runs.
        /// </summary>
        private ParameterManager _parameterManager;
        /// <summary>
        /// Filled lazily by Manufacturer and overwritten directly by SetWebAnalyticsData.
        /// </summary>
        private Vendor _manufacturer;
        private Category _category;
        /// <summary>
        /// Loaded in SetWebAnalyticsData. SetTitle and GetBreadcrumb read it later, and its Rank
        /// may be rewritten there for analytics.
        /// </summary>
        private Product _product;
        /// <summary>
        /// Zero means the "pid" value is not yet parsed or could not be parsed. ProductId retries
        /// the parse on every read while this is zero.
        /// </summary>
        private int _productId;
        private int _categoryId;
        /// <summary>
        /// Taken from the product-vendor ShowGetQuote flag by SetParameterValues. It keeps its
        /// previous value when no product-vendor record is found.
        /// </summary>
        private bool _secondaryLeadEnabled;
        /// <summary>
        /// Category option read by SetParameterValues. When true, RenderLeadButton tries the
        /// product website URL before the lead form.
        /// </summary>
        private bool _directClickThrough;
        /// <summary>
        /// Text appended to the fallback price row when no action link could be rendered. It
        /// defaults to "Inquire".
        /// </summary>
        private string _leadsTurnedOffText;
        /// <summary>
        /// Raw "ppim" value. It keeps its last value when the query string lacks "ppim".
        /// </summary>
        private string _matrixPosition;
        private string _priceLabelText;
        private string _priceLabelHelpText;
        /// <summary>
        /// Set after the first price or sign-in link is written. Later RenderPrice calls then write
        /// nothing, so at most one price appears per module.
        /// </summary>
        private bool _priceRendered;
        /// <summary>
        /// Backing value for the "dfp" query flag.
        /// </summary>
        private bool _featuredProduct;
        /// <summary>
        /// Link id created for the extra tracked click-through action. AddStartupScripts writes it
        /// into page script.
        /// </summary>
        private string _quartyLinkId;
        /// <summary>
        /// Search options of the current product, taken from the lookup in SetWebAnalyticsData and
        /// reported to analytics as colon-joined ids.
        /// </summary>
        private SearchOptionCollection _productSearchOptions;
        /// <summary>
        /// Caches the second "ppim" token once ParseMatrixPosition has parsed it. A later change to
        /// "ppim" is not picked up.
        /// </summary>
        private int? _parsedMatrixPosition;
        /// <summary>
        /// True when the current page is named "ProductDisabled". It switches both product lookup
        /// and rendering to the reduced disabled view.
        /// </summary>
        private bool _isInProductDisabledPage;
        /// <summary>
        /// Receives the HTML that OnLoad renders into a string writer.
        /// </summary>
        protected Literal productDetailSpecificationLiteral;

        /// <summary>
        /// Re-parses "dfp" on every read when it is present. bool.TryParse writes false on failure,
        /// so "dfp=yes" gives false, while "dfp=True" or "dfp=true" gives true.
        /// </summary>
        private bool FeaturedProduct
        {
            get
            {
                if (!string.IsNullOrEmpty(Request.QueryString["dfp"]))
                {
                    bool.TryParse(Request.QueryString["dfp"], out _featuredProduct);
                }

                return _featuredProduct;
            }
        }

        /// <summary>
        /// For example "pid=123" yields 123 and caches it. "pid=abc" yields 0, and the parse is
        /// retried on the next read.
        /// </summary>
        private int ProductId
        {
            get
            {
                if (_productId == 0 && !string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    int.TryParse(Request.QueryString["pid"], out _productId);
                }

                return _productId;
            }
        }

        /// <summary>
        /// "ncatid" wins over "catid" when it parses. For example "ncatid=abc&amp;catid=7" gives 7.
        /// With neither value usable the result is 0 and is re-checked on each read.
        /// </summary>
        private int CategoryId
        {
            get
            {
                int value = 0;
                if (_categoryId == 0)
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out value))
                    {
                        _categoryId = value;
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out value))
                    {
                        _categoryId = value;
                    }
                }

                return _categoryId;
            }
        }

        /// <summary>
        /// Loaded once per module. A null result is not cached, so the lookup repeats on every read
        /// while the product has no manufacturer.
        /// </summary>
        private Vendor Manufacturer
        {
            get
            {
                if (_manufacturer == null)
                {
                    _manufacturer = _productService.GetManufacturer(ProductId);
                }

                return _manufacturer;
            }
        }

        /// <summary>
        /// Checks the _productId field rather than the ProductId property. "ppim" is therefore only
        /// read after ProductId has parsed a positive id, which SetWebAnalyticsData does at the
        /// start of OnLoad.
        /// </summary>
        private string MatrixPosition
        {
            get
            {
                if (_productId > 0 && !string.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    _matrixPosition = Request.QueryString["ppim"];
                }

                return _matrixPosition;
            }
        }

        /// <summary>
        /// True whenever "firofb" has any non-empty value. "firofb=0" also counts as true.
        /// </summary>
        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool isRenderedOutsideFeaturedBlock = false;
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    isRenderedOutsideFeaturedBlock = true;
                }

                return isRenderedOutsideFeaturedBlock;
            }
        }

        /// <summary>
        /// Needs "ppim" to split into exactly three tokens on '_'. For example "a_5_2" gives 2,
        /// while "a_5" gives 0 and is re-split on the next read. The value is fed into the
        /// per-product analytics maps.
        /// </summary>
        private int VendorGroupPosition
        {
            get
            {
                if (!string.IsNullOrEmpty(Request.QueryString["ppim"]) && _vendorGroupPosition == null)
                {
                    var data = Request.QueryString["ppim"].Split(new[] { '_' });
                    if (data.Length == 3)
                    {
                        _vendorGroupPosition = Convert.ToInt32(data[2], CultureInfo.InvariantCulture);
                    }
                }

                if (_vendorGroupPosition.HasValue)
                {
                    return _vendorGroupPosition.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Parsed fresh on each read from "vpim". A missing or non-numeric value gives 0.
        /// </summary>
        private int MatrixVendorPosition
        {
            get
            {
                int position;
                if (!string.IsNullOrEmpty(Request.QueryString["vpim"]) && int.TryParse(Request.QueryString["vpim"], out position))
                {
                    return position;
                }

                return 0;
            }
        }

        /// <summary>
        /// Raw comma-separated "soids" value. SetWebAnalyticsData turns the commas into colons.
        /// </summary>
        private string MatrixSearchOptions
        {
            get
            {
                return Request.QueryString["soids"];
            }
        }

        /// <summary>
        /// Reassigned by RenderVendorLink on each call.
        /// </summary>
        private Vendor Vendor { get; set; }
        private Product Product { get; set; }

        /// <summary>
        /// Returns an empty string for a null product, so callers can feed the result to
        /// GetSpecificationText.
        /// </summary>
        private static string GetProductName(Product product)
        {
            var productName = string.Empty;
            if (product != null)
            {
                productName = product.Name;
            }

            return productName;
        }

        private static string GetArchivedProductName(ArchivedProduct product)
        {
            var productName = string.Empty;
            if (product != null)
            {
                productName = product.ProductName;
            }

            return productName;
        }

        /// <summary>
        /// Attributes are queued before RenderBeginTag, because HtmlTextWriter attaches pending
        /// attributes to the next tag it opens. Only the first encode flag counts, and no flags
        /// means encoded text. For example a flag of false writes the value as raw HTML. The schema
        /// attribute is added only when both its name and its value are non-empty.
        /// </summary>
        private static void RenderSpanTag(HtmlTextWriter writer, string cssClass, string value, string schemaProperty, string schemaPropertyVal, params bool[] encode)
        {
            if (!String.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            if(!string.IsNullOrEmpty(schemaProperty) && !string.IsNullOrEmpty(schemaPropertyVal))
            {
                writer.AddAttribute(schemaProperty, schemaPropertyVal);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Span);

            if (encode != null && encode.Length > 0)
            {
                if (encode[0])
                {
                    writer.WriteEncodedText(value);
                }
                else
                {
                    writer.Write(value);
                }
            }
            else
            {
                writer.WriteEncodedText(value);
            }

            writer.RenderEndTag(); //End span tag
        }

        /// <summary>
        /// Renders one label/value list item. The alternative flag switches the row class so that
        /// rows alternate visually. The same encode flag applies to both the label span and the
        /// value span, and the schema attribute goes only on the value span.
        /// </summary>
        private static void RenderSingleSpecification(HtmlTextWriter writer, string key, string value, bool alternative, bool encode, string schemaProperty, string schemaPropertyVal)
        {
            string cssClass = "productDetailSpecRow clearfix";

            if (alternative == true)
            {
                cssClass = "productDetailSpecRow alternatingRow clearfix";
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);

            writer.RenderBeginTag(HtmlTextWriterTag.Li); //Begin li tag      
            RenderSpanTag(writer, "label_header", key, string.Empty, string.Empty, encode); //Render label            
            RenderSpanTag(writer, string.Empty, value, schemaProperty, schemaPropertyVal, encode); //Render value           
            writer.RenderEndTag(); //End li tag   
        }

        /// <summary>
        /// Renders a section div whose heading is the key, written without encoding, followed by
        /// the value span. The section is not a list row, so no alternating class applies.
        /// </summary>
        private static void RenderSingleSpecificationWithExpandedView(
                        HtmlTextWriter writer,
                        string key,
                        string value,
                        bool encode,
                        string schemaProperty,
                        string schemaPropertyVal)
        {
            string cssClass = "productDetailExpandedSpecRow clearfix";
            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Div); // Begin div tag     
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productDetailExpandedSpecHeader");
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write(key);
            writer.RenderEndTag();
            RenderSpanTag(writer, string.Empty, value, schemaProperty, schemaPropertyVal, encode); //Render value           
            writer.RenderEndTag(); //End div tag  
        }

        /// <summary>
        /// Emits an anchor whose text is the optional prefix. With an empty prefix the anchor is
        /// written with no text. Callers pass the action URL and id so that it mirrors the main
        /// action link.
        /// </summary>
        private static void RenderRequestInformationLink(HtmlTextWriter writer, string url,
            string informationLinkPrefix, bool newWindow, string id, string requestInfoClass)
        {
            if (!string.IsNullOrEmpty(id))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            if (!string.IsNullOrEmpty(requestInfoClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, requestInfoClass);
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);

            if (newWindow)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            if (!string.IsNullOrEmpty(informationLinkPrefix))
            {
                writer.Write(informationLinkPrefix);
            }

            writer.RenderEndTag();
        }

        /// <summary>
        /// A null product gives an empty catalog number. Callers then omit the catalog row.
        /// </summary>
        private static string GetProductCatalogNumber(Product product)
        {
            var catalogNumber = string.Empty;
            if (product != null)
            {
                catalogNumber = product.CatalogNumber;
            }

            return catalogNumber;
        }

        /// <summary>
        /// Same null rule as GetProductCatalogNumber, applied to an archived product.
        /// </summary>
        private static string GetArchivedProductCatalogNumber(ArchivedProduct product)
        {
            var catalogNumber = string.Empty;
            if (product != null)
            {
                catalogNumber = product.CatalogNumber;
            }

            return catalogNumber;
        }

        /// <summary>
        /// Substitutes the placeholder for null or empty values. For example actual "" with
        /// blankText "N/A" gives "N/A". Passing an empty placeholder lets callers detect a missing
        /// value.
        /// </summary>
        private static string GetSpecificationText(string actual, string blankText)
        {
            var specificationValue = actual;
            if (string.IsNullOrEmpty(specificationValue))
            {
                specificationValue = blankText;
            }

            return specificationValue;
        }

        /// <summary>
        /// Uses the same encode rule as RenderSpanTag, but places the optional help-icon anchor
        /// inside the span before closing it, so the icon sits next to the price label text.
        /// </summary>
        private void RenderPriceLabel(HtmlTextWriter writer, string cssClass, string value, params bool[] encode)
        {
            if (!String.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Span); //Begin span tag

            if (encode != null && encode.Length > 0)
            {
                if (encode[0])
                {
                    writer.WriteEncodedText(value);
                }
                else
                {
                    writer.Write(value);
                }
            }
            else
            {
                writer.WriteEncodedText(value);
            }

            RenderPriceLabelHelpText(writer);
            writer.RenderEndTag(); //End span tag
        }

        /// <summary>
        /// Reads the ProductId and CategoryId properties first, which also populates the cached
        /// fields that later lines and MatrixPosition depend on. It loads the category, product,
        /// manufacturer and search options. It then records ids, names, positions and vendor per
        /// product in the shared WebAnalytics object.
        /// </summary>
        private void SetWebAnalyticsData()
        {
            var searchOptions = this._productService.GetSearchOptionsByProductIdList(this.ProductId.ToString());
            this._category = this._categoryService.GetById(this.CategoryId);
            this._product = this._productService.GetProduct(this.ProductId);
            this._manufacturer = this._productService.GetManufacturer(this.ProductId);
            
            // The search-option result is keyed by product id. The field can be used here because
            // ProductId has just populated it.
            if (searchOptions.ContainsKey(this._productId))
            {
                this._productSearchOptions = searchOptions[this._productId];
            }

            if (this._category != null)
            {
                this._webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                this._webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(this._category.Name);
            }

            if (this._product != null)
            {
                // Ranks 3 and 4 are rewritten to 2 on the loaded product when "firofb" is present,
                // before the product is added to analytics.
                if (_product.Rank == 3 || _product.Rank == 4)
                {
                    if (this.FeaturedItemRenderedOutsideFeaturedBlock)
                    {
                        _product.Rank = 2;
                    }
                }
                _webAnalytics.ProductId = _product.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.Products.Add(_product);
                _webAnalytics.ProductName = WebAnalytics.FormatWebAnalyticsVariable(_product.Name);

                // Caches the parsed matrix position, so later tracking calls reuse the same
                // number.
                int matrixPosition = ParseMatrixPosition();

                _webAnalytics.MatrixPosition.Add(_product.Id, matrixPosition);
                _webAnalytics.VendorGroupPosition.Add(_product.Id, VendorGroupPosition);
                _webAnalytics.MatrixVendorPosition.Add(_product.Id, MatrixVendorPosition);
            }

            if (Manufacturer != null)
            {
                _webAnalytics.VendorId = Manufacturer.Id.ToString(CultureInfo.InvariantCulture);
                if (_product != null)
                {
                    _webAnalytics.Vendors.Add(_product.Id, Manufacturer);
                }

                _webAnalytics.VendorName = WebAnalytics.FormatWebAnalyticsVariable(Manufacturer.Name);
            }

            // set previous page
            if (Request.UrlReferrer != null && !string.IsNullOrEmpty(Request.UrlReferrer.AbsolutePath))
            {
                // A referrer at the site root maps to the page named "Home". Other referrer paths
                // are resolved through the fixed-URL table, and an unknown path leaves
                // PreviousPage unset.
                if (Request.UrlReferrer.AbsolutePath == "/")
                {
                    this._webAnalytics.PreviousPage = _siteService.GetPage(SiteContext.Current.Site.Id, "Home");
                }
                else
                {
                    var fixedUrl = _fixedUrlService.GetFixedUrl(Request.UrlReferrer.AbsolutePath);
                    if (fixedUrl != null)
                    {
                        this._webAnalytics.PreviousPage = _pageService.GetPage(fixedUrl.PageId);
                    }
                }
            }

            // set search option ids
            if (!string.IsNullOrEmpty(this.MatrixSearchOptions))
            {
                // For example "12,34" becomes "12:34".
                this._webAnalytics.SearchOptionIds = this.MatrixSearchOptions.Replace(",", ":");
            }

            if (this._productSearchOptions != null)
            {
                // Joins the product's own search-option ids with ':'.
                this._webAnalytics.ProductSearchOptionIds = StringHelper.GetSeparatedString(this._productSearchOptions, option => option.Id, ":");
            }
        }

        /// <summary>
        /// Both flags must be set before OnLoad renders: the disabled-page flag chooses the product
        /// lookup and the layout, and the price flag controls RenderPrice.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SetIsInProductDisabledPage();
            SetHidePriceDisplaySettingForSite();
        }

        /// <summary>
        /// The comparison is case-sensitive, so "true" or a missing parameter leaves prices
        /// visible.
        /// </summary>
        private void SetHidePriceDisplaySettingForSite()
        {
            SiteParameter parameter = _siteService.GetSiteParameter(SiteId, ParameterType.HidePriceDisplay);
            if (parameter != null)
            {
                string value = parameter.ParameterValue;

                _hidePriceInformationForSite = value == "True";
            }
        }
        
        /// <summary>
        /// Analytics run first because they load _product and _category, which SetTitle and the
        /// breadcrumb need. Tracking begins before rendering because render steps add tracking
        /// objects, and ends after it. AddStartupScripts comes last because it reads the tracking
        /// code, the link id and the price label set during rendering.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            var timer = new Stopwatch();
            timer.Start();
            base.OnLoad(e);
            SetWebAnalyticsData();
            clickThroughTracking.BeginTrackingScript(ModuleInstanceId);

            // Renders into an in-memory writer and then copies the whole string into the literal,
            // so a PageNotFoundException thrown mid-render leaves no partial markup.
            var writer = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture));
            RenderModule(writer);
            productDetailSpecificationLiteral.Text = writer.InnerWriter.ToString();

            clickThroughTracking.EndTrackingScript();
            AddStartupScripts();
            UpdateDependentModules();
            timer.Stop();

            // Load time is logged with the category and product ids as attributes.
            var attributes = new StringDictionary();
            attributes.Add("CategoryId", CategoryId.ToString(CultureInfo.InvariantCulture));
            attributes.Add("ProductId", ProductId.ToString(CultureInfo.InvariantCulture));

            LogTime((int)timer.ElapsedMilliseconds, "Load", attributes);
        }

        /// <summary>
        /// Registers the product for click-through tracking. It then adds a second, locally built
        /// click-through action with fixed id 2001 and creates a link id for it, which
        /// AddStartupScripts later exposes to page script.
        /// </summary>
        private void AddQuartzyTracking(Product product, Vendor vendor, Category category)
        {
            int matrixPosition = ParseMatrixPosition();
            clickThroughTracking.AddTrackingObject(category, product, vendor, matrixPosition, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, this.MatrixVendorPosition);

            VerticalPlatform.Core.Data.Entities.Action quartzyAction = new VerticalPlatform.Core.Data.Entities.Action();
            quartzyAction.Id = 2001;
            quartzyAction.ActionType = ActionType.ClickThrough;
            quartzyAction.Title = "Add to Quartzy";

            clickThroughTracking.AddTrackingObject(quartzyAction);

            _quartyLinkId = _leadService.CreateClickthroughLinkId(product.Id, 2001, ModuleInstanceId);
        }

        /// <summary>
        /// Takes the second '_' token of "ppim" and caches it. For example "3_7" gives 7 and is
        /// cached, while "7" gives 0 and is not cached. A non-numeric second token caches 0. Once a
        /// value is cached, later calls return it without parsing.
        /// </summary>
        private int ParseMatrixPosition()
        {
            var matrixPosition = 0;
            if (!string.IsNullOrWhiteSpace(MatrixPosition) && _parsedMatrixPosition == null)
            {
                var positionTokens = MatrixPosition.Split('_');
                if (positionTokens.Length > 1)
                {
                    int.TryParse(positionTokens[1], out matrixPosition);
                    _parsedMatrixPosition = matrixPosition;
                }
            }
            else
            {
                if (_parsedMatrixPosition.HasValue)
                {
                    matrixPosition = _parsedMatrixPosition.Value;
                }
            }

            return matrixPosition;
        }

        /// <summary>
        /// Renders an action row. The label becomes the price label with its help icon when the key
        /// equals _priceLabelText. The value span holds the price, then the action link, then an
        /// optional information link. "nofollow" is added only for click-through actions whose URL
        /// is external.
        /// </summary>
        private void RenderSingleSpecificationLink(HtmlTextWriter writer, string key, string value, string url, bool alternative, bool encode, string linkClass, string id, String informationLinkPrefix, bool includeInformationLink, Product product, bool newWindow, string requestInfoClass, bool isClickThroughAction = false)
        {
            string cssClass = "productDetailSpecRow clearfix";
            if (alternative)
            {
                cssClass = "productDetailSpecRow alternatingRow clearfix";
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Li); //Begin li tag       

            if (key == _priceLabelText)
            {
                RenderPriceLabel(writer, "label_header", key, encode);
            }
            else
            {
                RenderSpanTag(writer, "label_header", key, string.Empty, string.Empty, encode); //Render label
            }

            // This span stays open across the price, the action link and the information link, and
            // is closed just before the list item.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "price");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            // The price is written only once per module, so a later action row shows the link
            // without a price.
            RenderPrice(product, writer, isDefaultActionAvailable: true);

            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (!string.IsNullOrEmpty(linkClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);
            }

            if (newWindow)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            // Lead-button rows use the default false for the click-through flag, so only
            // click-through links receive rel="nofollow".
            if (isClickThroughAction && UrlHelper.IsExternalUrl(url))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
            }

            if (!string.IsNullOrEmpty(id))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(value);
            writer.RenderEndTag();

            if (includeInformationLink && !string.IsNullOrEmpty(informationLinkPrefix))
            {
                RenderRequestInformationLink(writer, url, informationLinkPrefix, newWindow, id, requestInfoClass);
            }

            writer.RenderEndTag(); //End span tag 
            writer.RenderEndTag(); //End li tag     
        }

        /// <summary>
        /// Renders the company row. The schema attribute is placed on the value span, and
        /// RenderVendorLink decides whether the value becomes an anchor or plain text.
        /// </summary>
        private void RenderSingleSpecificationLink(HtmlTextWriter writer, string key, string value, string url, bool alternative, bool encode, string linkClass, string id
                        , string schemaProperty, string schemaPropertyVal)
        {
            string cssClass = "productDetailSpecRow clearfix";
            if (alternative)
            {
                cssClass = "productDetailSpecRow alternatingRow clearfix";
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Li); //Begin li tag      
            RenderSpanTag(writer, "label_header", key, string.Empty, string.Empty, encode); //Render label

            if (!string.IsNullOrEmpty(schemaProperty) && !string.IsNullOrEmpty(schemaPropertyVal))
            {
                writer.AddAttribute(schemaProperty, schemaPropertyVal);
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Empty);
            writer.RenderBeginTag(HtmlTextWriterTag.Span); //Begin span tag
            RenderVendorLink(writer, value, url, linkClass, id);
            writer.RenderEndTag(); //End span tag
            writer.RenderEndTag(); //End li tag      
        }

        /// <summary>
        /// When none of the four EnableLinkFor settings is "True", the link is always shown.
        /// Otherwise it is shown only when the manufacturer's rank matches an enabled setting. For
        /// example, with only featured enabled and a Standard-ranked vendor, plain text is written.
        /// A missing vendor or product also gives plain text once any setting is on.
        /// </summary>
        private void RenderVendorLink(HtmlTextWriter writer, string value, string url, string linkClass, string id)
        {
            var displayLink = false;
            // Reloads the manufacturer and product on each call and stores them in the Vendor and
            // Product properties.
            Vendor = _productService.GetManufacturer(ProductId);
            Product = _productService.GetProduct(ProductId);
            var enableMinimizedVendors = GetSetting("EnableLinkForMinimizedVendors", "False") == "True";
            var enableStandardVendors = GetSetting("EnableLinkForStandardVendors", "False") == "True";
            var enableFeaturedVendors = GetSetting("EnableLinkForFeaturedVendors", "False") == "True";
            var enableNoneRankedVendors = GetSetting("EnableLinkForNoneRankedVendors", "False") == "True";

            if (!(enableMinimizedVendors || enableStandardVendors || enableFeaturedVendors || enableNoneRankedVendors))
            {
                displayLink = true;
            }
            else if (Vendor != null && Product != null)
            {
                switch (Vendor.Rank)
                {
                    case (int)VendorRank.None:
                        if (enableNoneRankedVendors)
                        {
                            displayLink = true;
                        }
                        break;
                    case (int)VendorRank.Minimized:
                        if (enableMinimizedVendors)
                        {
                            displayLink = true;
                        }
                        break;
                    case (int)VendorRank.Standard:
                        if (enableStandardVendors)
                        {
                            displayLink = true;
                        }
                        break;
                    case (int)VendorRank.Featured:
                        if (enableFeaturedVendors)
                        {
                            displayLink = true;
                        }
                        break;
                }
            }

            if (displayLink)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
                if (!String.IsNullOrEmpty(linkClass))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);
                }

                if (!string.IsNullOrEmpty(id))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
                }

                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(value);
                writer.RenderEndTag();
            }
            else
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Builds a parameter manager scoped to the site, the category, the product and the given
        /// vendor, so the vendor must not be null. The site's lead-off text replaces "Inquire" when
        /// it is set.
        /// </summary>
        private void InstantiateParameterManager(Vendor vendor)
        {
            _parameterManager = new ParameterManager(SiteId, CategoryId, _productId.ToString(CultureInfo.InvariantCulture), vendor.Id.ToString(CultureInfo.InvariantCulture));
            var leadText = _parameterManager.GetSiteParameter(ParameterType.TurnedOffProductLeadText);
            if (string.IsNullOrEmpty(leadText))
            {
                leadText = "Inquire";
            }

            _leadsTurnedOffText = leadText;
        }
        
        /// <summary>
        /// Uses the live product when there is one, otherwise the archived record. When neither
        /// exists it throws PageNotFoundException with status 404 and the products-unavailable URL.
        /// The modified date is stored under "SchemaDateModified" in invariant short-date form
        /// (MM/dd/yyyy).
        /// </summary>
        private void RenderModule(HtmlTextWriter writer)
        {
            Product product = GetProduct();
            ArchivedProduct archivedProduct = null;
            if (product == null)
            {
                archivedProduct = _archivedProductService.GetArchivedProductByProductId(ProductId);
                if (archivedProduct == null)
                {
                    var url = UrlBuilder.GetProductsUnavailablePage();
                    throw new PageNotFoundException(404, "product unavailable", 404, url);
                }

                SiteContext.Current.Properties.Add("SchemaDateModified", archivedProduct.Modified.Date.ToString("d", CultureInfo.InvariantCulture));
            }
            else
            {
                SiteContext.Current.Properties.Add("SchemaDateModified", product.Modified.Date.ToString("d", CultureInfo.InvariantCulture));
            }
            
            // On the disabled page the title is set from the product or the archived record, the
            // reduced spec list is rendered, and no actions, prices or tracking follow.
            if (_isInProductDisabledPage)
            {
                SetTitle(archivedProduct);
                RenderDisabledProductSpecifications(writer, product, archivedProduct);
                return;
            }
            
            RenderEnabledProductSpecifications(writer, product);
        }

        /// <summary>
        /// Renders the header, Item, company and optional catalog rows. The vendor is the live
        /// product's manufacturer when a product exists, otherwise the vendor whose id is stored on
        /// the archived record. Company names resolve one level up to a parent vendor when one is
        /// set.
        /// </summary>
        private void RenderDisabledProductSpecifications(HtmlTextWriter writer, Product product, ArchivedProduct archivedProduct)
        {
            Vendor vendor = null;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productDetailUL");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productDetailSectionHeader clearfix");
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.WriteEncodedText("Product Specs");
            writer.RenderEndTag();

            string blankText = GetBlankSpecificationText();
            string productName = string.Empty;
            string productCatalogNumber = string.Empty;
            string companyName = string.Empty;

            if (product != null)
            {
                vendor = _productService.GetManufacturer(ProductId);
                productName = GetProductName(product);
                productCatalogNumber = GetProductCatalogNumber(product);
                companyName = GetCompanyName();
            }
            else if (archivedProduct != null)
            {
                vendor = _productService.GetVendor(archivedProduct.VendorId);
                productName = GetArchivedProductName(archivedProduct);
                productCatalogNumber = GetArchivedProductCatalogNumber(archivedProduct);
                companyName = GetCompanyName(vendor);
            }

            RenderSingleSpecification(writer, "Item", GetSpecificationText(productName, blankText), false, false, "itemprop", "name");
            
            // The VendorLabelName site parameter can rename the "Company" label. An empty value
            // keeps the default.
            SiteParameter param = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.VendorLabelName);
            string labelName = "Company";
            if(param != null && !string.IsNullOrEmpty(param.ParameterValue))
            {
                labelName = param.ParameterValue;
            }

            // The vendor-detail URL is built, and vendor.Id read, only when the setting is "True".
            // Otherwise the link target is "#".
            var navigationUrl = GetSetting("ProdcutSpecificationRedirectToVendorDetail", "False") == "True" ? UrlBuilder.GetVendorDetailPageUrl(vendor.Id) : "#";
            RenderSingleSpecificationLink(writer, labelName, GetSpecificationText(companyName, blankText), navigationUrl, true, true, "vendorProfileLink", string.Empty, "itemprop", "manufacturer");

            // The placeholder here is empty, so a product without a catalog number gets no row at
            // all.
            string temp = GetSpecificationText(productCatalogNumber, string.Empty);
            if (!string.IsNullOrEmpty(temp))
            {
                RenderSingleSpecification(writer, "Catalog Number", temp, false, true, "itemprop", "sku");
            }
            
            writer.RenderEndTag(); //End ul tag
        }

        /// <summary>
        /// Rendering order fixes the row sequence: Item, company, default action/price, optional
        /// secondary action, catalog number, specifications, white papers. The expanded sections,
        /// the compare button and tracking registration follow after the list closes. Alternating
        /// classes are threaded through the rows so they alternate after the optional rows.
        /// </summary>
        private void RenderEnabledProductSpecifications(HtmlTextWriter writer, Product product)
        {
            var manufacturer = this._productService.GetManufacturer(this.ProductId);
            var category = this._categoryService.GetById(this.CategoryId);

            IDictionary<string, string> productSpecificationListForExpandedView = this.GetProductSpecificationListForExpandedView();

            // These attributes are pending when the ul tag opens, so they land on the list element
            // for client script.
            writer.AddAttribute("data-vendor-name", manufacturer.Name);
            writer.AddAttribute("data-catalog-no", product.CatalogNumber);
            writer.AddAttribute("data-quantity", this.GetQuantitySpecificationValue());
            writer.AddAttribute("data-name", product.Name);
    
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productDetailUL");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productDetailSectionHeader clearfix");
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.WriteEncodedText("Product Specs");
            writer.RenderEndTag();

            // Must run before RenderDefaultActionList, which reads _parameterManager,
            // _priceLabelText and _leadsTurnedOffText.
            InstantiateParameterManager(manufacturer);
            LoadPriceDisplaySettings();

            ProductVendorCollection productVendorList = _productService.GetProductVendorsByProductId(product.Id);
            var isAllVendorsDisabled = false;
            if (!this._productService.IsAllActionsDisableProduct(product.Id))
            {
                foreach (var prod in productVendorList)
                {
                    if (!isAllVendorsDisabled && !this._productService.IsAllActionsDisable(prod.VendorId) && this._productService.LeadEnabled(prod.VendorId, prod.ProductId))
                    {
                        isAllVendorsDisabled = true;
                    }
                }
            }

            string blankText = GetBlankSpecificationText();

            RenderSingleSpecification(writer, "Item", GetSpecificationText(GetProductName(product), blankText), false, false, "itemprop", "name");
      
            SiteParameter param = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.VendorLabelName);
            string labelName = "Company";
            if (param != null && !string.IsNullOrEmpty(param.ParameterValue))
            {
                labelName = param.ParameterValue;
            }

            var navigationUrl = GetSetting("ProdcutSpecificationRedirectToVendorDetail", "False") == "True" ? UrlBuilder.GetVendorDetailPageUrl(manufacturer.Id) : "#";
            RenderSingleSpecificationLink(writer, labelName, GetSpecificationText(GetCompanyName(), blankText), navigationUrl, true, true, "vendorProfileLink", string.Empty, "itemprop", "manufacturer");

            RenderDefaultActionList(writer, product, manufacturer);
            // True only when a secondary row was rendered with the alternating class. For example,
            // with it the catalog row is non-alternating and the specs start alternating; without
            // it the catalog row alternates and the specs start non-alternating.
            var alternative = RenderSecondaryAction(writer, product, manufacturer);

            var temp = GetSpecificationText(GetProductCatalogNumber(product), string.Empty);
            if (!string.IsNullOrEmpty(temp))
            {
                // The catalog row flips the flag only when it is rendered, which keeps the colour
                // sequence unbroken.
                RenderSingleSpecification(writer, "Catalog Number", temp, !alternative, true, "itemprop", "sku");
                alternative = !alternative;
            }

            IDictionary<string, string> specifications = GetProductSpecificationList();
            // The first specification row takes the opposite of the last rendered row's state.
            var firstAlternative = !alternative;

            if (specifications != null && specifications.Count > 0)
            {
                foreach (var pair in specifications)
                {
                    RenderSingleSpecification(writer, pair.Key, GetSpecificationText(pair.Value, blankText), firstAlternative, false, string.Empty, string.Empty);
                    firstAlternative = !firstAlternative;
                }
            }

            // The white-papers row continues the alternation from where the specification rows
            // stopped.
            RenderDocumentList(writer, product, firstAlternative);
            writer.RenderEndTag(); //End ul tag

            // Expanded-view sections render as divs after the list closes, each with its heading
            // and value.
            if (productSpecificationListForExpandedView != null && productSpecificationListForExpandedView.Count > 0)
            {
                foreach (var pair in productSpecificationListForExpandedView)
                {
                    RenderSingleSpecificationWithExpandedView(writer, pair.Key, GetSpecificationText(pair.Value, blankText), false, string.Empty, string.Empty);
                    firstAlternative = !firstAlternative;
                }
            }

            RenderProductCompareButton(writer, product);
            // Tracking registration follows rendering and runs inside the tracking script that
            // OnLoad opened.
            AddQuartzyTracking(product, manufacturer, category);
        }

        /// <summary>
        /// Returns the value of the first specification whose type is a quantity, or an empty
        /// string. It feeds the data-quantity attribute.
        /// </summary>
        private string GetQuantitySpecificationValue()
        {
            SpecificationInformationCollection specificationInformations = this._productService.GetSpecificationInformation(ContentType.Product, this.ProductId);
            string quantityValue = string.Empty;
            SpecificationInformation quantitySpecificationInfo = specificationInformations.FirstOrDefault(x => x.SpecificationType.IsQuantity);
            if (quantitySpecificationInfo != null && quantitySpecificationInfo.Specification != null)
            {
                quantityValue = quantitySpecificationInfo.Specification.SpecificationValue;
            }

            return quantityValue;
        }

        /// <summary>
        /// Exact, case-sensitive page-name match.
        /// </summary>
        private void SetIsInProductDisabledPage()
        {
            _isInProductDisabledPage = (SiteContext.Current.CurrentPage.Name == "ProductDisabled");
        }

        /// <summary>
        /// Prefers the live product and category loaded in SetWebAnalyticsData. Otherwise it uses
        /// the archived record with the cached category. The module title gets the detail header
        /// content and the page title gets the SEO tag content.
        /// </summary>
        private void SetTitle(ArchivedProduct archivedProduct)
        {
            if (_product != null && _category != null)
            {
                Title = _productService.GetProductDetailHeaderContent(_product.Id, _category.Id);
                SiteContext.Current.CurrentPage.Title = _productService.GetProductSeoTagContent(_product.Id, _category.Id);

                return;
            }

            if (archivedProduct != null)
            {
                Title = _productService.GetProductDetailHeaderContent(archivedProduct, _category.Id);
                SiteContext.Current.CurrentPage.Title = _productService.GetProductSeoTagContent(archivedProduct, _category.Id);
            }
        }

        /// <summary>
        /// Parses the second "ppim" token independently of the ParseMatrixPosition cache. For
        /// example "x_4" gives data-matrixposition 4, and a missing or short value gives 0. The
        /// product id and position are emitted as data attributes for the compare script.
        /// </summary>
        private void RenderProductCompareButton(HtmlTextWriter writer, Product product)
        {
            var matrixPosition = 0;
            if (!string.IsNullOrWhiteSpace(MatrixPosition))
            {
                var positionTokens = MatrixPosition.Split('_');
                if (positionTokens.Length > 1)
                {
                    int.TryParse(positionTokens[1], out matrixPosition);
                }
            }

            string compareButtonContainerCssClass = "productDetailCompareContainer clearfix";
            writer.AddAttribute(HtmlTextWriterAttribute.Class, compareButtonContainerCssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "productDetailCompareButton");
            writer.AddAttribute("data-productid", product.Id.ToString(CultureInfo.InvariantCulture));
            writer.AddAttribute("data-matrixposition", matrixPosition.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText("Add to Compare List");
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
        
        /// <summary>
        /// Writes at most one price per module. With prices hidden, blank text is written only for
        /// the fallback row and nothing for action rows, and _priceRendered stays false there.
        /// Otherwise it uses the first vendor-information record for the user's location and its
        /// manufacturer entry. It renders the first price when the DisplayPercentDiscount status is
        /// ShowItem and at least one price exists.
        /// </summary>
        private void RenderPrice(Product product, HtmlTextWriter htmlWriter, bool isDefaultActionAvailable)
        {
            if (!_priceRendered)
            {
                if (_hidePriceInformationForSite)
                {
                    if (!isDefaultActionAvailable)
                    {
                        htmlWriter.Write(GetBlankSpecificationText());

                        return;
                    }
                }
                else
                {
                    var productVendorsInformation = _productService.GetProductVendorsInformation(product.Id.ToString(CultureInfo.InvariantCulture), SiteContext.Current.CurrentUser.Location).FirstOrDefault();
                    var productVendorInformation = productVendorsInformation.VendorInformation.FirstOrDefault(p => p.ProductVendor.IsManufacturer);
                    if (productVendorInformation == null)
                    {
                        return;
                    }
                    var hidePrice = _parameterManager.GetHierarchicalProductDisplayStatusParameter(product.Id, productVendorInformation.Vendor.Id, ParameterType.DisplayPercentDiscount);
                    if (hidePrice == DisplayStatus.ShowItem && productVendorInformation.PriceInformations.Count > 0)
                    {
                        var showPrice = true;

                        // When the site requires sign-in for pricing and the visitor is anonymous,
                        // a sign-in link replaces the amount.
                        if (_parameterManager.GetSiteParameter(ParameterType.ShowLeadButtonForAnyonyWhoHaveNotLoggedIn) == "True" && !SiteContext.Current.CurrentUser.Authenticated)
                        {
                            showPrice = false;
                        }

                        this.RenderPrice(htmlWriter, productVendorInformation.PriceInformations[0], showPrice);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the price as currency using the culture and currency symbol of the user's
        /// country. With no country or an unknown culture name, new CultureInfo("") gives the
        /// invariant culture. For example 12.5 with culture "en-US" and symbol "$" renders
        /// "$12.50". Either branch marks the price as rendered.
        /// </summary>
        private void RenderPrice(HtmlTextWriter htmlWriter, ProductVendorPriceInformation priceInformation, bool showPrice)
        {
            if (showPrice)
            {
                string currencySymbol = string.Empty;
                string cultureName = string.Empty;
                var country = SiteContext.Current.CurrentUser.Country;
                if (country != null)
                {
                    currencySymbol = _locationService.GetCurrencySymbol(priceInformation.Price.CurrencyId, country.Id);
                    if (!string.IsNullOrEmpty(country.CultureName))
                    {
                        cultureName = country.CultureName;
                    }
                }

                CultureInfo cultureInfo = null;
                try
                {
                    cultureInfo = new CultureInfo(cultureName);
                }
                catch (ArgumentException)
                {
                    cultureInfo = new CultureInfo(string.Empty);
                }

                cultureInfo.NumberFormat.CurrencySymbol = currencySymbol;
                htmlWriter.Write(string.Format(cultureInfo, "{0:c}", priceInformation.Price.Price));
            }
            else
            {
                RenderLink(htmlWriter, "loginlink", "Sign In to see prices", "Pricing Info", "#");
            }

            this._priceRendered = true;
        }

        /// <summary>
        /// Writes an anchor with the given class, tooltip and target. The caption is written
        /// without encoding.
        /// </summary>
        private void RenderLink(HtmlTextWriter htmlWriter, string cssClass, string title, string caption, string navigaionUrl)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigaionUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(caption);
            htmlWriter.RenderEndTag(); // End a tag
        }

        /// <summary>
        /// Loads the associated-documents user control for the product. Only when it has documents
        /// is its output rendered to a separate writer and inserted unencoded as the "White Papers"
        /// row value.
        /// </summary>
        private void RenderDocumentList(HtmlTextWriter writer, Product product, bool alternative)
        {
            AssociatedDocuments associatedDocuments = LoadControl("~/Controls/AssociatedDocuments.ascx") as AssociatedDocuments;
            if (associatedDocuments != null)
            {
                associatedDocuments.TargetContentType = ContentType.Product;
                associatedDocuments.ContentId = product.Id;
                associatedDocuments.RenderAssociatedDocuments();
                if (!associatedDocuments.IsEmpty)
                {
                    HtmlTextWriter documentWriter = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture));
                    associatedDocuments.RenderControl(documentWriter);
                    RenderSingleSpecification(writer, "White Papers", documentWriter.InnerWriter.ToString(), alternative, false, string.Empty, string.Empty);
                }
            }
        }

        /// <summary>
        /// The disabled page uses the location-independent lookup. Other pages filter by the user's
        /// location, so a product unavailable there returns null and falls back to the archived
        /// record.
        /// </summary>
        private Product GetProduct()
        {
            Product product;
            if (_isInProductDisabledPage)
            {
                product = _productService.GetProduct(ProductId);
            }
            else
            {
                product = _productService.GetProduct(ProductId, SiteContext.Current.CurrentUser.Location);
            }
            return product;
        }

        /// <summary>
        /// Returns the parent vendor's name when ParentVendorId is set, otherwise the vendor's own
        /// name. A null vendor gives an empty string.
        /// </summary>
        private string GetCompanyName(Vendor vendor)
        {
            var companyName = string.Empty;            
            var parent = GetParentVendor(vendor);
            if (vendor != null)
            {
                companyName = parent.Name;
            }

            return companyName;
        }

        /// <summary>
        /// Same resolution applied to the current product's manufacturer.
        /// </summary>
        private string GetCompanyName()
        {
            var companyName = string.Empty;
            Vendor current = _productService.GetManufacturer(ProductId);
            current = GetParentVendor(current);
            if (current != null)
            {
                companyName = current.Name;
            }

            return companyName;
        }

        /// <summary>
        /// Resolves only one level up. A null vendor, or one without a parent id, is returned as
        /// given.
        /// </summary>
        private Vendor GetParentVendor(Vendor vendor)
        {
            Vendor parent = null;
            if (vendor == null || !vendor.ParentVendorId.HasValue)
            {
                parent = vendor;
            }
            else
            {
                parent = _productService.GetVendor(vendor.ParentVendorId.Value);
            }

            return parent;
        }

        /// <summary>
        /// Keeps specifications that are visible, enabled, not description, SEO-description or
        /// expanded-view types, flagged for product detail, and allowed by the empty-value rule.
        /// The label is the enabled category display name when one is set. It falls back to the
        /// spec type name when there is no category override or the override is enabled but
        /// unnamed. A disabled override drops the spec. The first value wins for a duplicate label.
        /// </summary>
        private IDictionary<string, string> GetProductSpecificationList()
        {
            SpecificationInformationCollection specificationInformations = _productService.GetSpecificationInformation(ContentType.Product, ProductId);
            IDictionary<string, string> specifications = new Dictionary<string, string>();
            foreach (SpecificationInformation specificationInformation in specificationInformations)
            {
                if (specificationInformation.SpecificationType != null &&
                    specificationInformation.SpecificationType.IsVisible &&
                    specificationInformation.Specification != null &&
                    specificationInformation.Specification.Enabled &&
                    !specificationInformation.SpecificationType.IsDescription &&
                    !specificationInformation.SpecificationType.IsSeoDescription &&
                    !specificationInformation.SpecificationType.IsExpandedView &&
                    (specificationInformation.Specification.DisplayOptions & (int)SpecificationDisplayOption.ProductDetail) == (int)SpecificationDisplayOption.ProductDetail &&
                    EmptySpecificationDisplayStatus(specificationInformation))
                {
                    // Stores the category-specific type on the specification object itself before
                    // deciding which label to use.
                    specificationInformation.CategorySpecificationType = _categoryService.GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(CategoryId, specificationInformation.SpecificationType.Id);
                    if (specificationInformation.CategorySpecificationType != null &&
                        specificationInformation.CategorySpecificationType.Enabled &&
                        !string.IsNullOrEmpty(specificationInformation.CategorySpecificationType.DisplayName))
                    {
                        if (!specifications.ContainsKey(specificationInformation.CategorySpecificationType.DisplayName))
                        {
                            specifications.Add(specificationInformation.CategorySpecificationType.DisplayName, specificationInformation.Specification.SpecificationValue);
                        }
                    }
                    else if (specificationInformation.CategorySpecificationType == null || specificationInformation.CategorySpecificationType.Enabled)
                    {
                        if (!specifications.ContainsKey(specificationInformation.SpecificationType.SpecType))
                        {
                            specifications.Add(specificationInformation.SpecificationType.SpecType, specificationInformation.Specification.SpecificationValue);
                        }
                    }
                }
            }
            return specifications;
        }

        /// <summary>
        /// False only when the value is null or empty and the type does not allow empty display.
        /// For example an empty value with DisplayEmpty true still renders, showing the blank
        /// placeholder.
        /// </summary>
        private bool EmptySpecificationDisplayStatus(SpecificationInformation specInfo)
        {
            var displayStatus = true;
            if (string.IsNullOrEmpty(specInfo.Specification.SpecificationValue) && !specInfo.SpecificationType.DisplayEmpty)
            {
                displayStatus = false;
            }

            return displayStatus;
        }

        /// <summary>
        /// Collects the expanded-view specifications with the same visibility filters as
        /// GetProductSpecificationList. The entry whose type is "Product Description" is added
        /// first, and the loop skips it, so it always leads the expanded sections.
        /// </summary>
        private IDictionary<string, string> GetProductSpecificationListForExpandedView()
        {
            
            var specificationInformationCollection = _productService.GetSpecificationInformation(ContentType.Product, ProductId);
            IDictionary<string, string> specifications = new Dictionary<string, string>();
            var productDescription = specificationInformationCollection.FirstOrDefault(s => s.SpecificationType.SpecType == "Product Description");
            if (productDescription != null
                && productDescription.SpecificationType != null
                && productDescription.SpecificationType.IsVisible
                && productDescription.Specification != null
                && productDescription.Specification.Enabled
                && !productDescription.SpecificationType.IsDescription
                && productDescription.SpecificationType.IsExpandedView
                && (productDescription.Specification.DisplayOptions & (int)SpecificationDisplayOption.ProductDetail) == (int)SpecificationDisplayOption.ProductDetail
                && EmptySpecificationDisplayStatus(productDescription))
            {
                specifications.Add(productDescription.SpecificationType.SpecType, productDescription.Specification.SpecificationValue);
            }

            foreach (SpecificationInformation specificationInformation in specificationInformationCollection)
            {
                if (specificationInformation.SpecificationType != null &&
                    specificationInformation.SpecificationType.IsVisible &&
                    specificationInformation.Specification != null &&
                    specificationInformation.Specification.Enabled &&
                    !specificationInformation.SpecificationType.IsDescription &&
                    specificationInformation.SpecificationType.IsExpandedView &&
                    specificationInformation.SpecificationType.SpecType != "Product Description" &&
                    (specificationInformation.Specification.DisplayOptions & (int)SpecificationDisplayOption.ProductDetail) == (int)SpecificationDisplayOption.ProductDetail &&
                    EmptySpecificationDisplayStatus(specificationInformation))
                {
                    specifications.Add(specificationInformation.SpecificationType.SpecType, specificationInformation.Specification.SpecificationValue);
                }
            }

            return specifications;
        }

        /// <summary>
        /// Placeholder text for empty specifications, taken from the NoDataTypeName site parameter.
        /// It is empty when the parameter is unset.
        /// </summary>
        private string GetBlankSpecificationText()
        {
            var blankText = string.Empty;
            var siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.NoDataTypeName);
            if (siteParameter != null)
            {
                blankText = siteParameter.ParameterValue;
            }

            return blankText;
        }

        /// <summary>
        /// The category parameter wins, then the site parameter, then "Request Quote". Empty values
        /// fall through to the next source.
        /// </summary>
        private string GetPrimaryLeadCaption()
        {
            SiteParameter siteParam = null;
            string primaryLeadCaption = "Request Quote";
            var categoryParam = _categoryService.GetCategoryParameter(CategoryId, ParameterType.GlobalPrimaryLeadCaption);
            if (categoryParam != null && !string.IsNullOrEmpty(categoryParam.ParameterValue))
            {
                primaryLeadCaption = categoryParam.ParameterValue;
            }
            else
            {
                siteParam = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.GlobalPrimaryLeadCaption);
                if (siteParam != null && !string.IsNullOrEmpty(siteParam.ParameterValue))
                {
                    primaryLeadCaption = siteParam.ParameterValue;
                }
            }

            return primaryLeadCaption;
        }

        /// <summary>
        /// Caption for direct click-through links, taken from the site parameter or "Product Info".
        /// </summary>
        private string GetDirectClickThroughCaption()
        {
            string directClickThroughCaption = "Product Info";
            SiteParameter param = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.DirectClickThroughCaption);
            if (param != null && !string.IsNullOrEmpty(param.ParameterValue))
            {
                directClickThroughCaption = param.ParameterValue;
            }

            return directClickThroughCaption;
        }

        /// <summary>
        /// Site caption for the secondary lead form, or "Get Quote".
        /// </summary>
        private string GetSecondaryLeadCaption()
        {
            SiteParameter siteParam = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.GlobalSecondaryLeadCaption);
            string secondaryLeadCaption = "Get Quote";
            if (siteParam != null && !string.IsNullOrEmpty(siteParam.ParameterValue))
            {
                secondaryLeadCaption = siteParam.ParameterValue;
            }

            return secondaryLeadCaption;
        }

        /// <summary>
        /// Actions are considered only when neither the product nor the vendor has all actions
        /// disabled. A featured action replaces the default only when the default is a
        /// click-through, "dfp" is true, and the featured action is enabled and has a URL. When no
        /// link is rendered, a fallback row shows the price label, the price and the lead-off text.
        /// </summary>
        private void RenderDefaultActionList(HtmlTextWriter writer, Product product, Vendor vendor)
        {
            bool isAllActionsDisablePpoduct = _productService.IsAllActionsDisableProduct(product.Id);
            bool isAllActionsDisable = _productService.IsAllActionsDisable(vendor.Id);

            bool actionUrlRendered = false;
            if (!isAllActionsDisable && !isAllActionsDisablePpoduct)
            {
                ActionInformation defaultAction = GetDefaultActionInfomation(ProductId, vendor.Id);
                ActionInformation featuredAction = GetFeaturedtActionInfomation(ProductId, vendor.Id);
                if (defaultAction != null && 
                    defaultAction.Action != null &&
                    defaultAction.ActionContent != null &&
                    defaultAction.ActionContent.Enabled)
                {
                    if (defaultAction.Action.ActionType == ActionType.ClickThrough && this.FeaturedProduct 
                                && featuredAction != null 
                                && featuredAction.Action != null 
                                && featuredAction.ActionContent != null 
                                && featuredAction.ActionContent.Enabled
                                && featuredAction.ActionUrl != null)
                    {
                        actionUrlRendered = this.RenderAction(writer, product, vendor, featuredAction, _priceLabelText, false);
                    }
                    else
                    {
                        actionUrlRendered = this.RenderAction(writer, product, vendor, defaultAction, _priceLabelText, false);
                    }
                }
            }

            if (!actionUrlRendered)
            {
                string cssClass = "productDetailSpecRow clearfix";
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Li); //Begin li tag   
                RenderPriceLabel(writer, "label_header", _priceLabelText, new[] { true });
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "price");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                // Passing false lets a hidden-price site write the blank placeholder here.
                RenderPrice(product, writer, isDefaultActionAvailable: false);
                string configValue = _parameterManager.GetSiteParameter(ParameterType.DisplayLeadsTurnedOffOption);
                // For example a value of "0" omits the text, while an empty value or "1" appends "
                // Inquire" or the configured text.
                if (string.IsNullOrEmpty(configValue) || configValue == "1")
                {
                    writer.WriteEncodedText(" " + _leadsTurnedOffText);
                }

                writer.RenderEndTag();
                writer.RenderEndTag(); //End li tag      
            }
        }
        
        /// <summary>
        /// Runs only when the category's SecondaryLeadFormEnabled parameter parses as true.
        /// Enabled, non-default actions are sorted by SortOrder, and the first is chosen only when
        /// its sort order is unique. For example orders 1,2 pick the first, while 1,1,3 render
        /// nothing. A rendered row is titled "More Info" and alternates.
        /// </summary>
        private bool RenderSecondaryAction(HtmlTextWriter writer, Product product, Vendor vendor)
        {
            var alternative = false;
            var categoryParameter = _categoryService.GetCategoryParameter(CategoryId, ParameterType.SecondaryLeadFormEnabled);
            if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue) && Convert.ToBoolean(categoryParameter.ParameterValue, CultureInfo.InvariantCulture) == true)
            {
                bool isAllActionsDisablePpoduct = _productService.IsAllActionsDisableProduct(product.Id);
                bool isAllActionsDisable = _productService.IsAllActionsDisable(vendor.Id);
                if (!isAllActionsDisable && !isAllActionsDisablePpoduct)
                {
                    Dictionary<ContentType, int> contents = new Dictionary<ContentType, int>();
                    contents.Add(ContentType.Product, product.Id);
                    contents.Add(ContentType.Vendor, vendor.Id); // may not return correct information if there is no mfr
                    contents.Add(ContentType.Category, CategoryId);
                    contents.Add(ContentType.Site, SiteContext.Current.Site.Id);

                    var actions = _leadService.GetActionInformationCollection(contents, SiteContext.Current.CurrentUser.Location, product.Id)
                                   .Where(a => a.ActionContent.Enabled && !a.ActionContent.DefaultAction)
                                .OrderBy(a => a.ActionContent.SortOrder).ToList();

                    if (actions.Count > 0)
                    {
                        ActionInformation action = null;
                        if (actions.Count == 1)
                        {
                            action = actions[0];
                        }
                        else if (actions[0].ActionContent.SortOrder != actions[1].ActionContent.SortOrder)
                        {
                            action = actions[0];
                        }

                        if (action != null)
                        {
                            alternative = RenderAction(writer, product, vendor, action, "More Info", true);
                        }
                    }
                }
            }

            return alternative;
        }

        /// <summary>
        /// Lead actions render as buttons only when leads are enabled for the vendor and product.
        /// The class comes from the action name, and "SecondaryLeadForm" gets its own class only
        /// when ShowGetQuote is set. Click-through actions with a non-empty URL are tracked and
        /// rendered as links. Anything else returns false so the caller can fall back.
        /// </summary>
        private bool RenderAction(HtmlTextWriter writer, Product product, Vendor vendor, ActionInformation actionInformation, string rowTitle, bool alternative)
        {
            bool leadEnabled = _productService.LeadEnabled(vendor.Id, product.Id);

            // Passes the cached category field, which earlier CategoryId reads have filled.
            bool includeInformationLink = _productService.ShowRequestInformationLink(SiteId, vendor.Id, product.Id, _categoryId);
            string cssClass = string.Empty;
            string linkCssClass = "link";
            bool actionUrlRendered = false;

            // Must precede the lead branch, which reads _secondaryLeadEnabled here and
            // _directClickThrough in RenderLeadButton.
            SetParameterValues(product.Id, vendor.Id);

            if ((actionInformation.Action.ActionType == ActionType.Lead) &&
                leadEnabled)
            {
                if (actionInformation.Action.Name == "PrimaryLeadForm")
                {
                    cssClass = "button primary action-1";
                }
                else if (actionInformation.Action.Name == "SecondaryLeadForm" && _secondaryLeadEnabled)
                {
                    cssClass = "button secondary action-1";
                }
                else
                {
                    cssClass = "button lead action-1";
                }

                RenderLeadButton(writer, product, vendor.Id, actionInformation.Action, cssClass, actionInformation.Action.AlternateLinkText, includeInformationLink, linkCssClass, rowTitle, alternative);
                actionUrlRendered = true;
            }
            else if (actionInformation.Action.ActionType == ActionType.ClickThrough &&
                     actionInformation.ActionUrl != null &&
                     !string.IsNullOrEmpty(actionInformation.ActionUrl.Url))
            {
                // Parses the "ppim" position directly, without the ParseMatrixPosition cache.
                var matrixPosition = 0;
                if (!string.IsNullOrEmpty(MatrixPosition))
                {
                    var positionTokens = MatrixPosition.Split('_');
                    if (positionTokens.Length > 1)
                    {
                        int.TryParse(positionTokens[1], out matrixPosition);
                    }
                }

                Category category = _categoryService.GetById(CategoryId);
                clickThroughTracking.AddTrackingObject(category, product, vendor, matrixPosition, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, this.MatrixVendorPosition);
                clickThroughTracking.AddTrackingObject(actionInformation.Action);
                // The tracking link id becomes the anchor id, which ties the rendered link to its
                // tracking object.
                var clickThroughTrackingLinkId = _leadService.CreateClickthroughLinkId(product.Id, actionInformation.Action.Id, ModuleInstanceId);
                cssClass = "clickthrough action-1";
                linkCssClass = "clickthrough link";
                RenderSingleSpecificationLink(writer, rowTitle, actionInformation.Action.Title, actionInformation.ActionUrl.Url, alternative, true, cssClass, clickThroughTrackingLinkId, actionInformation.Action.AlternateLinkText, includeInformationLink, product, actionInformation.ActionUrl.NewWindow, linkCssClass, true);
                actionUrlRendered = true;
            }

            return actionUrlRendered;
        }

        /// <summary>
        /// Builds the content scope (product, vendor, category, site) used to resolve the default
        /// action for the user's location.
        /// </summary>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId)
        {
            Dictionary<ContentType, int> contents = new Dictionary<ContentType, int>();
            contents.Add(ContentType.Product, productId);
            contents.Add(ContentType.Vendor, manufacturerId); // may not return correct information if there is no mfr
            contents.Add(ContentType.Category, CategoryId);
            contents.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation defaultAction = _leadService.GetDefaultActionInformation(contents, SiteContext.Current.CurrentUser.Location, productId);
            return defaultAction;
        }

        /// <summary>
        /// Same scope as the default action, but asks the lead service for the featured action.
        /// </summary>
        private ActionInformation GetFeaturedtActionInfomation(int productId, int manufacturerId)
        {
            Dictionary<ContentType, int> contents = new Dictionary<ContentType, int>();
            contents.Add(ContentType.Product, productId);
            contents.Add(ContentType.Vendor, manufacturerId); // may not return correct information if there is no mfr
            contents.Add(ContentType.Category, CategoryId);
            contents.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation featuredAction = _leadService.GetFeaturedActionInformation(contents, SiteContext.Current.CurrentUser.Location, productId);
            return featuredAction;
        }

        /// <summary>
        /// With direct click-through on and a product website URL found, the button links there
        /// with the direct caption. Otherwise it links to the lead form, captioned by action name:
        /// primary, secondary or the action title. The popup setting adds a class to both links and
        /// registers the popup scripts. The row never opens a new window.
        /// </summary>
        private void RenderLeadButton(HtmlTextWriter htmlWriter, Product product, int vendorId, VerticalPlatform.Core.Data.Entities.Action leadType, string cssClass, string informationLinkPrefix, bool includeInformationLink, string requestInfoClass, string rowTitle, bool alternative)
        {
            string url = string.Empty;
            string title = string.Empty;
            string temp = string.Empty;
            if (_directClickThrough)
            {
                temp = _urlService.GetProductWebsiteUrl(product.Id, vendorId, SiteContext.Current.CurrentUser.Location);
            }

            if (_directClickThrough && !string.IsNullOrEmpty(temp))
            {
                url = temp;
                title = GetDirectClickThroughCaption();
                // For example "button primary action-1" becomes "button primary action-1
                // leadClickThrough".
                cssClass = string.Format(CultureInfo.InvariantCulture, "{0} leadClickThrough", cssClass);
            }
            else
            {
                url = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, leadType.Name, ProductId.ToString(CultureInfo.InvariantCulture), CategoryId, vendorId, MatrixPosition);
                if (leadType.Name == "PrimaryLeadForm")
                {
                    title = GetPrimaryLeadCaption();
                }
                else if (leadType.Name == "SecondaryLeadForm")
                {
                    title = GetSecondaryLeadCaption();
                }
                else
                {
                    title = leadType.Title;
                }
            }

            // The setting name is matched exactly as spelled, and only the value "True" enables
            // the popup.
            if (GetSetting("ProdcutSpecificationOpenLeadFormPopup", "False") == "True")
            {
                cssClass += " lead-action-btn";
                requestInfoClass += " lead-action-btn";
                LeadFormPopup.EnableLeadFormPopupScripts(this.Page);
            }

            RenderSingleSpecificationLink(htmlWriter, rowTitle, title, url, alternative, true, cssClass, string.Empty, informationLinkPrefix, includeInformationLink, product, false, requestInfoClass);
        }

        /// <summary>
        /// Builds one script block. The tracking initialiser is added only when tracking code
        /// exists, the tooltip only when help text exists, and the link id only when one was
        /// created. The block is registered under a fixed key, so when that key already exists the
        /// earlier block is kept.
        /// </summary>
        private void AddStartupScripts()
        {
            var clickThroughTrackingCode = clickThroughTracking.GetTrackingCode();
            string productSpecification = "Product Detail Specification";
            var startupscripts = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(clickThroughTrackingCode))
            {
                startupscripts.AppendLine("$(document).ready(function() {");
                startupscripts.AppendLine("$(\".productDetailSpecificationModule\").clickThroughTrack({});});");
                startupscripts.AppendLine(clickThroughTrackingCode);
            }

            if (!string.IsNullOrWhiteSpace(_priceLabelHelpText))
            {
                startupscripts.AppendLine("$('.productPriceHelp').qtip({");
                
                startupscripts.AppendLine(@"content: { title: {");
                // The tooltip title reuses the price label text loaded by LoadPriceDisplaySettings
                // during rendering.
                startupscripts.AppendLine(@"text:'" + _priceLabelText + @"',");
                startupscripts.AppendLine(@"button: false");
                startupscripts.AppendLine(@"}}});");
            }

            if (!string.IsNullOrWhiteSpace(_quartyLinkId))
            {
                // Assigns the link id to a page-level script property.
                startupscripts.AppendLine(string.Format(@"VP.ProductDetailSpecification.QuartzyLinkId=""{0}"";", _quartyLinkId));
            }

            if (!SiteContext.Current.PageScripts.ContainsKey(productSpecification))
            {
                SiteContext.Current.PageScripts.Add(productSpecification, startupscripts.ToString());
            }
        }

        /// <summary>
        /// Refreshes the two lead flags per vendor and product. When a lookup finds nothing, the
        /// previous values are kept.
        /// </summary>
        private void SetParameterValues(int productId, int vendorId)
        {
            ProductVendor productVendor = _productService.GetProductVendor(productId, vendorId);
            if (productVendor != null)
            {
                _secondaryLeadEnabled = productVendor.ShowGetQuote;
            }

            CategoryParameter categoryParam = _categoryService.GetCategoryParameter(CategoryId, ParameterType.DirectClickThroughOption);
            if (categoryParam != null && !string.IsNullOrEmpty(categoryParam.ParameterValue))
            {
                _directClickThrough = Convert.ToBoolean(categoryParam.ParameterValue, CultureInfo.InvariantCulture);
            }
        }
        
        /// <summary>
        /// The help text defaults to empty, which suppresses both the icon and the tooltip script.
        /// A blank or whitespace label falls back to "Price".
        /// </summary>
        private void LoadPriceDisplaySettings()
        {
            _priceLabelHelpText = this.GetSetting("ProductDetailSpecificationPriceLabelHelpText", string.Empty);
            _priceLabelText = this.GetSetting("ProductDetailSpecificationPriceLabelText");
            if (string.IsNullOrWhiteSpace(_priceLabelText))
            {
                _priceLabelText = "Price";
            }
        }

        /// <summary>
        /// Writes a small anchor holding a non-breaking space, with the help text as its title. The
        /// startup script attaches the tooltip to the productPriceHelp class.
        /// </summary>
        private void RenderPriceLabelHelpText(HtmlTextWriter htmlWriter)
        {
            if (!string.IsNullOrWhiteSpace(_priceLabelHelpText))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productPriceHelp");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, _priceLabelHelpText);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write("&nbsp;");
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Uses the product and category loaded during OnLoad and writes the breadcrumb cookie. It
        /// appends links to the shared breadcrumb, so each call adds another set.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            var breadcrumbManager = new BreadcrumbManager(Request, Response);
            breadcrumbManager.PopulateBreadcrumbItems(_product, _category);
            breadcrumbManager.SetBreadcrumbCookie();
            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }

        /// <summary>
        /// Returns the shared instance that SetWebAnalyticsData filled.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }

        /// <summary>
        /// Field initialisers create one breadcrumb, one analytics object and one service instance
        /// of each kind per module instance.
        /// </summary>
        private readonly Breadcrumb _breadCrumb = new Breadcrumb();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly ArchivedProductService _archivedProductService = ServiceFactory.CreateService<ArchivedProductService>();
        private readonly WebAnalytics _webAnalytics = new WebAnalytics();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private PageService _pageService = ServiceFactory.CreateService<PageService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        /// <summary>
        /// Collects tracking objects between BeginTrackingScript and EndTrackingScript in OnLoad.
        /// GetTrackingCode then returns the script text.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        private LocationService _locationService = ServiceFactory.CreateService<LocationService>();
    }
}
