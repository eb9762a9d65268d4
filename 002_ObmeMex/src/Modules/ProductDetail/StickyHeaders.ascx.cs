/*
 * Builds the HTML for a sticky header on a detail page and registers the client script that drives
 * it. OnLoad reads module settings, then reads the content type and the "pid" content id, then the
 * site's hide-price flag. For products it then builds a parameter manager for the product's
 * vendor. OnPreRender writes markup into a literal only when a content id was found. That markup
 * holds a thumbnail and a "name from vendor" heading, an action or price area chosen from default
 * or featured lead actions, anchor links to sibling modules, and a back-to-top link. Product and
 * Vendor are fetched lazily and cached, and _priceRendered limits price output to one write per
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Linq;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Tracking.ECommerce;
using ProductVendorPriceInformation = VerticalPlatform.Core.Data.CompositeEntities.ProductVendorPriceInformation;
using MelraDex.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Data.CompositeEntities;
using MelraDex.Web.Api.AntibodySearch.SearchResult;

namespace ObmeMex.Modules.ProductDetail
{
    /// <summary>
    /// Page module whose OnLoad must run before OnPreRender, because rendering reads the content
    /// id, settings, category and parameter manager that OnLoad stores in fields.
    /// </summary>
    public class StickyHeaders : ModuleBase
    {
        /// <summary>
        /// Serves as the prefix of the client script variable and the page-script key, and as the
        /// definition name that AddNavLinks skips so this module never links to itself.
        /// </summary>
        private const string StickyHeaderName = "StickyHeader";
        /// <summary>
        /// Stays zero until LoadContentDetails parses the "pid" query value; zero makes OnPreRender
        /// skip all markup.
        /// </summary>
        private int _contentId;
        private string _priceLabelText;
        /// <summary>
        /// Comes from the "StickyHeaderContentType" setting. When that setting is missing or not
        /// numeric it keeps the enum's default value, and only ContentType.Product turns on the
        /// name, vendor, price, action and anchor-link output.
        /// </summary>
        private ContentType _contentType;
        /// <summary>
        /// Cache behind the Product property, filled on first access.
        /// </summary>
        private Product _product = null;
        /// <summary>
        /// Cache behind the Vendor property, filled on first access.
        /// </summary>
        private Vendor _vendor = null;
        private string _backToTopLinkText;
        private string _priceLabelHelpText;
        private bool _featuredProduct;

        /// <summary>
        /// Set by SetParameterValues from the category's EnableDirectClickThrough parameter. When
        /// true, RenderLeadButton tries to link straight to the product website instead of the lead
        /// form.
        /// </summary>
        private bool _directClickThrough;
        private ParameterManager _parameterManager;
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        /// <summary>
        /// Taken from ProductVendor.ShowGetQuote. It lets a "SecondaryLeadForm" action get the
        /// secondary button class.
        /// </summary>
        private bool _secondaryLeadEnabled;
        /// <summary>
        /// Cache for CategoryId; zero means the query string has not yet yielded a category, so the
        /// lookup repeats.
        /// </summary>
        private int _categoryId;
        private string _matrixPosition;
        private LeadService _leadService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<LeadService>();
        /// <summary>
        /// Set after the first price write so that later RenderPrice calls in the same render write
        /// nothing more.
        /// </summary>
        private bool _priceRendered;
        /// <summary>
        /// Site-wide flag read from the HidePriceInformation parameter; it stays false when the
        /// parameter is missing or not a valid boolean.
        /// </summary>
        private bool _hidePriceInformationForSite;
        CategoryService _categoryService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<CategoryService>();
        /// <summary>
        /// Collects category, product, vendor and action tracking objects for click-through
        /// actions.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        private LocationService _locationService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<LocationService>();
        private UrlService _urlService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<UrlService>();
        private SiteService _siteService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<SiteService>();

        /// <summary>
        /// Caption shown when no action is available; LoadParameterManager sets it to "Inquire"
        /// when the site parameter is empty.
        /// </summary>
        private string _leadsTurnedOffText;

        protected HtmlGenericControl divStickyHeader;
        /// <summary>
        /// Receives the finished HTML string from RenderStickyHeader.
        /// </summary>
        protected Literal ltlStickyHeader;

        public int ContentId
        {
            get { return _contentId; }
        }

        /// <summary>
        /// Looks up the product by _contentId on first use and keeps it. If the service returns
        /// null, the next access queries again.
        /// </summary>
        public Product Product
        {
            get
            {
                if (_product == null)
                {
                    _product = _productService.GetProduct(_contentId);
                }

                return _product;
            }
        }

        /// <summary>
        /// Resolves the manufacturer of the product identified by _contentId, cached the same way
        /// as Product.
        /// </summary>
        public Vendor Vendor
        {
            get
            {
                if (_vendor == null)
                {
                    _vendor = _productService.GetManufacturer(_contentId);
                }

                return _vendor;
            }
        }

        /// <summary>
        /// Parses the content type setting first, because "pid" is read only for products.
        /// _contentId is assigned only while it is still zero. A "pid" of "123" gives 123, while
        /// "abc" or a missing value leaves 0, and the header is then not rendered.
        /// </summary>
        private void LoadContentDetails()
        {
            var contentTypeValue = 0;
            if (int.TryParse(GetSetting("StickyHeaderContentType"), out contentTypeValue))
            {
                _contentType = (ContentType)contentTypeValue;
            }
            string pid = string.Empty;
            if (_contentType == ContentType.Product)
            {
                pid = Request.QueryString["pid"];
            }
            if (_contentId == 0)
            {
                int.TryParse(pid, out _contentId);
            }
        }

        /// <summary>
        /// The order matters: LoadContentDetails must set _contentId and _contentType before the
        /// Vendor lookup inside LoadParameterManager, which uses that id.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadModuleSettings();
            LoadContentDetails();
            LoadSiteParameters();

            if (_contentType == ContentType.Product)
            {
                // Only products get a parameter manager, so later code that reads
                // _parameterManager runs only on product paths.
                LoadParameterManager(this.Vendor);
            }
        }

        /// <summary>
        /// Fills the label texts, falling back to "Back To Top" and "Price" when the settings are
        /// blank or whitespace. The help text has no fallback and stays empty.
        /// </summary>
        private void LoadModuleSettings()
        {
            _backToTopLinkText = GetSetting("StickyHeaderBackToTopLinkText", string.Empty);
            _backToTopLinkText = (!string.IsNullOrWhiteSpace(_backToTopLinkText)) ? _backToTopLinkText : "Back To Top";
            _priceLabelHelpText = GetSetting("ProductDetailSpecificationPriceLabelHelpText", string.Empty);
            _priceLabelText = GetSetting("ProductDetailSpecificationPriceLabelText");
            if (string.IsNullOrWhiteSpace(_priceLabelText))
            {
                _priceLabelText = "Price";
            }
        }

        /// <summary>
        /// The script is registered even when no content id was found. For ModuleInstanceId 42 the
        /// key is "StickyHeader42" and the script is "var StickyHeader42 = new
        /// VP.StickyHeader(42);StickyHeader42.Initialize();".
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ContentId != default(int))
            {
                RenderStickyHeader();
            }
            var key = StickyHeaderName + ModuleInstanceId.ToString();
            var value = "var " + StickyHeaderName + this.ModuleInstanceId.ToString()
                + " = new VP.StickyHeader(" + this.ModuleInstanceId.ToString() + ");"
                + StickyHeaderName + this.ModuleInstanceId.ToString() + ".Initialize();";

            SiteContext.Current.PageScripts.Add(key, value);
        }

        /// <summary>
        /// Prefers "ncatid" over "catid". Each must be non-empty and parse as an integer, so
        /// ncatid="x" with catid="5" yields 5. The result is cached only in _categoryId, and a zero
        /// result is looked up again on the next call.
        /// </summary>
        private int CategoryId
        {
            get
            {
                int categoryId = 0;
                if (_categoryId == default(int))
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out categoryId))
                    {
                        _categoryId = categoryId;
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out categoryId))
                    {
                        _categoryId = categoryId;
                    }
                }

                return _categoryId;
            }

        }

        /// <summary>
        /// Reads "ppim" only once a content id is set; otherwise it returns whatever was stored
        /// before, which starts as null. RenderAction splits the value on '_' and uses the second
        /// part, so "3_7" gives product position 7.
        /// </summary>
        private string MatrixPosition
        {
            get
            {
                if (_contentId > default(int) && !string.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    _matrixPosition = Request.QueryString["ppim"].ToString();
                }

                return _matrixPosition;
            }
        }

        /// <summary>
        /// Any non-empty "firofb" value counts as true, whatever its text, including "false".
        /// </summary>
        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool featuredOutside = false;
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    featuredOutside = true;
                }
                return featuredOutside;
            }
        }

        /// <summary>
        /// Parses "vpim" as an integer and returns 0 when it is missing or not numeric.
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
        /// Returns the site's empty-catalog notification text, or an empty string when the
        /// parameter is not set.
        /// </summary>
        private string GetBlankSpecificationText()
        {
            string specificationText = string.Empty;
            SiteParameter emptyCatalog = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ProductDetailsEmptyCatalogNotification);
            if (emptyCatalog != null)
            {
                specificationText = emptyCatalog.ParameterValue;
            }
            return specificationText;
        }

        /// <summary>
        /// Scopes the parameter manager to site, category, product and vendor ids as
        /// invariant-culture strings. This is also the first read of CategoryId in the load
        /// sequence.
        /// </summary>
        private void LoadParameterManager(Vendor vendor)
        {
            _parameterManager = new ParameterManager(SiteId, CategoryId, _contentId.ToString(CultureInfo.InvariantCulture), vendor.Id.ToString(CultureInfo.InvariantCulture));
            string turnOffText = _parameterManager.GetSiteParameter(ParameterType.LeadsTurnedOffText);
            if (string.IsNullOrEmpty(turnOffText))
            {
                turnOffText = "Inquire";
            }
            _leadsTurnedOffText = turnOffText;
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "true"; any other text leaves the flag false.
        /// </summary>
        private void LoadHidePriceDisplaySettingForSite()
        {
            SiteParameter hidePriceInformation = _siteService.GetSiteParameter(SiteId, ParameterType.HidePriceInformation);
            if (hidePriceInformation != null)
            {
                bool.TryParse(hidePriceInformation.ParameterValue, out _hidePriceInformationForSite);
            }
        }

        /// <summary>
        /// Currently delegates only to the hide-price setting.
        /// </summary>
        private void LoadSiteParameters()
        {
            LoadHidePriceDisplaySettingForSite();
        }

        /// <summary>
        /// Renders the StickyHelper
        /// </summary>
        private void RenderStickyHeader()
        {
            // The nesting is div#sticky-header-div > (div.sticky-header-col > product info and,
            // for products, price info) + (div.sticky-anchor-links-div > div.sticky-header-col >
            // links). Each RenderEndTag closes the most recently opened tag, so begin and end
            // calls must stay paired in this order.
            using (var htmlWriter = new HtmlTextWriter(new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture)))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "sticky-header-div");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-col");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-product-info");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                this.RenderThumbnail(htmlWriter);
                this.RenderName(htmlWriter);

                htmlWriter.RenderEndTag();

                // The price area is opened only for products. RenderActionElement and RenderPrice
                // also check the type, so they stay inert if called otherwise.
                if (_contentType == ContentType.Product)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-product-price-info");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    this.RenderActionElement(htmlWriter);
                    this.RenderPrice(htmlWriter);

                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-anchor-links-div");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-col");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                this.RenderAnchorLinks(htmlWriter);
                this.RenderBackToTopLink(htmlWriter);

                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();

                // InnerWriter is the StringWriter created above, so this captures the whole markup
                // built inside the using block.
                this.ltlStickyHeader.Text = htmlWriter.InnerWriter.ToString();
            }
        }

        /// <summary>
        /// Returns the vendor name only for products and an empty string otherwise.
        /// </summary>
        private string GetOwnerName()
        {
            string ownerName = string.Empty;
            if (_contentType == ContentType.Product)
            {
                ownerName = Vendor.Name;
            }
            return ownerName;
        }

        /// <summary>
        /// Only overwrites the two fields when the parameters exist, so earlier values persist
        /// otherwise. Convert.ToBoolean accepts only "True" or "False" in any case and throws
        /// FormatException for other non-empty text.
        /// </summary>
        private void SetParameterValues(int productId, int vendorId)
        {
            ProductVendor productVendor = _productService.GetProductVendor(productId, vendorId);
            if (productVendor != null)
            {
                _secondaryLeadEnabled = productVendor.ShowGetQuote;
            }

            CategoryParameter directClickParameter = _categoryService.GetCategoryParameter(CategoryId, ParameterType.EnableDirectClickThrough);
            if (directClickParameter != null && !string.IsNullOrEmpty(directClickParameter.ParameterValue))
            {
                _directClickThrough = Convert.ToBoolean(directClickParameter.ParameterValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Anchor links are built only for products; other types get an empty column.
        /// </summary>
        private void RenderAnchorLinks(HtmlTextWriter writer)
        {
            if (_contentType == ContentType.Product)
            {
                AddNavLinks(writer);
            }
        }

        /// <summary>
        /// The back-to-top anchor points at "#" and carries a class that the client script can
        /// target. The text comes from LoadModuleSettings.
        /// </summary>
        private void RenderBackToTopLink(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-anchor-back-link-div");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-back-to-top");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-back-to-top-link");
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(_backToTopLinkText);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// For products, this is the single entry point to the action area.
        /// </summary>
        private void RenderActionElement(HtmlTextWriter writer)
        {
            if (_contentType == ContentType.Product)
            {
                RenderGetQuoteButton(writer);
            }
        }

        /// <summary>
        /// Any all-actions restriction on the product or its company skips straight to the
        /// fallback. Otherwise the default action must exist and be enabled before anything is
        /// rendered. For example, with a default click-through, "dfp=true" in the query and an
        /// enabled featured action with a URL, the featured action is rendered instead.
        /// </summary>
        private void RenderGetQuoteButton(HtmlTextWriter writer)
        {
            bool alternative = false;

            bool productRestriction = _productService.IsAllActionsDisableProduct(this.Product.Id);
            bool companyRestriction = _productService.IsAllActionsDisable(this.Vendor.Id);
            bool actionAvailable = false;
            if (!companyRestriction && !productRestriction)
            {

                var defaultAction = GetDefaultActionInfomation(this.Product.Id, this.Vendor.Id);
                var featuredAction = GetFeaturedtActionInfomation(this.Product.Id, this.Vendor.Id);

                // An enabled default action is required even when the featured action ends up
                // being the one rendered.
                if (defaultAction != null && defaultAction.Action != null && defaultAction.ActionContent != null && defaultAction.ActionContent.Enabled)
                {
                    if (defaultAction.Action.ActionType == ActionType.ClickThrough && FeaturedProduct && featuredAction != null && featuredAction.Action != null && featuredAction.ActionContent != null && featuredAction.ActionContent.Enabled && featuredAction.ActionUrl != null)
                    {
                        actionAvailable = RenderAction(writer, this.Product, this.Vendor, featuredAction, alternative);
                    }
                    else
                    {
                        actionAvailable = RenderAction(writer, this.Product, this.Vendor, defaultAction, alternative);
                    }
                }
            }
            // Reached when actions are restricted, the default action is missing or disabled, or
            // RenderAction rendered nothing (such as a lead action with leads disabled, or a
            // click-through without a URL).
            if (!actionAvailable)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                this.RenderPriceLabel(writer, "label_header", _priceLabelText, true);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "price");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                // Passing false lets the hidden-price branch write the blank-catalog text here,
                // because no action link was shown.
                this.RenderPrice(Product, writer, false);

                string hideleadFormString = _parameterManager.GetSiteParameter(ParameterType.ShowLeadsBlankInForms);

                // A missing parameter or the value "1" shows the "Inquire"-style text. Any other
                // value leaves the price span without it.
                if (string.IsNullOrEmpty(hideleadFormString) || hideleadFormString == "1")
                    writer.WriteEncodedText(_leadsTurnedOffText);

                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Passing true keeps the blank-catalog text out of this path. If the fallback already
        /// wrote the price, _priceRendered makes this call write nothing before the empty
        /// sticky-header-item-price span.
        /// </summary>
        private void RenderPrice(HtmlTextWriter writer)
        {
            if (_contentType == ContentType.Product)
            {
                RenderPrice(Product, writer, true);
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-item-price");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Returns true only when a lead button or a click-through link was written; the caller
        /// uses false to fall back to the price and caption markup.
        /// </summary>
        private bool RenderAction(HtmlTextWriter writer, Product product, Vendor vendor, ActionInformation actionInformation, bool alternative)
        {
            bool leadEnabled = _productService.LeadEnabled(vendor.Id, product.Id);
            // This call reads the _categoryId field directly rather than the CategoryId property,
            // so it relies on the property having been read earlier.
            bool showRequestInformation = _productService.ShowRequestInformationLink(SiteId, vendor.Id, product.Id, _categoryId);
            string leadClass = string.Empty;
            string requestInfoClass = "link";
            bool actionRendered = false;

            // Must run before the secondary-lead check below and before RenderLeadButton, which
            // reads _secondaryLeadEnabled and _directClickThrough.
            this.SetParameterValues(product.Id, vendor.Id);

            // Button class by action name: "PrimaryLeadForm" gives "button primary action-1".
            // "SecondaryLeadForm" gives "button secondary action-1" only when the product vendor
            // shows Get Quote, and any other lead gives "button lead action-1".
            if (actionInformation.Action.ActionType == ActionType.Lead && leadEnabled)
            {
                if (actionInformation.Action.Name == "PrimaryLeadForm")
                {
                    leadClass = "button primary action-1";
                }
                else if (actionInformation.Action.Name == "SecondaryLeadForm" && _secondaryLeadEnabled)
                {
                    leadClass = "button secondary action-1";
                }
                else
                {
                    leadClass = "button lead action-1";
                }

                this.RenderLeadButton(writer, product, vendor.Id, actionInformation.Action, leadClass, actionInformation.Action.AlternateLinkText, showRequestInformation, requestInfoClass, alternative);

                actionRendered = true;
            }
            else if (actionInformation.Action.ActionType == ActionType.ClickThrough && actionInformation.ActionUrl != null && !string.IsNullOrEmpty(actionInformation.ActionUrl.Url))
            {
                // The position defaults to 0 when ppim is absent, has no underscore, or its second
                // part is not numeric.
                int productMatrixPosition = 0;
                if (!string.IsNullOrEmpty(MatrixPosition))
                {
                    string[] matrixPositionParts = MatrixPosition.Split('_');
                    if (matrixPositionParts.Length > 1)
                        int.TryParse(matrixPositionParts[1], out productMatrixPosition);
                }
                Category category = _categoryService.GetById(CategoryId);
                // Registers the category, product, vendor and position data, then the action
                // itself, with the tracking builder before the link is written.
                this.clickThroughTracking.AddTrackingObject(category, product, vendor, productMatrixPosition, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, this.MatrixVendorPosition);
                this.clickThroughTracking.AddTrackingObject(actionInformation.Action, false, false);
                // The generated id goes on the click-through anchor, and on its
                // request-information link when that is shown.
                string linkId = _leadService.CreateClickthroughLinkId(product.Id, actionInformation.Action.Id, this.ModuleInstanceId, false, false);

                leadClass = "clickthrough action-1";
                requestInfoClass = "clickthrough link";
                RenderSingleSpecificationLink(
                writer,
                actionInformation.Action.Title,
                actionInformation.ActionUrl.Url,
                alternative,
                true,
                linkClass: leadClass,
                id: linkId,
                informationLinkPrefix: actionInformation.Action.AlternateLinkText,
                includeInformationLink: showRequestInformation,
                product: product,
                newWindow: actionInformation.ActionUrl.NewWindow,
                requestInfoClass: requestInfoClass, isClickThroughAction: true);

                actionRendered = true;
            }

            return actionRendered;
        }

        /// <summary>
        /// Re-reads "dfp" on every access. A present but unparseable value sets the field to false,
        /// and an absent one keeps the last value, which starts as false.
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
        /// Passes product, manufacturer, category and site ids together with the user's location,
        /// so the lead service can pick the default action applying to this product at any of those
        /// levels.
        /// </summary>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId)
        {
            var contentTypeMapping = new Dictionary<ContentType, int>();
            contentTypeMapping.Add(ContentType.Product, productId);
            contentTypeMapping.Add(ContentType.Manufacturer, manufacturerId);
            contentTypeMapping.Add(ContentType.Category, CategoryId);
            contentTypeMapping.Add(ContentType.Site, SiteContext.Current.Site.Id);
            ActionInformation actionInformation = _leadService.GetDefaultActionInformation(contentTypeMapping, SiteContext.Current.CurrentUser.Location, productId);
            return actionInformation;
        }

        /// <summary>
        /// Builds the same id map as the default lookup but asks for the featured action instead.
        /// </summary>
        private ActionInformation GetFeaturedtActionInfomation(int productId, int manufacturerId)
        {
            var contentTypeMapping = new Dictionary<ContentType, int>();
            contentTypeMapping.Add(ContentType.Product, productId);
            contentTypeMapping.Add(ContentType.Manufacturer, manufacturerId);
            contentTypeMapping.Add(ContentType.Category, CategoryId);
            contentTypeMapping.Add(ContentType.Site, SiteContext.Current.Site.Id);
            ActionInformation actionInformation = _leadService.GetFeaturedActionInformation(contentTypeMapping, SiteContext.Current.CurrentUser.Location, productId);
            return actionInformation;
        }

        /// <summary>
        /// For products this writes "Name from Vendor". For other types both parts are empty,
        /// leaving " from ".
        /// </summary>
        private void RenderName(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-itemname");
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write(GetName() + " from " + GetOwnerName());
            writer.RenderEndTag();
        }

        /// <summary>
        /// Prefers the product image, then the vendor's image under the Manufacturer content type.
        /// When neither has an image, no img tag is written.
        /// </summary>
        private void RenderThumbnail(HtmlTextWriter writer)
        {
            string thumbnailImageUrl = string.Empty;

            if (Product.HasImage)
            {
                thumbnailImageUrl = GetContentImageUrl(_contentId, _contentType);
            }
            else if (Vendor.HasImage)
            {
                thumbnailImageUrl = GetContentImageUrl(Vendor.Id, ContentType.Manufacturer);
            }

            if (!string.IsNullOrEmpty(thumbnailImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-header-item-thumbnail");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, thumbnailImageUrl);
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Size comes from the "StickyHeaderImageThumbnailSize" setting as the numeric value of
        /// ThumbImagesSize, defaulting to Small. int.Parse throws FormatException on non-numeric
        /// text.
        /// </summary>
        private string GetContentImageUrl(int contentId, ContentType contentType)
        {
            ThumbImagesSize thumbImageSize = ThumbImagesSize.Small;
            string imageSize = GetSetting("StickyHeaderImageThumbnailSize", string.Empty);

            if (!string.IsNullOrEmpty(imageSize))
            {
                thumbImageSize = (ThumbImagesSize)int.Parse(imageSize);
            }
            string contentFileName = _mediaService.GetContentImageFileName(contentId, thumbImageSize);
            return _mediaService.GetContentImage(_siteService.GetSite(this.SiteId), contentType, contentFileName);
        }

        /// <summary>
        /// Returns the product name for products and an empty string otherwise.
        /// </summary>
        private string GetName()
        {
            string name = string.Empty;
            if (_contentType == ContentType.Product)
            {
                name = Product.Name;
            }

            return name;
        }

        /// <summary>
        /// Queries the product service directly each time, without the caching done by the Product
        /// property.
        /// </summary>
        private Product GetProduct(int itemId)
        {
            return _productService.GetProduct(itemId);
        }

        /// <summary>
        /// Picks the target URL and caption. With direct click-through enabled and a non-empty
        /// product website URL, that URL is used with the direct caption. Otherwise the lead form
        /// URL is used with a caption chosen by the action name.
        /// </summary>
        private void RenderLeadButton(HtmlTextWriter htmlWriter, Product product, int vendorId, VerticalPlatform.Core.Data.Entities.Action leadType, string cssClass, string informationLinkPrefix, bool includeInformationLink, string requestInfoClass, bool alternative)
        {
            string navigationUrl = string.Empty;
            string caption = string.Empty;
            string trackableProductWebsiteLink = string.Empty;

            if (_directClickThrough)
            {
                trackableProductWebsiteLink =  _urlService.GetProductWebsiteUrl(product.Id, vendorId, SiteContext.Current.CurrentUser.Location);
            }
            // The direct route needs both the flag and a non-empty URL. For example, "button
            // primary action-1" becomes "button primary action-1 leadClickThrough".
            if (_directClickThrough && !string.IsNullOrEmpty(trackableProductWebsiteLink))
            {
                navigationUrl = trackableProductWebsiteLink;
                caption = GetDirectClickThroughCaption();
                cssClass = string.Format(CultureInfo.InvariantCulture, "{0} leadClickThrough", cssClass);
            }
            else
            {
                // Built from site, action name, content id, category, vendor and matrix position,
                // so the lead form knows the product's context.
                navigationUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, leadType.Name, _contentId.ToString(CultureInfo.InvariantCulture), CategoryId, vendorId, MatrixPosition);

                if (leadType.Name == "PrimaryLeadForm")
                {
                    caption = GetPrimaryLeadCaption();
                }
                else if (leadType.Name == "SecondaryLeadForm")
                {
                    caption = GetSecondaryLeadCaption();
                }
                else
                {
                    caption = leadType.Title;
                }
            }

            // The setting must equal "True" exactly, so "true" does not enable the popup. When
            // enabled, both links get the popup class and the page gets the popup scripts.
            if (GetSetting("StickyHeaderOpenLeadFormPopup", "False") == "True")
            {
                cssClass += " lead-action-btn";
                requestInfoClass += " lead-action-btn";
                LeadForm.LeadFormPopup.EnableLeadFormPopupScripts(this.Page);
            }

            // No id is passed and newWindow is false, so lead links open in the same window and
            // carry no tracking id.
            this.RenderSingleSpecificationLink(
                htmlWriter,
                caption,
                navigationUrl,
                alternative,
                true,
                cssClass,
                string.Empty,
                informationLinkPrefix,
                includeInformationLink,
                product,
                false, requestInfoClass, isClickThroughAction: false);
        }

        /// <summary>
        /// Uses the site's DirectClickThroughCaption when it is non-empty, else "Product Info".
        /// </summary>
        private string GetDirectClickThroughCaption()
        {
            string caption = "Product Info";
            SiteParameter directClickCaption = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.DirectClickThroughCaption);
            if (directClickCaption != null && !string.IsNullOrEmpty(directClickCaption.ParameterValue))
            {
                caption = directClickCaption.ParameterValue;
            }
            return caption;

        }

        /// <summary>
        /// Category parameter first, then the site parameter of the same type, then "Request
        /// Quote". An empty category value falls through to the site.
        /// </summary>
        private string GetPrimaryLeadCaption()
        {
            SiteParameter leadCaption = null;
            string caption = "Request Quote";
            CategoryParameter primaryLeadCaption = _categoryService.GetCategoryParameter(CategoryId, ParameterType.DefaultLeadSubmitButtonText);
            if (primaryLeadCaption != null && !string.IsNullOrEmpty(primaryLeadCaption.ParameterValue))
            {
                caption = primaryLeadCaption.ParameterValue;
            }
            else
            {
                leadCaption = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.DefaultLeadSubmitButtonText);
                if (leadCaption != null && !string.IsNullOrEmpty(leadCaption.ParameterValue))
                {
                    caption = leadCaption.ParameterValue;
                }

            }
            return caption;
        }

        /// <summary>
        /// Uses the site's catalog Get Quote caption when it is non-empty, else "Get Quote".
        /// </summary>
        private string GetSecondaryLeadCaption()
        {
            SiteParameter secondaryLeadCaption = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.CatalogGetQuoteButtonCaptionText);
            string caption = "Get Quote";
            if (secondaryLeadCaption != null && !string.IsNullOrEmpty(secondaryLeadCaption.ParameterValue))
            {
                caption = secondaryLeadCaption.ParameterValue;
            }

            return caption;
        }

        /// <summary>
        /// Writes span.price wrapping the main anchor and an optional request-information anchor.
        /// AddAttribute calls attach to the next RenderBeginTag, so attributes added before the
        /// span go on the span and those added after it go on the anchor.
        /// </summary>
        private void RenderSingleSpecificationLink(
            HtmlTextWriter writer,
            string value,
            string url,
            bool alternative,
            bool encode,
            string linkClass,
            string id,
            string informationLinkPrefix,
            bool includeInformationLink,
            Product product,
            bool newWindow,
            string requestInfoClass,
            bool isClickThroughAction = false)
        {

            bool isMobile = Request.Browser.IsMobileDevice;

            string style = "productDetailSpecRow clearfix";

            if (alternative)
            {
                style = "productDetailSpecRow alternatingRow clearfix";
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Class, style);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "price");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);

            // The data-completeUrl attribute is added only when a link class is given, so the
            // client-side hooks see it only on classed links.
            if (!string.IsNullOrEmpty(linkClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);
                writer.AddAttribute("data-completeUrl", url);
            }

            if (newWindow)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            // rel="nofollow" goes only on click-through actions whose URL UrlHelper treats as
            // external.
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

            // The secondary link needs both the show flag and a non-empty prefix, because the
            // prefix is its only text.
            if (includeInformationLink && !string.IsNullOrEmpty(informationLinkPrefix))
            {
                RenderRequestInformationLink(writer, url, informationLinkPrefix, newWindow, id, requestInfoClass);
            }

            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes a second anchor to the same URL, sharing the main link's id when one was given
        /// and always carrying data-completeUrl.
        /// </summary>
        private static void RenderRequestInformationLink(HtmlTextWriter writer, string url, string informationLinkPrefix, bool newWindow, string id, string requestInfoClass)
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

            writer.AddAttribute("data-completeUrl", url);

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            if (!string.IsNullOrEmpty(informationLinkPrefix))
            {
                writer.Write(informationLinkPrefix);
            }
            writer.RenderEndTag();
        }

        /// <summary>
        /// Does nothing once a price has been written. With prices hidden site-wide, it writes the
        /// blank-catalog text only when no action was shown. Otherwise it shows the first price of
        /// the manufacturer entry in the first vendor-information group, if DisplayPriceDetails is
        /// enabled for that product and vendor.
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
                    }
                }
                else
                {
                    IEnumerable<ProductVendorsInformation> vendorInformations = _productService.GetProductVendorsInformation(product.Id.ToString(CultureInfo.InvariantCulture), SiteContext.Current.CurrentUser.Location);

                    ProductVendorInformation manufacturerInfomation = vendorInformations.FirstOrDefault().VendorInformation.FirstOrDefault(p => p.ProductVendor.IsManufacturer);

                    if (manufacturerInfomation != null && _parameterManager.GetHierarchicalProductDisplayStatusParameter(product.Id, manufacturerInfomation.Vendor.Id, ParameterType.DisplayPriceDetails) == DisplayStatus.Enabled && manufacturerInfomation.PriceInformations.Count > 0)
                    {
                        bool isShowPrice = true;
                        // Guests see a sign-in link instead of the price only when the site
                        // parameter is exactly "True".
                        if (_parameterManager.GetSiteParameter(ParameterType.HidePriceInformationForGuestUsers) == "True" && SiteContext.Current.CurrentUser.Authenticated == false)
                            isShowPrice = false;
                        this.RenderPrice(htmlWriter, manufacturerInfomation.PriceInformations[0], isShowPrice);
                    }

                }
            }
        }

        /// <summary>
        /// Formats the price with the culture named by the user's country, falling back to the
        /// invariant culture when the name is empty or not a known culture. The currency symbol is
        /// replaced by the one for the price's currency in that country. For example, 12.5 under
        /// "en-US" with "$" gives "$12.50".
        /// </summary>
        private void RenderPrice(HtmlTextWriter htmlWriter, ProductVendorPriceInformation priceInformation, bool showPrice)
        {
            if (showPrice)
            {
                string currencySymbol = string.Empty;
                string currentUserCultureName = string.Empty;

                Country country = SiteContext.Current.CurrentUser.Country;
                if (country != null)
                {
                    currencySymbol = _locationService.GetCurrencySymbol(priceInformation.Price.CurrencyId, country.Id);
                    if (!string.IsNullOrEmpty(country.CultureName))
                        currentUserCultureName = country.CultureName;
                }
                CultureInfo currentUserCulture = null;
                try
                {
                    currentUserCulture = new CultureInfo(currentUserCultureName);
                }
                catch (System.ArgumentException)
                {
                    // CultureNotFoundException derives from ArgumentException, so an unknown
                    // culture name lands here. An empty name gives the invariant culture, whose
                    // NumberFormat can be changed because the instance is newly created.
                    currentUserCulture = new CultureInfo(string.Empty);
                }
                // Without a country the symbol is empty, so the formatted price shows no currency
                // sign.
                currentUserCulture.NumberFormat.CurrencySymbol = currencySymbol;
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "stickyHeaderPrice");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(string.Format(currentUserCulture, "{0:c}", priceInformation.Price.Price));
                htmlWriter.RenderEndTag();
            }
            else
            {
                RenderLink(htmlWriter, "loginlink", "Sign In to see prices", "Pricing Info", "#");
            }

            // Set in both branches, so a sign-in link also counts as the rendered price.
            _priceRendered = true;
        }

        private void RenderLink(HtmlTextWriter htmlWriter, string cssClass, string title, string caption, string navigaionUrl)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigaionUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(caption);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// The first encode flag decides between encoded and raw text, and no flag means encoded.
        /// The help-text anchor is placed inside the same span after the label.
        /// </summary>
        private void RenderPriceLabel(HtmlTextWriter writer, string cssClass, string value, params bool[] encode)
        {
            if (!string.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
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

            this.RenderPriceLabelHelpText(writer);

            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes the non-breaking space entity raw so the help anchor has visible width; the help
        /// text appears only as its title.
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
        /// Adds the nave links to the scope.
        /// </summary>
        private void AddNavLinks(HtmlTextWriter htmlWriter)
        {
            // Lists every other non-empty child module of the parent container. Each item's anchor
            // points at "#" plus the module's ClientID and carries the module instance id as its
            // id.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sticky-anchor-links");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (ModuleBase module in this.ParentContainer.ChildModules)
            {
                // Skipping this module's own definition name and empty modules keeps the list to
                // sections that actually appear on the page.
                if (!module.ModuleInstanceInformation.Definition.Name.Equals(StickyHeaderName) && !module.IsEmpty)
                {
                    if (!string.IsNullOrWhiteSpace(module.TitleLinkUrl))
                    {
                        // This class is queued before the li is opened, so the item gets the
                        // module definition name as its class only when the module has a title
                        // link URL.
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, module.ModuleInstanceInformation.Definition.Name);
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, module.ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#" + module.ClientID);

                    string title = module.Title;

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    // With a title link URL, the title sits in an inner anchor to that URL inside
                    // the outer "#" anchor. Otherwise the encoded title is written directly.
                    if (!string.IsNullOrWhiteSpace(module.TitleLinkUrl))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, module.TitleLinkUrl);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.WriteEncodedText(title);
                        htmlWriter.RenderEndTag();
                    }
                    else
                    {
                        htmlWriter.WriteEncodedText(title);
                    }

                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }

            htmlWriter.RenderEndTag();
        }
    }
}
