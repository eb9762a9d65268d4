/*
 * Renders a related-products panel for the product and category named in the query string. OnLoad
 * reads the ids, checks whether the panel should hide for search categories, then runs
 * GetSettings, DisplayRelatedProducts and AddStartupScript in that order. GetSettings fills the
 * image and lead-action flags that GetRelatedProducts uses to pick which product query to run.
 * That choice also rewrites _displayCompareLink, which then decides whether the page shows compare
 * or request-information controls and what the client script is told. Each product is written as
 * HTML into one string, assigned to the literal, and paged through the pager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Constants;
using ObmeMex.Controls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web;
using VerticalPlatform.Core.Services;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.CompositeEntities;
using System.Linq;

namespace ObmeMex.Modules.RelatedProduct
{
    public partial class RelatedProduct : MelraDex.Web.UI.ModuleBase
    {
        #region Fields

        private const string ProductImageSizeExtension = "";

        /// <summary>
        /// Services are created once per control instance when it is constructed and shared by
        /// every method below.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        private ProductService _productService = ServiceFactory.CreateService<ProductService>();

        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();

        /// <summary>
        /// Cached product id: 0 means not yet read or not parsable, so ProductId re-reads the query
        /// string on every access while it stays 0.
        /// </summary>
        private int _productId;

        private int _categoryId;

        /// <summary>
        /// Default of 20 is overwritten in GetSettings; a non-numeric setting leaves 0 here,
        /// because int.TryParse writes 0 on failure.
        /// </summary>
        private int _pageSize = 20;

        private bool _hideWhenEmpty;

        private bool _productImageDisplay;

        /// <summary>
        /// Set only in GetSettings and read by GetRelatedProducts to choose between the same-vendor
        /// query and the other-vendor queries.
        /// </summary>
        private bool _allActionDisable;

        /// <summary>
        /// Starts true and is cleared in GetSettings when the product, the vendor parameter or the
        /// primary lead action turns leads off.
        /// </summary>
        private bool _leadEnabledForTargetVendor = true;

        private string _leadTurnOffText = "Inquire";

        /// <summary>
        /// Caps how many related ids GetCompareAllButtonUrl adds after the current product, and is
        /// passed to the client script. A non-numeric setting leaves 0, as with _pageSize.
        /// </summary>
        private int _noOfItemsToCompare = 5;

        /// <summary>
        /// Starts true but is reassigned by GetRelatedProducts, so anything reading it must run
        /// after DisplayRelatedProducts. RenderAllButton, RenderProductSelectSection and
        /// AddStartupScript all read it.
        /// </summary>
        private bool _displayCompareLink = true;

        private int _manufacturerId;

        /// <summary>
        /// Reported through IsEmpty; set by OnLoad or DisplayRelatedProducts only when the panel
        /// should be treated as having nothing to show.
        /// </summary>
        private bool _isEmpty = false;

        private bool _disablePaging;

        /// <summary>
        /// Set in OnInit and used in DisplayRelatedProducts to add an extra CSS class to the
        /// container.
        /// </summary>
        private bool _isInProductDisabledPage;
        #endregion

        #region Properties

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Lazily parses "pid". For example, "pid=15" yields 15 and caches it, while "pid=abc"
        /// yields 0 and is parsed again on the next access.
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
        /// Prefers "ncatid" over "catid". For "ncatid=12&amp;catid=7" the result is 12. For
        /// "ncatid=x&amp;catid=7" the first TryParse fails, so the else-if branch yields 7. The
        /// result is cached once it is non-zero.
        /// </summary>
        private int CategoryId
        {
            get
            {
                int currentCategoryId = 0;
                if (_categoryId == 0)
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) &&
                        int.TryParse(Request.QueryString["ncatid"], out currentCategoryId))
                    {
                        _categoryId = currentCategoryId;
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) &&
                        int.TryParse(Request.QueryString["catid"], out currentCategoryId))
                    {
                        _categoryId = currentCategoryId;
                    }
                }

                return _categoryId;
            }
        }

        /// <summary>
        /// Not cached: every access loads the category again. It is true only when the category id
        /// is positive, the category exists and it is flagged as a search category.
        /// </summary>
        private bool IsSearchCategory
        {
            get
            {
                bool searchCategory = false;
                if (CategoryId > 0)
                {
                    Category category = _categoryService.GetById(CategoryId);
                    if (category != null)
                    {
                        if (category.IsSearchCategory)
                        {
                            searchCategory = true;
                        }
                    }
                }
                return searchCategory;
            }
        }

        /// <summary>
        /// Lazily parsed from "vendor", in the same way as ProductId. This id is what the settings
        /// and action checks use, while GetRelatedProducts looks up the manufacturer from the
        /// product itself.
        /// </summary>
        private int ManufacturerId
        {
            get
            {
                if (_manufacturerId == 0 && !string.IsNullOrEmpty(Request.QueryString["vendor"]))
                {
                    int.TryParse(Request.QueryString["vendor"], out _manufacturerId);
                }

                return _manufacturerId;
            }
        }
        #endregion

        #region protected Methods

        private void SetTitle()
        {
            this.Title = string.Empty;
        }

        /// <summary>
        /// The page-name check runs during init, before OnLoad renders anything, so the flag is
        /// ready when the markup is built.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _isInProductDisabledPage = SiteContext.Current.CurrentPage.Name == "ProductDisabled";
        }

        /// <summary>
        /// Ids must both be positive before anything renders. When either is missing, the control
        /// renders nothing and is marked empty only if the hide-when-empty setting is on. The call
        /// order matters: GetSettings fills the flags used for the query, and
        /// DisplayRelatedProducts may change _displayCompareLink, which AddStartupScript then
        /// embeds. The elapsed time is logged for the load.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            base.OnLoad(e);

            _hideWhenEmpty = GetBooleanSetting("RelatedProductModuleHideWhenEmpty", false);

            if (ProductId > 0 && CategoryId > 0)
            {
                if (!HideWhenSeachCategory())
                {
                    GetSettings();
                    DisplayRelatedProducts();
                    AddStartupScript();
                }
                else
                {
                    _isEmpty = true;
                }
            }
            else if (_hideWhenEmpty)
            {
                _isEmpty = true;
            }

            watch.Stop();
            LogTime((int)watch.ElapsedMilliseconds, "Load");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Attributes must be added before RenderBeginTag, because HtmlTextWriter applies pending
        /// attributes to the next tag it opens. Id, title and class are skipped when empty, but
        /// href is always written. The display text is written unencoded, which lets
        /// GetProductImageHtml pass an img tag in as link content.
        /// </summary>
        private static void RenderLink(HtmlTextWriter writer, string displayText, string id, string title, string url, string cssClass)
        {
            if (!string.IsNullOrEmpty(id))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);

            if (!string.IsNullOrEmpty(title))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }

            if (!string.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(displayText);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Hides the panel only when the site setting is on and the current category is a search
        /// category. With the setting off, the category is never loaded.
        /// </summary>
        private bool HideWhenSeachCategory()
        {
            bool hideControl = false;
            if (GetBooleanSetting("RelatedProductModuleHideWhenNavigatedFromSeachCategory", false))
            {
                if (IsSearchCategory)
                {
                    hideControl = true;
                }
            }

            return hideControl;
        }

        /// <summary>
        /// Adds a document-ready script that calls the relatedProduct jQuery plugin on the
        /// container with an options object. The script key and the options variable name both
        /// include the container's ClientID, so each instance on a page gets its own entry.
        /// </summary>
        private void AddStartupScript()
        {
            string leadFormUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id,
                "PrimaryLeadForm",
                string.Empty,
                CategoryId,
                null,
                string.Empty);

            string scriptKey = "RelatedProduct" + divRelatedProduct.ClientID;

            string scriptName = "options" + divRelatedProduct.ClientID;

            // The Boolean is lower-cased so that "True" becomes the JavaScript literal true. Each
            // string value is placed inside single quotes in the generated script.
            string script = @"$(document).ready(function() {" +
    "var " + scriptName + " = {" +
        "comparePageUrl : '" + GetCompareMatrixPageUrl() + "'," +
        "compareParameter : 'compare'," +
        "pageProductId : '" + ProductId.ToString() + "'," +
        "displayCompare : " + _displayCompareLink.ToString().ToLower(CultureInfo.CurrentCulture) + "," +
        "leadFormUrl : '" + leadFormUrl + "'," +
        "leadProductIdParameter : 'cids'," +
        "noOfItemsToCompare : " + _noOfItemsToCompare.ToString() + "};" +
    "$(\"#" + divRelatedProduct.ClientID + "\").relatedProduct(" + scriptName + ");});";

            SiteContext.Current.PageScripts.Add(scriptKey, script);
        }

        /// <summary>
        /// Builds every product's markup into one string and assigns it to the literal in a single
        /// step. With zero results and hide-when-empty off, the literal stays unset and the control
        /// is not marked empty. The pager is hidden only when there are results and paging is
        /// disabled.
        /// </summary>
        private void DisplayRelatedProducts()
        {
            ProductCollection relatedProducts = GetRelatedProducts();
            if (relatedProducts.Count > 0)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                if (_isInProductDisabledPage)
                {
                    // Appends rather than replaces, so classes already on the container are kept.
                    divRelatedProduct.Attributes["class"] += " productDisabled";
                }

                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                RenderAllButton(htmlWriter, relatedProducts);

                foreach (Product product in relatedProducts)
                {
                    RenderProduct(htmlWriter, product);
                }

                ltlRelatedProduct.Text = stringWriter.ToString();

                if (_disablePaging)
                {
                    pgrRelatedProduct.Visible = false;
                }
            }
            else if (relatedProducts.Count == 0 && _hideWhenEmpty)
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Compare mode links to the comparison matrix with the products preselected. Otherwise it
        /// links to the primary lead form with "All" and uses a configurable button text.
        /// </summary>
        private void RenderAllButton(HtmlTextWriter htmlWriter, ProductCollection products)
        {
            string url = string.Empty;
            string displayText = string.Empty;
            string title = string.Empty;
            string cssClass = string.Empty;

            if (_displayCompareLink)
            {
                url = GetCompareAllButtonUrl(products);
                displayText = "Compare All Related";
                title = "Compare All Related Products";
                cssClass = "button compareAll";
            }
            else
            {
                url = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", "All", CategoryId, null, string.Empty);
                displayText = GetRequestAllInformationButtonText();
                title = displayText;
                cssClass = "button requestInfoAllButton";
            }

            RenderLink(htmlWriter, displayText, null, title, url, cssClass);
        }

        /// <summary>
        /// Output shape: div.product containing div.inner, which holds an optional image link and a
        /// paragraph link, followed by the compare checkbox section. The checkbox section is a
        /// sibling of div.inner, which is why the inner div is closed first.
        /// </summary>
        private void RenderProduct(HtmlTextWriter htmlWriter, Product product)
        {
            string url = UrlBuilder.GetProductDetailPageUrl(product.Id, null);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "inner");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (product.HasImage && _productImageDisplay)
            {
                string image = GetProductImageHtml(product);
                RenderLink(htmlWriter, image, null, product.Name, url, null);
            }

            Vendor vendor, manufacturer;

            // The name shown is the parent vendor's when the manufacturer has a parent that can be
            // loaded. For example, with ParentVendorId 42 and vendor 42 found, vendor 42's name is
            // shown. If the parent lookup returns null, the manufacturer's own name is used.
            manufacturer = _productService.GetManufacturer(product.Id);
            if (manufacturer.ParentVendorId.HasValue)
            {
                vendor = _productService.GetVendor(manufacturer.ParentVendorId.Value);
                if (vendor == null)
                {
                    vendor = manufacturer;
                }
            }
            else
            {
                vendor = manufacturer;
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
            RenderLink(htmlWriter, product.Name + " from " + vendor.Name, null, null, url, "url fn");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            RenderProductSelectSection(htmlWriter, product.Id);

            htmlWriter.RenderEndTag();
        }

        private string GetProductImageHtml(Product product)
        {
            // An empty setting keeps Medium. A non-empty value goes through Enum.Parse, so it must
            // match a ThumbImagesSize member name exactly, since the parse is case-sensitive.
            string size = GetSetting("RelatedProductModuleImageSizeExtension");
            ThumbImagesSize imageSize = ThumbImagesSize.Medium;
            if (!string.IsNullOrEmpty(size))
            {
                imageSize = (ThumbImagesSize)Enum.Parse(typeof(ThumbImagesSize), size);
            }

            Site site = _siteService.GetSite(product.SiteId);
            string imageUrl = _mediaService.GetContentImage(site, ContentType.Product, product.Id, imageSize);
            // A null URL becomes empty, so the img tag still gets a src attribute.
            if (imageUrl == null)
            {
                imageUrl = string.Empty;
            }

            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "photo");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlWriter.RenderEndTag();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Each checkbox carries the product id formatted with the invariant culture, which the
        /// client script can read. The label text follows _displayCompareLink, so this section must
        /// render after GetRelatedProducts has set it.
        /// </summary>
        private void RenderProductSelectSection(HtmlTextWriter htmlWriter, int productId)
        {
            string compareText = "select to compare";
            if (!_displayCompareLink)
            {
                compareText = "select to request information";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compare checked");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, productId.ToString(CultureInfo.InvariantCulture));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlWriter.Write(compareText);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Returns an empty collection when the product does not exist, before any action lookup
        /// runs. When the manufacturer is null, the result is also empty and the pager's totals are
        /// left untouched. primaryActionId stays 0 when the product's site has no lead-form action
        /// named "PrimaryLeadForm".
        /// </summary>
        private ProductCollection GetRelatedProducts()
        {
            Vendor manufacturer = _productService.GetManufacturer(ProductId);
            Product product = _productService.GetProduct(ProductId);
            if (product == null)
            {
                return new ProductCollection();
            }
            ActionCollection actionsForTargetSite = _leadService.GetActionsBySiteIdActionType(product.SiteId, ActionType.LeadForm);
            bool otherActionEnabled = OtherEnabledActionExist();
            ProductCollection products = new ProductCollection();

            int primaryActionId = 0;
            var primaryActions = actionsForTargetSite.Where(item => item.Name == "PrimaryLeadForm").Select(item => item.Id);
            if (primaryActions.Count() > 0)
            {
                primaryActionId = primaryActions.First();
            }

            if (manufacturer != null)
            {
                // The page size is applied to the pager before its starting and ending row numbers
                // are read for the query.
                pgrRelatedProduct.RecordsPerPage = _pageSize;

                // Runs the same-vendor query when actions are not all disabled and either leads
                // are enabled for the target vendor or another enabled action exists. For example,
                // with _allActionDisable false, leads off and another action enabled, this branch
                // runs and compare mode is kept.
                if ((!_allActionDisable) && (_leadEnabledForTargetVendor || otherActionEnabled))
                {
                    products = _productService.GetRelatedProducts(CategoryId, manufacturer.Id, ProductId,
                        pgrRelatedProduct.StartingRowNumber, pgrRelatedProduct.EndingRowNumber, true,
                        SiteContext.Current.CurrentUser.Location);
                    _displayCompareLink = true;
                }
                else
                {
                    // Fallback chain: first other vendors' products tied to the primary action, in
                    // request-information mode. If that is empty, the same-vendor query with a
                    // null flag switches back to compare mode. If that is also empty, all related
                    // products from other vendors are tried, still in compare mode.
                    _displayCompareLink = false;
                    products = _productService.GetRelatedProductsForOtherVendors(CategoryId, manufacturer.Id,
                        pgrRelatedProduct.StartingRowNumber, pgrRelatedProduct.EndingRowNumber, primaryActionId);

                    if (products.Count == 0)
                    {
                        products = _productService.GetRelatedProducts(CategoryId, manufacturer.Id,
                        ProductId, pgrRelatedProduct.StartingRowNumber, pgrRelatedProduct.EndingRowNumber, null,
                        SiteContext.Current.CurrentUser.Location);
                        _displayCompareLink = true;

                        if (products.Count == 0)
                        {
                            products = _productService.GetAllRelatedProductsForOtherVendors(CategoryId,
                                ProductId, ManufacturerId, pgrRelatedProduct.StartingRowNumber,
                                pgrRelatedProduct.EndingRowNumber);
                        }
                    }
                }

                // TotalCount is nullable, so .Value requires the service to have set a total on
                // whichever collection was returned.
                pgrRelatedProduct.TotalRecords = products.TotalCount.Value;
            }

            return products;
        }

        private void GetSettings()
        {
            // An empty setting keeps the current _pageSize, while an unparsable one leaves it 0.
            string pageSize = GetSetting("RelatedProductModulePageSize", "20");
            if (!string.IsNullOrEmpty(pageSize))
            {
                int.TryParse(pageSize, out _pageSize);
            }

            // Image display precedence: a category parameter of 1 shows images. When the category
            // parameter is missing or equals 2, the site parameter decides and shows images only
            // when it equals 1. Any other category value leaves images hidden.
            CategoryParameter productImageParameter = _categoryService.GetCategoryParameter(CategoryId, ParameterType.ShowProductImage);
            SiteParameter siteParameterName = null;

            if (productImageParameter == null)
            {
                siteParameterName = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ShowProductImage);

                if (siteParameterName != null)
                {
                    if (siteParameterName.ParameterValue == 1.ToString(CultureInfo.InvariantCulture))
                    {
                        _productImageDisplay = true;
                    }
                }
            }
            else if (productImageParameter.ParameterValue == 2.ToString(CultureInfo.InvariantCulture))
            {
                siteParameterName = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ShowProductImage);
                if (siteParameterName != null)
                {
                    if (siteParameterName.ParameterValue == 1.ToString(CultureInfo.InvariantCulture))
                    {
                        _productImageDisplay = true;
                    }
                }
            }
            else if (productImageParameter.ParameterValue == 1.ToString(CultureInfo.InvariantCulture))
            {
                _productImageDisplay = true;
            }

            // These flags are looked up by the query-string vendor and product ids, not by the
            // manufacturer that GetRelatedProducts loads from the product.
            bool allActionDisable = _productService.IsAllActionsDisable(ManufacturerId);

            bool isAllActionsDisableProduct = _productService.IsAllActionsDisableProduct(ProductId);

            bool isAllActionsEnableProductForVendor = true;

            // A missing vendor parameter counts as enabled; only a stored value of 0 turns it off.
            VendorParameter isAllActionsEnableForVendor = _productService.GetVendorParameter(ManufacturerId, ParameterType.ProductAllActionsEnabled);
            if (isAllActionsEnableForVendor != null)
            {
                if (isAllActionsEnableForVendor.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                {
                    isAllActionsEnableProductForVendor = false;
                }
            }

            if (allActionDisable)
            {
                _allActionDisable = true;
            }

            // Any one of the three conditions turns leads off for the target vendor, which can
            // push GetRelatedProducts into its other-vendor fallback.
            if (isAllActionsDisableProduct || !isAllActionsEnableProductForVendor || !PrimaryLeadActionEnable())
            {
                _leadEnabledForTargetVendor = false;
            }

            // Stored only when the site parameter is present and non-empty; otherwise the default
            // text is kept.
            SiteParameter turnOffLeadParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.LeadFormTurnOffText);
            if (turnOffLeadParameter != null && !string.IsNullOrEmpty(turnOffLeadParameter.ParameterValue))
            {
                _leadTurnOffText = turnOffLeadParameter.ParameterValue;
            }

            string compareItems = GetSetting("RelatedProductModuleCompareItemCount", "5");
            if (!string.IsNullOrEmpty(compareItems))
            {
                int.TryParse(compareItems, out _noOfItemsToCompare);
            }

            _disablePaging = GetBooleanSetting("RelatedProductModuleDisablePaging", false);
        }

        /// <summary>
        /// Resolves the primary lead-form action across the product, manufacturer, category and
        /// site scopes. It reports disabled only when an action is found with attached content that
        /// is explicitly disabled. A missing action or missing content counts as enabled.
        /// </summary>
        private bool PrimaryLeadActionEnable()
        {
            bool isPrimaryLeadActionEnable = true;
            Dictionary<ContentType, int> contents = new Dictionary<ContentType, int>();
            contents.Add(ContentType.Product, ProductId);
            contents.Add(ContentType.Manufacturer, ManufacturerId);
            contents.Add(ContentType.Category, CategoryId);
            contents.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation primaryLeadAction = _leadService.GetActionInformation(contents, ActionType.LeadForm, "PrimaryLeadForm");
            if (primaryLeadAction != null)
            {
                if (primaryLeadAction.ActionContent != null)
                {
                    if (!primaryLeadAction.ActionContent.Enabled)
                    {
                        isPrimaryLeadActionEnable = false;
                    }
                }
            }

            return isPrimaryLeadActionEnable;
        }

        /// <summary>
        /// Points the client script at the comparison matrix for the current category without
        /// preselected products; the plugin receives the "compare" parameter name separately.
        /// </summary>
        private string GetCompareMatrixPageUrl()
        {
            StringDictionary extraParameters = new StringDictionary();
            extraParameters.Add("catid",
                CategoryId.ToString(CultureInfo.InvariantCulture));

            return UrlBuilder.GetHorizontalMatrixUrl(CategoryId, extraParameters);
        }

        /// <summary>
        /// Lists the current product first, then up to _noOfItemsToCompare related ids. For
        /// example, current product 10, related 21 to 30 and a limit of 5 give "10,21,22,23,24,25".
        /// A limit of 0 gives only "10", and a negative limit is never matched, so every related id
        /// is added.
        /// </summary>
        private string GetCompareAllButtonUrl(ProductCollection products)
        {
            StringBuilder productIds = new StringBuilder();
            productIds.Append(ProductId);
            int selectCount = 0;
            foreach (Product product in products)
            {
                if (selectCount == _noOfItemsToCompare)
                {
                    break;
                }

                productIds.AppendFormat(",{0}", product.Id);

                selectCount++;
            }

            StringDictionary extraParameters = new StringDictionary();
            extraParameters.Add("catid",
                CategoryId.ToString(CultureInfo.InvariantCulture));

            extraParameters.Add("compare", productIds.ToString());

            return UrlBuilder.GetHorizontalMatrixUrl(CategoryId, extraParameters);
        }

        /// <summary>
        /// Text precedence: the category parameter, then the site parameter, then the built-in
        /// default. Empty values at either level are skipped.
        /// </summary>
        private string GetRequestAllInformationButtonText()
        {
            string infoButtonText = "Get Quote for All";

            CategoryParameter leadButtonTextCategoryParameter =
                _categoryService.GetCategoryParameter(CategoryId, ParameterType.LeadFormButtonText);
            if (leadButtonTextCategoryParameter != null &&
                !string.IsNullOrEmpty(leadButtonTextCategoryParameter.ParameterValue))
            {
                infoButtonText = leadButtonTextCategoryParameter.ParameterValue;
            }
            else
            {
                SiteParameter leadButtonTextSiteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.LeadFormButtonText);
                if (leadButtonTextSiteParameter != null && !string.IsNullOrEmpty(leadButtonTextSiteParameter.ParameterValue))
                {
                    infoButtonText = leadButtonTextSiteParameter.ParameterValue;
                }
            }

            return infoButtonText;
        }

        /// <summary>
        /// Resolves the action for the same four scopes without naming an action type. The result
        /// is true only when neither the product nor the vendor has all actions disabled, the
        /// resolved action is not "PrimaryLeadForm", and its content exists and is enabled.
        /// </summary>
        private bool OtherEnabledActionExist()
        {
            bool isAvailableOtherAction = false;
            Dictionary<ContentType, int> contents = new Dictionary<ContentType, int>();
            contents.Add(ContentType.Product, ProductId);
            contents.Add(ContentType.Manufacturer, ManufacturerId);
            contents.Add(ContentType.Category, CategoryId);
            contents.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation leadAction = _leadService.GetActionInformation(contents);
            if (!_productService.IsAllActionsDisableProduct(ProductId) && !_productService.IsAllActionsDisable(ManufacturerId)
                    && leadAction != null && leadAction.Action.Name != "PrimaryLeadForm"
                    && leadAction.ActionContent != null && leadAction.ActionContent.Enabled)
            {
                isAvailableOtherAction = true;
            }

            return isAvailableOtherAction;
        }

        #endregion

    }
}
