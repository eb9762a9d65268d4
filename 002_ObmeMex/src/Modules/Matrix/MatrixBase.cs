/*
 * Renders the shared parts of a product matrix through an HtmlTextWriter: action links, price
 * spans, compression group links and featured-product URLs. The abstract base holds per-instance
 * state (data manager, settings, keys, analytics, tracking builder), while most helpers are static
 * and take their inputs from a MatrixRenderingParameter. RenderActions drives the main path. It
 * filters the product's actions and renders each enabled one through RenderAction, which
 * dispatches to lead, direct click-through or click-through rendering. It places the price after
 * the first rendered action and records tracking for each one. Attributes are always queued on the
 * writer before RenderBeginTag, so they attach to the tag opened next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Enumerations;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Concrete matrix types derive from this and implement Render; the static helpers can also be
    /// called without an instance.
    /// </summary>
    internal abstract class MatrixBase
    {
        private MatrixSettings _settings;
        private MatrixKeys _matrixKeys;

        /// <summary>
        /// CSS class names available to derived classes for review and citation markup.
        /// </summary>
        protected const string WriteAReviewCssClass = "writeReview";
        protected const string FirstReviewCssClass = "firstReview";
        protected const string HaveCitationsCssClass = "haveCitations";
        protected const string NoCitationsCssClass = "noCitations";

        /// <summary>
        /// Exposed by reference through ProductMatrixPosition, so callers can add entries to this
        /// same dictionary.
        /// </summary>
        private Dictionary<int, int> _matrixPosition = new Dictionary<int, int>();

        /// <summary>
        /// Action name that marks the featured product click-through; FilterFeaturedClickthroughs
        /// uses it to pick that action out and to drop it in the default case.
        /// </summary>
        private const string FeaturedProductClickThrough = "FeaturedProductClickThrough";

        private WebAnalytics _webAnalytics;
        /// <summary>
        /// May stay null when the three-argument constructor is used; RenderActions and
        /// RenderClickThroughAction check for null before tracking.
        /// </summary>
        private ClickThroughTrackingCodeBuilder _clickThroughTrackingBuilder;
        private DataManager _dataManager;

        #region Constructors

        public MatrixBase(DataManager data, MatrixSettings matrixSettings, MatrixKeys matrixKeys)
        {
            _dataManager = data;
            _settings = matrixSettings;
            _matrixKeys = matrixKeys;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then also stores the click-through tracking
        /// builder.
        /// </summary>
        public MatrixBase(DataManager data, MatrixSettings matrixSettings, MatrixKeys matrixKeys, ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder)
            : this(data, matrixSettings, matrixKeys)
        {
            _clickThroughTrackingBuilder = clickThroughTrackingCodeBuilder;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Writes the whole matrix; each derived class supplies its own layout.
        /// </summary>
        internal abstract void Render(HtmlTextWriter htmlWriter);

        public WebAnalytics WebAnalytics
        {
            get { return _webAnalytics; }
            set { _webAnalytics = value; }
        }

        public Dictionary<int, int> ProductMatrixPosition
        {
            get { return _matrixPosition; }
        }

        public string SearchOptionIds { get; set; }

        public ClickThroughTrackingCodeBuilder ClickThroughTrackingBuilder
        {
            get { return _clickThroughTrackingBuilder; }
            set { _clickThroughTrackingBuilder = value; }
        }

        public int ModuleInstanceId { get; set; }

        protected DataManager DataManager
        {
            get { return _dataManager; }
        }

        protected MatrixSettings Settings
        {
            get { return _settings; }
        }

        protected MatrixKeys matrixKeys
        {
            get { return _matrixKeys; }
        }

        /// <summary>
        /// Defaults to true; derived classes can override it to turn sorting off.
        /// </summary>
        public virtual bool RenderSorting
        {
            get { return true; }
        }

        public string SearchVendorIds { get; set; }

        #endregion

        #region Render Methods

        /// <summary>
        /// Writes an anchor when navigationUrl is non-empty; otherwise it writes only the caption
        /// text with no tag. Id, title, class and onclick are added only when non-empty, and
        /// target="_blank" only when newWindow is set.
        /// </summary>
        public static void RenderLink(HtmlTextWriter htmlWriter, string id, string caption, string cssClass, string navigationUrl, string title, string onClick, bool newWindow, bool isClickThroughAction = false)
        {
            if (!String.IsNullOrEmpty(navigationUrl))
            {
                if (!String.IsNullOrEmpty(id))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigationUrl);
                if (!String.IsNullOrEmpty(title))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                }
                if (!String.IsNullOrEmpty(cssClass))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                }
                if (newWindow)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }
                if (!string.IsNullOrEmpty(onClick))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
                }
                // add nofollow tag
                if (isClickThroughAction && UrlHelper.IsExternalUrl(navigationUrl))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                }

                // All attributes queued above apply to this tag, so they must be added before
                // RenderBeginTag.
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(caption);
                htmlWriter.RenderEndTag();
            }
            else
            {
                htmlWriter.Write(caption);
            }
        }

        /// <summary>
        /// Wraps all actions and the price in a "leadActions" div. If no action is displayed,
        /// ActionsTurnedOffText is written instead, in the cases worked out below.
        /// </summary>
        public static void RenderActions(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "leadActions");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            ProductVendorInformation productVendorInformation = parameters.ProductModel.ManufacturerInformation;
            ActionInformationCollection actionInformationCollection = parameters.ProductModel.ProductActions;
            bool actionDisplayed = false;
            bool priceDisplayed = false;
            bool priceDisplayednAndNoLeadUsed = false;
            // The site parameter must equal the exact string "True" to suppress prices; any other
            // value leaves prices on.
            bool showPriceDisabled = (parameters.DataManager.GetParameterManager().GetSiteParameter(ParameterType.ShowPriceDisabled) == "True");
            // Counts only actions that were actually displayed, so CSS numbering stays
            // consecutive. For example, if the first enabled action fails to render, the next one
            // is still tried as action-1.
            int actionIndex = 1;

            // The filter fixes the action order, including moving the featured click-through to
            // the front when it applies.
            ActionInformationCollection filteredCollection = FilterActions(parameters, actionInformationCollection);

            foreach (ActionInformation actionInfo in filteredCollection)
            {
                if (actionInfo.ActionContent.Enabled)
                {
                    // ActionIndex is written onto the shared parameter object before each attempt,
                    // because the render methods read it to build their "action-N" CSS class.
                    parameters.ActionIndex = actionIndex;
                    if (RenderAction(htmlWriter, parameters, actionInfo, clickThroughTrackingBuilder))
                    {
                        // The price is rendered at most once, straight after the first action that
                        // displays, so it sits between the first and second action links.
                        if (!priceDisplayed && !showPriceDisabled)
                        {
                            priceDisplayed = RenderPrice(htmlWriter, parameters);
                        }

                        // Each displayed action adds one tracking entry here. Click-through
                        // actions also add their own entry inside RenderClickThroughAction.
                        if (clickThroughTrackingBuilder != null)
                            clickThroughTrackingBuilder.AddTrackingObject(parameters.MatrixSettings.Category, parameters.ProductModel.Product, productVendorInformation.Vendor, parameters.MatrixPosition, null, parameters.VendorGroupPosition, parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured, parameters.MatrixVendorPosition);

                        actionDisplayed = true;
                        actionIndex++;
                    }
                }
            }

            // When no action was displayed, the price is still tried here, so it can appear on its
            // own.
            if (!priceDisplayed && !showPriceDisabled)
            {
                priceDisplayed = RenderPrice(htmlWriter, parameters);
            }

            // The turned-off text is allowed when no price was shown, or when a price was shown
            // and DisplayPriceAndNoLeadText is on. Otherwise a shown price alone fills the block.
            if (priceDisplayed && parameters.MatrixSettings.DisplayPriceAndNoLeadText)
                priceDisplayednAndNoLeadUsed = true;
            else if (!priceDisplayed)
                priceDisplayednAndNoLeadUsed = true;

            // The non-short-circuit & gives the same result as && here, since both operands are
            // plain booleans.
            if (!actionDisplayed & priceDisplayednAndNoLeadUsed)
            {
                htmlWriter.Write(parameters.MatrixSettings.ActionsTurnedOffText);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds the ordered action list. When the product counts as featured (same test as
        /// DisplayedAsFearuredProduct) and the featured click-through exists with a URL, that
        /// action comes first and is followed by every non-click-through action, so other
        /// click-throughs are dropped. Otherwise every action except the featured click-through is
        /// kept, in its original order.
        /// </summary>
        private static ActionInformationCollection FilterFeaturedClickthroughs(MatrixRenderingParameter parameters, ActionInformationCollection actionInformationList)
        {
            ActionInformationCollection filteredActions = new ActionInformationCollection();

            // Only the first action that is both a click-through and named
            // FeaturedProductClickThrough is used.
            ActionInformation featuredActionInformation = actionInformationList.FirstOrDefault(a => a.Action.ActionType == ActionType.ClickThrough && a.Action.Name == FeaturedProductClickThrough);

            //If the product is a featured product
            if (parameters.ProductModel.IsFeaturedProduct && featuredActionInformation != null && featuredActionInformation.ActionUrl != null)
            {
                //Add the FPCT to the top of the collection before adding all other actions
                filteredActions.Add(featuredActionInformation);
                filteredActions.AddRange(actionInformationList.Where(a => a.Action.ActionType != ActionType.ClickThrough));
            }
            //If the product is in the first outside or second outside and FPCT exists, then layout featured ClickThrough
            else if ((parameters.ProductModel.IsFeaturedProduct == false && parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured == false) && (parameters.ProductModel.Product.Rank == 3 || parameters.ProductModel.Product.Rank == 4) && featuredActionInformation != null && featuredActionInformation.ActionUrl != null)
            {
                //Add the FPCT to the top of the collection before adding all other actions
                filteredActions.Add(featuredActionInformation);
                filteredActions.AddRange(actionInformationList.Where(a => a.Action.ActionType != ActionType.ClickThrough));
            }
            else
            {
                filteredActions.AddRange(actionInformationList.Where(a => a.Action.Name != FeaturedProductClickThrough));
            }

            return filteredActions;
        }

        public static ActionInformationCollection FilterActions(MatrixRenderingParameter parameters, ActionInformationCollection actionInformationCollection)
        {
            // Filters the product model's own action list.
            return FilterFeaturedClickthroughs(parameters, parameters.ProductModel.ProductActions);
        }

        /// <summary>
        /// Writes a "price" span only when the hierarchical ShowProductPriceInMatrix parameter for
        /// this product and vendor is Yes and at least one price exists. The return value tells
        /// RenderActions whether a price was written.
        /// </summary>
        public static bool RenderPrice(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            ProductVendorInformation productVendorInformation = parameters.ProductModel.ManufacturerInformation;

            DisplayStatus showProductPriceInMatrix = parameters.DataManager.GetParameterManager().GetHierarchicalProductDisplayStatusParameter(parameters.ProductModel.Product.Id, productVendorInformation.Vendor.Id, ParameterType.ShowProductPriceInMatrix);
            string priceMessage = parameters.DataManager.GetParameterManager().GetSiteParameter(ParameterType.PriceMessage);

            bool priceDisplayed = false;
            if (showProductPriceInMatrix == DisplayStatus.Yes && productVendorInformation.PriceInformations.Count > 0)
            {
                priceDisplayed = true;
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "price");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                // With ShowPrices on, the first price entry is formatted as currency. Otherwise a
                // site price message is shown, or, when that message is empty, a "Pricing Info"
                // link whose href is "#".
                if (parameters.MatrixSettings.ShowPrices)
                {
                    string currencySymbol = string.Empty;
                    string cultureName = string.Empty;

                    // Without a country, the currency symbol stays empty and the culture name
                    // stays empty, which gives the invariant culture.
                    Country country = SiteContext.Current.CurrentUser.Country;
                    if (country != null)
                    {
                        currencySymbol = ServiceFactory.CreateService<LocationService>().GetCurrencySymbol(productVendorInformation.PriceInformations[0].Price.CurrencyId, country.Id);
                        if (!string.IsNullOrEmpty(country.CultureName))
                            cultureName = country.CultureName;
                    }

                    CultureInfo culture;
                    // An unknown culture name throws ArgumentException, and the code falls back to
                    // the invariant culture.
                    try
                    {
                        culture = new CultureInfo(cultureName);
                    }
                    catch (ArgumentException)
                    {
                        culture = new CultureInfo(string.Empty);
                    }

                    // A newly constructed CultureInfo is writable, so the symbol can be replaced.
                    // For example, 12.5 with the invariant culture and an empty symbol formats as
                    // "12.50".
                    culture.NumberFormat.CurrencySymbol = currencySymbol;

                    htmlWriter.Write(String.Format(culture, "{0:c}", productVendorInformation.PriceInformations[0].Price.Price));
                }
                else
                {
                    if (!string.IsNullOrEmpty(priceMessage))
                    {
                        htmlWriter.Write(priceMessage);
                    }
                    else
                    {
                        RenderLink(htmlWriter, string.Empty, "Pricing Info", "loginlink", "#", "Sign In to see prices", string.Empty, false, false);
                    }
                }
                htmlWriter.RenderEndTag();
            }
            return priceDisplayed;
        }

        /// <summary>
        /// Lead and click-through actions are rendered; any other action type returns false and is
        /// skipped by RenderActions.
        /// </summary>
        protected static bool RenderAction(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, ActionInformation actionInfo, ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            bool actionDisplayed = false;

            if (actionInfo.Action.ActionType == ActionType.Lead)
            {
                actionDisplayed = RenderLeadAction(htmlWriter, parameters, actionInfo);
            }
            else if (actionInfo.Action.ActionType == ActionType.ClickThrough)
            {
                actionDisplayed = RenderClickThroughAction(htmlWriter, parameters, actionInfo, clickThroughTrackingBuilder);
            }

            return actionDisplayed;
        }

        /// <summary>
        /// When DirectClickThrough is on and the product website URL is set, a direct link replaces
        /// the lead form for every lead action. Otherwise a lead link is rendered only if leads are
        /// enabled and the action branch below produces a URL.
        /// </summary>
        protected static bool RenderLeadAction(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, ActionInformation actionInfo)
        {
            int matrixPosition = parameters.MatrixPosition;
            Product product = parameters.ProductModel.Product;
            ProductVendorInformation productVendorInformation = parameters.ProductModel.ManufacturerInformation;

            bool actionDisplayed = false;
            if (parameters.MatrixSettings.DirectClickThrough && !string.IsNullOrEmpty(parameters.MatrixAction.ProductWebsiteUrl))
            {
                actionDisplayed = RenderDirectClickThroughAction(htmlWriter, parameters.MatrixAction, parameters.MatrixSettings);
            }
            else if (parameters.MatrixAction.LeadEnabled)
            {
                StringBuilder cssClass = new StringBuilder();
                string leadTitle = string.Empty;
                // leadTitle holds the lead form URL and is used as the link href; it stays empty
                // when the branch's condition fails, so no link is written.
                string leadText = string.Empty;

                if (actionInfo.Action.Name == "PrimaryLeadForm")
                {
                    if (parameters.MatrixAction.PrimaryLeadEnabled)
                    {
                        // The trailing key joins product id and matrix position; for example,
                        // product 42 at position 3 gives "42_3". The primary form passes null for
                        // the vendor id.
                        leadTitle = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInfo.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), parameters.MatrixSettings.Category.Id, null, product.Id + "_" + matrixPosition);
                        leadText = parameters.MatrixSettings.PrimaryLeadActionText;
                        // Sets a flag on the shared MatrixSettings object, so later rendering can
                        // see that at least one product had a primary lead action.
                        parameters.MatrixSettings.ProductsAvailableWithAction = true;
                        cssClass.Append("button leadButton primary action-" + parameters.ActionIndex);
                    }
                }
                else if (actionInfo.Action.Name == "SecondaryLeadForm")
                {
                    // Starts from the vendor-level VendorSendsLeads parameter. For actions whose
                    // content type is Vendor, the product-vendor ShowGetQuote flag replaces it.
                    bool vendorSendsLeads = parameters.DataManager.GetParameterManager().GetBooleanParameterValue(ContentType.Vendor, productVendorInformation.Vendor.Id, ParameterType.VendorSendsLeads);
                    if (actionInfo.ActionContent.ContentType == ContentType.Vendor)
                    {
                        vendorSendsLeads = productVendorInformation.ProductVendor.ShowGetQuote;
                    }

                    if (vendorSendsLeads)
                    {
                        leadTitle = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInfo.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), parameters.MatrixSettings.Category.Id, productVendorInformation.Vendor.Id, product.Id + "_" + matrixPosition);
                        leadText = parameters.MatrixSettings.SecondaryLeadActionText;

                        cssClass.Append("button leadButton secondary action-" + parameters.ActionIndex);
                    }
                }
                else
                {
                    // Any other lead action name uses the action's own title as its text and its
                    // name as a CSS class.
                    leadTitle = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInfo.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), parameters.MatrixSettings.Category.Id, productVendorInformation.Vendor.Id, product.Id + "_" + matrixPosition);
                    leadText = actionInfo.Action.Title;

                    cssClass.Append("button leadButton " + actionInfo.Action.Name + " action-" + parameters.ActionIndex);

                }

                if (!string.IsNullOrEmpty(leadTitle))
                {
                    // The product SEO tag content for this category becomes the link's title
                    // attribute.
                    string seoContent = ServiceFactory.CreateService<ProductService>().GetProductSeoTagContent(parameters.ProductModel.Product.Id, parameters.MatrixSettings.Category.Id);
                    RenderLink(htmlWriter, string.Empty, leadText, cssClass.ToString(), leadTitle, seoContent, string.Empty, false, false);
                    actionDisplayed = true;
                }
            }
            return actionDisplayed;
        }

        /// <summary>
        /// Renders only when actions are not all disabled for the manufacturer and the action has a
        /// non-empty URL. The link id comes from LeadService, and the link is flagged as a
        /// click-through so external URLs get nofollow.
        /// </summary>
        protected static bool RenderClickThroughAction(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, ActionInformation actionInfo, ClickThroughTrackingCodeBuilder trackingBuilder)
        {
            bool actionDisplayed = false;

            if (!parameters.MatrixAction.AllActionsDisabledForManufacturer && actionInfo.ActionUrl != null && !string.IsNullOrEmpty(actionInfo.ActionUrl.Url))
            {
                string linkId = ServiceFactory.CreateService<LeadService>().CreateClickthroughLinkId(parameters.ProductModel.Product.Id, actionInfo.Action.Id, parameters.ModuleInstanceId, false, false);

                string cssClass = "clickthrough action-" + parameters.ActionIndex;
                RenderLink(htmlWriter, linkId, actionInfo.Action.Title, cssClass, actionInfo.ActionUrl.Url, actionInfo.Action.Title, string.Empty, actionInfo.ActionUrl.NewWindow, true);
                actionDisplayed = true;

                if (trackingBuilder != null)
                    trackingBuilder.AddTrackingObject(actionInfo.Action, false, false);
            }
            return actionDisplayed;
        }

        /// <summary>
        /// Renders the "leadClickThrough" button to the product website. It returns false when the
        /// URL is empty.
        /// </summary>
        protected static bool RenderDirectClickThroughAction(HtmlTextWriter htmlWriter, MatrixAction matrixAction, MatrixSettings matrixSettings)
        {
            bool actionDisplayed = false;

            if (!string.IsNullOrEmpty(matrixAction.ProductWebsiteUrl))
            {
                RenderLink(htmlWriter, string.Empty, matrixSettings.DirectClickThroughActionText, "button leadClickThrough", matrixAction.ProductWebsiteUrl, string.Empty, string.Empty, false, false);
                actionDisplayed = true;
            }

            return actionDisplayed;
        }

        /// <summary>
        /// Instance variant of RenderCompressionGroupLink that takes its ids from the parameters
        /// and from ModuleInstanceId.
        /// </summary>
        protected void RenderCompressionGroup(HtmlTextWriter htmlWriter, ProductCompressionGroupInformation compressionGroupInformation, MatrixRenderingParameter parameters, int matrixType)
        {
            if (compressionGroupInformation.CompressionGroup.ExpandProducts)
            {
                // Ids are joined with underscores; for example, category 7, product 42, group 5,
                // module 9 and matrix type 1 give "7_42_5_9_1".
                string groupId = parameters.MatrixSettings.Category.Id + "_" + parameters.ProductModel.Product.Id + "_" + compressionGroupInformation.CompressionGroup.Id + "_" + ModuleInstanceId + "_" + matrixType;
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, groupId);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expandGroup");
                // Expandable groups link to the AJAX URL for compressed product HTML;
                // non-expandable groups link to the product detail page with "g" plus the group
                // id.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetAjaxUrlToRetrieveCompressedProductsHtml());
            }
            else
            {
                // Check to see if search was to the category level and therefore
                // whether any product details drilldowns should retain this.
                string detailsUrl = UrlBuilder.GetProductDetailPageUrl(parameters.MatrixSettings.Category, parameters.ProductModel.Product.Id, null, -1,
                    "g" + compressionGroupInformation.CompressionGroup.Id, parameters.MatrixSettings.SearchOptionIds);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "groupUrl");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, detailsUrl);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            if (compressionGroupInformation.CompressionGroup.ShowProductCount)
            {
                // The count is written unencoded with invariant formatting before the title; the
                // title itself is HTML-encoded.
                htmlWriter.Write(compressionGroupInformation.ProductCount.ToString(CultureInfo.InvariantCulture) + " ");
            }
            htmlWriter.WriteEncodedText(compressionGroupInformation.CompressionGroup.GroupTitle);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Static form that needs only ids. It loads the category through CategoryService for the
        /// detail URL and, when childProductIds is not blank, appends "_" plus those ids to the
        /// element id.
        /// </summary>
        public static void RenderCompressionGroupLink(int parentProductId, int categoryId, int moduleInstanceId, string searchOptionIds, ProductCompressionGroupInformation compressionGroupInformation, HtmlTextWriter htmlWriter, int matrixTypeId, string childProductIds = "")
        {
            if (compressionGroupInformation.CompressionGroup.ExpandProducts)
            {
                string groupId = categoryId + "_" + parentProductId + "_" + compressionGroupInformation.CompressionGroup.Id + "_" + moduleInstanceId + "_" + matrixTypeId;
                if (!string.IsNullOrWhiteSpace(childProductIds))
                {
                    groupId += "_" + childProductIds;
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, groupId);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expandGroup");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetAjaxUrlToRetrieveCompressedProductsHtml());
            }
            else
            {
                Category category = ServiceFactory.CreateService<CategoryService>().GetCategory(categoryId);

                // Check to see if search was to the category level and therefore
                // whether any product details drilldowns should retain this.
                string detailsUrl = UrlBuilder.GetProductDetailPageUrl(category, parentProductId, null, -1,
                    "g" + compressionGroupInformation.CompressionGroup.Id, searchOptionIds);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "groupUrl");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, detailsUrl);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            if (compressionGroupInformation.CompressionGroup.ShowProductCount)
            {
                htmlWriter.Write(compressionGroupInformation.ProductCount.ToString(CultureInfo.InvariantCulture) + " ");
            }
            htmlWriter.WriteEncodedText(compressionGroupInformation.CompressionGroup.GroupTitle);
            htmlWriter.RenderEndTag();
        }

        #endregion

        public static string GetFeaturedProductUrl(MatrixRenderingParameter parameters)
        {
            return GetFeaturedProductUrl(parameters, parameters.ProductUrl);
        }

        /// <summary>
        /// Appends dfp=true when the product counts as featured, choosing the separator by whether
        /// a query string exists. For example, "/p/42" becomes "/p/42?dfp=true" and "/p/42?x=1"
        /// becomes "/p/42?x=1&amp;dfp=true".
        /// </summary>
        public static string GetFeaturedProductUrl(MatrixRenderingParameter parameters, string productUrl)
        {
            if (DisplayedAsFearuredProduct(parameters))
            {
                if (!productUrl.Contains("?"))
                {
                    productUrl = productUrl + "?" + "dfp" + "=true";
                }
                else
                {
                    productUrl = productUrl + "&" + "dfp" + "=true";
                }
            }
            return productUrl;
        }

        /// <summary>
        /// True for featured products, and for products that are neither featured nor featured
        /// outside the capped set but have Rank 3 or 4. This matches the ordering test in
        /// FilterFeaturedClickthroughs, except that it does not require the featured action to
        /// exist.
        /// </summary>
        public static bool DisplayedAsFearuredProduct(MatrixRenderingParameter parameters)
        {
            bool displayedAsFeaturedProduct = false;
            if (parameters.ProductModel.IsFeaturedProduct)
                displayedAsFeaturedProduct = true;
            else if ((parameters.ProductModel.IsFeaturedProduct == false && parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured == false) && (parameters.ProductModel.Product.Rank == 3 || parameters.ProductModel.Product.Rank == 4))
                displayedAsFeaturedProduct = true;

            return displayedAsFeaturedProduct;
        }
    }
}
