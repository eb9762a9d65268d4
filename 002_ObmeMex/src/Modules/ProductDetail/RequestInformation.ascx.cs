/*
 * Builds the request-information block of a product detail page as one HTML string and puts it in
 * a literal. OnLoad reads the category and product ids from the query string. When both are
 * positive, DisplayRequestInformationSection loads the product, manufacturer and category, then
 * renders the default action (a lead form or click-through link) or a price, a description
 * sentence, the manufacturer image and any other enabled actions. The render methods share state
 * through fields: _questionnaireTypeActionId and _leadEnabled are set before any link is rendered,
 * and the default action sets _descriptionPrefix before RenderDescription reads it. Click-through
 * links register tracking objects between BeginTrackingScript and EndTrackingScript, and
 * AddStartupScripts then adds the collected script to the page.
 */
namespace ObmeMex.Modules.ProductDetail
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.UI;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using ObmeMex.Modules.LeadForm;

    /// <summary>
    /// This module displays the Request.
    /// </summary>
    public class RequestInformation : ModuleBase
    {
        /// <summary>
        /// CSS class that is applied to the link that represents
        /// the default action of the product for the manufacturer.
        /// </summary>
        private const string EmphasizedLinkCssClass = "actionButton";

        /// <summary>
        /// Checks if this is product is featured and has other actions.
        /// </summary>
        private bool _featuredProduct;

        /// <summary>
        /// Cached product id, filled by the ProductId getter and also read directly by
        /// MatrixPosition.
        /// </summary>
        private int _productId;

        /// <summary>
        /// Cached category id. It stays 0 while neither ncatid nor catid holds an integer, so in
        /// that case the getter re-reads the query string on every call.
        /// </summary>
        private int _categoryId;

        /// <summary>
        /// Last ppim value seen. It is null until MatrixPosition first finds one.
        /// </summary>
        private string _matrixPosition;

        /// <summary>
        /// Each service is created once per control instance through the factory and shared by all
        /// the render methods below.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private LocationService _locationService = ServiceFactory.CreateService<LocationService>();
        /// <summary>
        /// Collects a tracking object for each rendered click-through link; AddStartupScripts reads
        /// its script afterwards.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        /// <summary>
        /// Verb phrase that opens the description sentence. It is set to the default action's
        /// caption or title, or cleared when a price is rendered instead of an action.
        /// </summary>
        private string _descriptionPrefix = string.Empty;
        /// <summary>
        /// Set per manufacturer and product before rendering; when false, RenderLeadLink writes
        /// nothing and returns false.
        /// </summary>
        private bool _leadEnabled = true;
        /// <summary>
        /// Whether the questionnaire lead is enabled for this manufacturer and product; only when
        /// true is the questionnaire action id looked up.
        /// </summary>
        private bool _askAQuestionVendorParamEnabled = false;
        /// <summary>
        /// Id of the site's first questionnaire-type action, or null. RenderDefaultAction and
        /// RenderNonDefaultActionLinks skip the action with this id.
        /// </summary>
        private int? _questionnaireTypeActionId = null;

        /// <summary>
        /// Receives the whole rendered block. It is left unchanged when the product, manufacturer
        /// or category is missing or disabled.
        /// </summary>
        protected Literal ltlRequestInfoSection;

        /// <summary>
        /// Gets CategoryId.  Assumes the current category
        /// based on url.
        /// </summary>
        private int CategoryId
        {
            // ncatid takes precedence over catid, and the first one holding a valid integer is
            // stored. For ?ncatid=abc&catid=12 the first test fails and 12 is cached.
            get
            {
                int _catId;
                if (this._categoryId == 0)
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out _catId))
                    {
                        int.TryParse(Request.QueryString["ncatid"], out this._categoryId);
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out _catId))
                    {
                        int.TryParse(Request.QueryString["catid"], out this._categoryId);
                    }
                }

                return this._categoryId;
            }
        }

        /// <summary>
        /// Gets ProductId.
        /// </summary>
        private int ProductId
        {
            get
            {
                // Re-parses whenever pid is present, so the cached value is reused only when pid
                // is absent. An unparsable pid sets the field to 0, because TryParse writes 0 on
                // failure.
                if (this._productId == 0 || !string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    int.TryParse(Request.QueryString["pid"], out this._productId);
                }

                return this._productId;
            }
        }

        /// <summary>
        /// Gets MatrixPosition.
        /// </summary>
        private string MatrixPosition
        {
            get
            {
                // Reads the _productId field, not the ProductId property, so ppim is picked up
                // only after ProductId has been read once; OnLoad reads it before any rendering. A
                // missing ppim keeps the previous value.
                if (_productId > 0 && !string.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    this._matrixPosition = Request.QueryString["ppim"];
                }

                return this._matrixPosition;
            }
        }

        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool featuredItemOutside = false;
                // Any non-empty firofb value counts as true, including the text false.
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    featuredItemOutside = true;
                }
                return featuredItemOutside;
            }
        }
        /// <summary>
        /// Gets a value indicating whether FeaturedProduct.
        /// </summary>
        private bool FeaturedProduct
        {
            get
            {
                // dfp must parse as a boolean. An unparsable value sets the field to false, and a
                // missing one keeps the previous value.
                if (!string.IsNullOrEmpty(Request.QueryString["dfp"]))
                {
                    bool.TryParse(Request.QueryString["dfp"], out this._featuredProduct);
                }

                return this._featuredProduct;
            }
        }

        private int MatrixVendorPosition
        {
            get
            {
                int vendorPosition;
                // Returns the vpim value, or 0 when it is missing or not an integer.
                if (!string.IsNullOrEmpty(Request.QueryString["vpim"]) && int.TryParse(Request.QueryString["vpim"], out vendorPosition))
                {
                    return vendorPosition;
                }
                return 0;
            }
        }
        /// <summary>
        /// Method is fired whenever key events have
        /// occurred.
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // CategoryId is evaluated first, so ProductId, and with it the _productId field that
            // MatrixPosition needs, is read only when a category id is present. Nothing is
            // rendered or scripted unless both ids are positive.
            if (CategoryId > 0 && ProductId > 0)
            {
                DisplayRequestInformationSection();
                // Must follow DisplayRequestInformationSection, which fills the tracking builder
                // that this method reads.
                AddStartupScripts();
            }
        }

        /// <summary>
        /// Adds click-through tracking code to the page.
        /// </summary>
        private void AddStartupScripts()
        {
            var vendor = this._productService.GetManufacturer(ProductId);
            // Repeats the action checks made during rendering, so no tracking script is added when
            // all actions are disabled for the vendor or for the product.
            if (vendor != null && !this._productService.IsAllActionsDisable(vendor.Id) && !this._productService.IsAllActionsDisableProduct(ProductId))
            {
                // An empty tracking code, for example when no click-through link was rendered,
                // adds no script.
                string trackingCode = this.clickThroughTracking.GetTrackingCode();
                if (!string.IsNullOrEmpty(trackingCode))
                {
                    string scriptKey = "RequestInformation";
                    // With this fixed key, only the first call that registers into PageScripts
                    // adds its script; later calls with the same key are skipped.
                    if (!SiteContext.Current.PageScripts.ContainsKey(scriptKey))
                    {
                        // Attaches the clickThroughTrack jQuery plugin to elements with the
                        // requestInformationModule class, followed by the builder's own tracking
                        // code.
                        string trackingScript = "$(document).ready(function() {$(\".requestInformationModule\").clickThroughTrack({});});" + trackingCode;
                        SiteContext.Current.PageScripts.Add(scriptKey, trackingScript);
                    }
                }
            }
        }

        /// <summary>
        /// Displays the request information section in the module.
        /// </summary>
        private void DisplayRequestInformationSection()
        {
            Product product = this._productService.GetProduct(ProductId);
            Vendor manufacturer = this._productService.GetManufacturer(ProductId);
            // The description names the parent vendor when the manufacturer has one, while
            // actions, image and ids keep using the manufacturer itself.
            Vendor manufacturerVendor = manufacturer;
            if (manufacturer != null && manufacturer.ParentVendorId != null)
            {
                manufacturerVendor = this._productService.GetVendor(manufacturer.ParentVendorId.Value);
            }

            Category category = this._categoryService.GetById(this.CategoryId);

            // All lookups must return values and both product and manufacturer must be enabled;
            // otherwise nothing is written and the literal keeps its previous text.
            if (category != null && product != null && product.Enabled && manufacturer != null && manufacturer.Enabled)
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                    {
                        // These fields must be set before any Render call, because
                        // RenderDefaultAction, RenderNonDefaultActionLinks and RenderLeadLink read
                        // them.
                        this._askAQuestionVendorParamEnabled = this._productService.QuestionnaireLeadEnabled(manufacturer.Id, product.Id);
                        if (this._askAQuestionVendorParamEnabled)
                        {
                            // The null-conditional calls leave the id null when the service
                            // returns null or an empty list.
                            _questionnaireTypeActionId = _leadService.GetQuestionaireTypeActions(base.SiteId)?.FirstOrDefault()?.Id;
                        }
                        bool disableActions = this._productService.IsAllActionsDisableProduct(product.Id);
                        bool disableAllActionVendor = this._productService.IsAllActionsDisable(manufacturer.Id);
                        _leadEnabled = _productService.LeadEnabled(manufacturer.Id, product.Id);
                        var wroteSpan = false;
                        // Opens the tracking script for this module instance; click-through links
                        // rendered below add their tracking objects to it until EndTrackingScript.
                        clickThroughTracking.BeginTrackingScript(ModuleInstanceId);
                        if (!disableAllActionVendor && !disableActions)
                        {
                            // The default action is wrapped in a span even when nothing is
                            // written, which then leaves an empty span.
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                            // The result reports only whether the default action itself was
                            // written, not any fallback content written inside the span.
                            wroteSpan = this.RenderDefaultAction(product, manufacturer, category, htmlWriter);
                            htmlWriter.RenderEndTag();
                        }
                        else
                        {
                            // When actions are disabled, the price or inquiry text takes the
                            // action's place, and the empty prefix makes the description start
                            // with " from".
                            RenderPrice(htmlWriter);
                            _descriptionPrefix = string.Empty;
                        }

                        // Runs after the default action, so _descriptionPrefix already holds that
                        // action's caption or title.
                        this.RenderDescription(htmlWriter, product.Name, manufacturerVendor.Name);

                        if (manufacturer.HasImage)
                        {
                            // The image becomes a link to the default action when one can be
                            // rendered, and a plain img otherwise.
                            this.RenderImage(htmlWriter, category, product, manufacturer, disableAllActionVendor, disableActions);
                        }

                        if (!disableAllActionVendor)
                        {
                            // Other actions render here only when the default action was written.
                            // When it was skipped or failed, RenderDefaultAction has already tried
                            // the other actions, so this guard keeps them from rendering twice.
                            if (wroteSpan)
                            {
                                this.RenderNonDefaultActionLinks(htmlWriter, category, product, manufacturer);
                            }
                        }
                        clickThroughTracking.EndTrackingScript();
                        // The writers are disposed when the using blocks end, so the markup is
                        // copied out here.
                        this.ltlRequestInfoSection.Text = stringWriter.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Renders given action in to html writer.
        /// </summary>
        /// <param name="htmlWriter">Html writter used to render output.</param>
        /// <param name="category">Category.</param>
        /// <param name="product">Product.</param>
        /// <param name="manufacturer">Manufacturer.</param>
        /// <param name="disableAllActionVendor">Whether all actions are disabled or not.</param>
        /// <param name="disableAllActionProduct">Whether all actions are disabled or not.</param>
        private void RenderImage(
            HtmlTextWriter htmlWriter,
            Category category,
            Product product,
            Vendor manufacturer,
            bool disableAllActionVendor,
            bool disableAllActionProduct)
        {
            // The default action is not looked up when actions are disabled, which leads straight
            // to the plain image.
            ActionInformation actionInfo = null;

            if (!disableAllActionVendor && !disableAllActionProduct)
            {
                actionInfo = this.GetDefaultActionInfomation(product.Id, manufacturer.Id);
            }

            var rendered = false;
            if (actionInfo != null && actionInfo.Action != null)
            {
                // Renders the default action with the logo image as the link content. RenderAction
                // is called directly here, without the questionnaire or featured-action checks of
                // RenderDefaultAction.
                rendered = this.RenderAction(htmlWriter, actionInfo, category, product, manufacturer, true, true);
            }
            // Falls back to a bare img when the display setting filters out the action type, the
            // lead is disabled or the click-through has no URL.
            if (!rendered)
            {
                string imageHtml = this.GetImageHtml(manufacturer.Id);
                htmlWriter.Write(imageHtml);
            }
        }

        /// <summary>
        /// Renders default actions links.
        /// </summary>
        /// <param name="product">Product.</param>
        /// <param name="manufacturer">Manufacturer.</param>
        /// <param name="category">Category.</param>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <returns>True indicates content written.</returns>
        private bool RenderDefaultAction(Product product, Vendor manufacturer, Category category, HtmlTextWriter htmlWriter)
        {
            ActionInformation actionInfo = this.GetDefaultActionInfomation(product.Id, manufacturer.Id);
            var wroteSpan = false;
            // The default action needs an action and enabled content. Otherwise nothing is written
            // and false is returned, without trying the other actions.
            if (actionInfo != null && actionInfo.Action != null && actionInfo.ActionContent != null && actionInfo.ActionContent.Enabled)
            {
                // A default action that is the questionnaire action is not rendered; wroteSpan
                // stays false, so the fallback below runs.
                if (_questionnaireTypeActionId == null || _questionnaireTypeActionId != actionInfo.Action.Id)
                {
                    ActionInformation actionInfoFeatured = this.GetFeaturedActionInfomation(product.Id, manufacturer.Id);
                    // Now check if this is a featured product and has a custom URL
                    if (actionInfo.Action.ActionType == ActionType.ClickThrough && this.FeaturedProduct && actionInfoFeatured != null && actionInfoFeatured.Action != null && actionInfoFeatured.ActionContent != null && actionInfoFeatured.ActionContent.Enabled && actionInfoFeatured.ActionUrl != null)
                    {
                        // The featured action replaces the default only when the default is a
                        // click-through, dfp is true and the featured action is enabled with a
                        // URL. Its link is still styled as the default and sets the description
                        // prefix.
                        wroteSpan = this.RenderAction(htmlWriter, actionInfoFeatured, category, product, manufacturer, true, false);
                    }
                    else
                    {
                        wroteSpan = this.RenderAction(htmlWriter, actionInfo, category, product, manufacturer, true, false);
                    }
                }

                // Fallback chain: the other action links first, then the price when they report
                // nothing written. The return value still covers only the default action.
                if (!wroteSpan)
                {
                    // RenderNonDefaultActionLinks reports the outcome of its last eligible action,
                    // so the price can follow even when an earlier action link was written.
                    if (!RenderNonDefaultActionLinks(htmlWriter, category, product, manufacturer))
                    {
                        RenderPrice(htmlWriter);
                        _descriptionPrefix = string.Empty;
                    }
                }
            }

            return wroteSpan;
        }

        /// <summary>
        /// Renders given action in to html writer.
        /// </summary>
        /// <param name="htmlWriter">Html writter used to render output.</param>
        /// <param name="actionInformation">Action Information.</param>
        /// <param name="category">Category.</param>
        /// <param name="product">Product.</param>
        /// <param name="manufacturer">Manufacturer.</param>
        /// <param name="isDefaultAction">IsDefaultAction.</param>
        /// <param name="actionLinkForImage">whether it is for image or not.</param>
        /// <returns>True indicates whether action displayed or not.</returns>
        private bool RenderAction(
            HtmlTextWriter htmlWriter,
            ActionInformation actionInformation,
            Category category,
            Product product,
            Vendor manufacturer,
            bool isDefaultAction,
            bool actionLinkForImage)
        {
            bool wroteAction = false;
            // An empty setting allows both lead and click-through actions, and LeadButton or
            // ClickThroughButton limits output to that type. Any other action type or setting
            // value writes nothing and returns false.
            string actionType = this.GetActionTypeToDisplay();

            if (actionInformation.Action.ActionType == ActionType.Lead
                && (string.IsNullOrEmpty(actionType) || actionType == "LeadButton"))
            {
                wroteAction = this.RenderLeadLink(htmlWriter, product, manufacturer.Id, actionInformation, isDefaultAction, actionLinkForImage);
            }
            else if (actionInformation.Action.ActionType == ActionType.ClickThrough && (string.IsNullOrEmpty(actionType) || actionType == "ClickThroughButton"))
            {
                wroteAction = this.RenderClickThroughLink(htmlWriter, actionInformation, category, product, manufacturer, isDefaultAction, actionLinkForImage);
            }

            return wroteAction;
        }

        /// <summary>
        /// Renders lead link.
        /// </summary>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <param name="product">Product.</param>
        /// <param name="vendorId">VendorId.</param>
        /// <param name="actionInformation">Action Information.</param>
        /// <param name="isDefautAction">IsDefautAction.</param>
        /// <param name="linkForImage">whether it is for image or not.</param>
        /// <returns>True indicates whether action displayed or not.</returns>
        private bool RenderLeadLink(HtmlTextWriter htmlWriter, Product product, int vendorId, ActionInformation actionInformation, bool isDefautAction, bool linkForImage)
        {
            bool wroteSpan = false;
            string url = string.Empty;
            string caption = string.Empty;
            string urlString = string.Empty;
            StringBuilder builder = new StringBuilder();
            // Computed for every lead action, though only SecondaryLeadForm uses the result.
            bool secondaryLeadEnable = this.IsSecondaryLeadEnable(product.Id, vendorId, actionInformation.ActionContent.ContentType);
            // When leads are disabled for this manufacturer and product, nothing is written, not
            // even for a primary form.
            if (_leadEnabled)
            {
                // The CSS class starts from the action name, and a disabled secondary form gets no
                // button class. For a primary default action with the popup setting on and no
                // direct mode, the final class is "button primary actionButton lead-action-btn".
                if (actionInformation.Action.Name == "PrimaryLeadForm")
                {
                    builder.Append("button primary");
                }
                else if (actionInformation.Action.Name == "SecondaryLeadForm")
                {
                    if (secondaryLeadEnable)
                    {
                        builder.Append("button secondary");
                    }
                }
                else
                {
                    builder.Append("button " + actionInformation.Action.Name);
                }

                bool isClickThroughDirect = this.IsDirectClickThrough();
                // Direct mode, taken from the category's SponsoredClickUrl parameter, sends the
                // button to the product's website instead of the lead form.
                if (isClickThroughDirect)
                {
                    urlString = _urlService.GetProductWebsiteUrl(product.Id, vendorId, SiteContext.Current.CurrentUser.Location);
                }
                // Direct mode applies to every action name, including a secondary form the vendor
                // has switched off, as long as a website URL exists. With no URL, the lead form
                // branch is used.
                if (isClickThroughDirect && !string.IsNullOrEmpty(urlString))
                {
                    url = urlString;
                    caption = this.GetDirectClickThroughCaption();
                    builder.Append(" leadClickThrough");
                    wroteSpan = true;
                }
                else
                {
                    // The form URL carries the site, action name, product, category, vendor and
                    // matrix position.
                    url = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInformation.Action.Name, this.ProductId.ToString(CultureInfo.InvariantCulture), this.CategoryId, vendorId, MatrixPosition);
                    if (actionInformation.Action.Name == "PrimaryLeadForm")
                    {
                        caption = this.GetPrimaryLeadCaption();
                        // In the lead-form branch, the result becomes true only for
                        // actions whose caption is actually available.
                        wroteSpan = true;
                    }
                    else if (actionInformation.Action.Name == "SecondaryLeadForm")
                    {
                        if (secondaryLeadEnable)
                        {
                            caption = this.GetSecondaryLeadCaption();
                            wroteSpan = true;
                        }
                    }
                    else
                    {
                        caption = actionInformation.Action.Title;
                        wroteSpan = true;
                    }
                }

                if (isDefautAction)
                {
                    // Set even when the caption is empty, as for a disabled secondary form; the
                    // description then starts with " from".
                    this._descriptionPrefix = caption;
                    builder.AppendFormat(" {0}", EmphasizedLinkCssClass);
                }

                // Only the exact text True turns on the popup; it also registers the popup scripts
                // on the page.
                if (GetSetting("RequestInformationOpenLeadFormPopup", "False") == "True")
                {
                    builder.Append(" lead-action-btn");
                    LeadFormPopup.EnableLeadFormPopupScripts(Page);
                }

                if (wroteSpan)
                {
                    // Image links get only an href, with the logo markup as content; the caption,
                    // title and CSS class are dropped.
                    if (linkForImage)
                    {
                        caption = this.GetImageHtml(vendorId);
                        this.RenderLink(htmlWriter, caption, string.Empty, string.Empty, url, string.Empty);
                    }
                    else
                    {
                        // The caption doubles as the link's title attribute.
                        this.RenderLink(htmlWriter, caption, string.Empty, caption, url, builder.ToString());
                    }
                }
            }

            return wroteSpan;
        }

        /// <summary>
        /// Renders click through link.
        /// </summary>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <param name="actionInfo">Action infomation.</param>
        /// <param name="category">Category.</param>
        /// <param name="product">Product.</param>
        /// <param name="manufacturer">Manufacturer who sells this produc.</param>
        /// <param name="isDefautAction">IsDefautAction.</param>
        /// <param name="linkForImage">whether it is for image or not.</param>
        /// <returns>True indicates whether action displayed or not.</returns>
        private bool RenderClickThroughLink(HtmlTextWriter htmlWriter, ActionInformation actionInfo, Category category, Product product, Vendor manufacturer, bool isDefautAction, bool linkForImage)
        {
            bool wroteSpan = false;
            // A click-through with no URL writes nothing and returns false, so callers fall back
            // to other content.
            if (actionInfo.ActionUrl != null && !string.IsNullOrEmpty(actionInfo.ActionUrl.Url))
            {
                int matrixColumnValue = 0;
                // ppim is read as row_column, and the part after the first underscore becomes the
                // tracked column. For "3_5" the column is 5; for "7" or "3_x" it stays 0.
                if (!string.IsNullOrEmpty(MatrixPosition))
                {
                    string[] matrixParts = MatrixPosition.Split('_');
                    if (matrixParts.Length > 1)
                    {
                        int.TryParse(matrixParts[1], out matrixColumnValue);
                    }
                }

                // Each link adds two tracking objects: one for the product context and one for the
                // action.
                clickThroughTracking.AddTrackingObject(category, product, manufacturer, matrixColumnValue, null, 0, FeaturedItemRenderedOutsideFeaturedBlock, MatrixVendorPosition);
                clickThroughTracking.AddTrackingObject(actionInfo.Action, false, false);
                // The anchor id is built by the lead service from the product, action and module
                // instance ids.
                var linkId = this._leadService.CreateClickthroughLinkId(product.Id, actionInfo.Action.Id, ModuleInstanceId, false, false);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, linkId);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, actionInfo.ActionUrl.Url);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, actionInfo.Action.Title);
                if (isDefautAction)
                {
                    // Default click-through links are marked with itemprop="sameAs".
                    htmlWriter.AddAttribute("itemprop", "sameAs");
                }

                StringBuilder builder = new StringBuilder();
                builder.Append("clickthrough");
                // Image links keep only the plain clickthrough class, without the emphasis class.
                if (isDefautAction && !linkForImage)
                {
                    builder.AppendFormat(" {0}", EmphasizedLinkCssClass);
                }

                // Attributes queued with AddAttribute are emitted on the next RenderBeginTag, so
                // all of them must be added before the A tag is begun.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, builder.ToString());

                if (actionInfo.ActionUrl.NewWindow)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }

                if (VerticalPlatform.Core.Helpers.UrlHelper.IsExternalUrl(actionInfo.ActionUrl.Url))
                {
                    // Links to external targets get rel="nofollow".
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                if (linkForImage)
                {
                    string imageHtml = this.GetImageHtml(manufacturer.Id);
                    htmlWriter.Write(imageHtml);
                }
                else
                {
                    htmlWriter.Write(actionInfo.Action.Title);
                }

                htmlWriter.RenderEndTag();

                if (isDefautAction)
                {
                    // Also set for the image link, but RenderImage runs after RenderDescription,
                    // so there the new prefix does not change the rendered sentence.
                    this._descriptionPrefix = actionInfo.Action.Title;
                }

                wroteSpan = true;
            }

            return wroteSpan;
        }

        /// <summary>
        /// Renders description of the product.
        /// </summary>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="manufacturerName">Manufacturer name.</param>
        private void RenderDescription(HtmlTextWriter htmlWriter, string productName, string manufacturerName)
        {
            // With prefix "Request Quote", manufacturer M and product P, the text is "Request
            // Quote from <br/>M for <br/>P". It is written with Write, so the br tags stay markup.
            string description = string.Format(
                CultureInfo.CurrentCulture,
                "{0} from <br/>{1} for <br/>{2}",
                this._descriptionPrefix,
                manufacturerName,
                productName);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
            htmlWriter.Write(description);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Returns image html for a given manufacturer.
        /// </summary>
        /// <param name="manufacturerId">ManufacturerId.</param>
        /// <returns>Image html for a given manufacturer.</returns>
        private string GetImageHtml(int manufacturerId)
        {
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            // The setting must name a ThumbImagesSize member, because Enum.Parse throws on a name
            // it cannot match. Without the setting, the service's default image size is used.
            string imageSizeName = this.GetSetting("RequestInformationModuleImageSizeExtension");
            ThumbImagesSize thumbImageSize = 0;
            string imageUrl = string.Empty;

            if (!string.IsNullOrEmpty(imageSizeName))
            {
                thumbImageSize = (ThumbImagesSize)Enum.Parse(typeof(ThumbImagesSize), imageSizeName);
                imageUrl = this._mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Manufacturer, manufacturerId, thumbImageSize);
            }
            else
            {
                imageUrl = this._mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Manufacturer, manufacturerId);
            }

            // A missing image still produces an img tag, with an empty src.
            if (imageUrl == null)
            {
                imageUrl = string.Empty;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlWriter.RenderEndTag();

            // Returns the markup as a string, so callers can embed it inside a link or write it
            // directly.
            return stringWriter.ToString();
        }

        /// <summary>
        /// Renders a given link.
        /// </summary>
        /// <param name="writer">Html writer.</param>
        /// <param name="displayText">Display text.</param>
        /// <param name="id">Id of link element.</param>
        /// <param name="title">Title of link element.</param>
        /// <param name="url">Link url.</param>
        /// <param name="cssClass">Css class name.</param>
        private void RenderLink(HtmlTextWriter writer, string displayText, string id, string title, string url, string cssClass)
        {
            // Only href is always emitted; id, title and class are added only when non-empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (!string.IsNullOrEmpty(title))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }

            if (!string.IsNullOrEmpty(id))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            if (!string.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // The display text is written raw, which lets callers pass image markup as the link
            // content.
            writer.Write(displayText);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Gets ActionTypeToDisplay.
        /// </summary>
        /// <returns>ActionTypeToDisplay.</returns>
        private string GetActionTypeToDisplay()
        {
            // A missing setting becomes an empty string, which RenderAction treats as allowing
            // both action types.
            string actionTypeToDisplay = GetSetting("RequestInformationModuleDisplayButton", string.Empty);
            if (actionTypeToDisplay == null)
            {
                actionTypeToDisplay = string.Empty;
            }

            return actionTypeToDisplay;
        }

        /// <summary>
        /// Returns Default ActionInformation.
        /// </summary>
        /// <param name="productId">Product Id.</param>
        /// <param name="manufacturerId">Manufacturer Id.</param>
        /// <returns>ActionInformation.</returns>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId)
        {
            // The lead service resolves the default action from the product, manufacturer,
            // category and site ids together with the current user's location.
            Dictionary<ContentType, int> allIds = new Dictionary<ContentType, int>();
            allIds.Add(ContentType.Product, productId);
            allIds.Add(ContentType.Manufacturer, manufacturerId);
            allIds.Add(ContentType.Category, this.CategoryId);
            allIds.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation actionInformation = this._leadService.GetDefaultActionInformation(allIds, SiteContext.Current.CurrentUser.Location, productId);
            return actionInformation;
        }

        /// <summary>
        /// Returns Featured ActionInformation.
        /// </summary>
        /// <param name="productId">Product Id.</param>
        /// <param name="manufacturerId">Manufacturer Id.</param>
        /// <returns>ActionInformation.</returns>
        private ActionInformation GetFeaturedActionInfomation(int productId, int manufacturerId)
        {
            // Uses the same key set as the default lookup but asks the lead service for the
            // featured action.
            Dictionary<ContentType, int> allIds = new Dictionary<ContentType, int>();

            allIds.Add(ContentType.Product, productId);
            allIds.Add(ContentType.Manufacturer, manufacturerId);
            allIds.Add(ContentType.Category, this.CategoryId);
            allIds.Add(ContentType.Site, SiteContext.Current.Site.Id);

            ActionInformation actionInformation = this._leadService.GetFeaturedActionInformation(allIds, SiteContext.Current.CurrentUser.Location, productId);
            return actionInformation;
        }

        /// <summary>
        /// Returns secondary lead enable.
        /// </summary>
        /// <param name="productId">Product Id.</param>
        /// <param name="vendorId">Vendor Id.</param>
        /// <param name="actionContentType">Action Content</param>
        /// <returns>If true then secondary lead enable.</returns>
        private bool IsSecondaryLeadEnable(int productId, int vendorId, ContentType actionContentType)
        {
            // A ProductGetQuote vendor parameter value of "0" turns the secondary lead off; any
            // other value leaves it on.
            VendorParameter vendorParameter = _productService.GetVendorParameter(vendorId, ParameterType.ProductGetQuote);
            bool secondaryLeadEnable = true;
            if (vendorParameter.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
            {
                secondaryLeadEnable = false;
            }

            // For product-level action content, the product-vendor record's ShowGetQuote flag
            // overrides the vendor setting whenever that record exists.
            if (actionContentType == ContentType.Product)
            {
                ProductVendor productVendor = _productService.GetProductVendor(productId, vendorId);
                if (productVendor != null)
                {
                    secondaryLeadEnable = productVendor.ShowGetQuote;
                }
            }

            return secondaryLeadEnable;
        }

        /// <summary>
        /// Renders non default actions links.
        /// </summary>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <param name="category">Category.</param>
        /// <param name="product">Product.</param>
        /// <param name="manufacturer">Manufacturer.</param>
        /// <returns>True indicates whether action displayed or not.</returns>
        private bool RenderNonDefaultActionLinks(HtmlTextWriter htmlWriter, Category category, Product product, Vendor manufacturer)
        {
            bool wroteSpan = false;
            Dictionary<ContentType, int> allIds = new Dictionary<ContentType, int>();
            allIds.Add(ContentType.Product, product.Id);
            allIds.Add(ContentType.Manufacturer, manufacturer.Id);
            allIds.Add(ContentType.Category, this.CategoryId);
            allIds.Add(ContentType.Site, SiteContext.Current.Site.Id);
            IEnumerable<ActionInformation> actionInformationCollection = this._leadService.GetActionInformationCollectionExceptFeaturedProductAction(allIds, SiteContext.Current.CurrentUser.Location, product.Id);
            // Where is lazy and reads the field when enumerated, which happens right below.
            if (_questionnaireTypeActionId != null)
            {
                actionInformationCollection = actionInformationCollection.Where(a => a.Action?.Id != _questionnaireTypeActionId);
            }
            // wroteSpan is overwritten for each eligible action, so the result reflects the last
            // one. If a first action renders and a second does not, false is returned.
            foreach (ActionInformation actionInformation in actionInformationCollection)
            {
                // Default actions are skipped here because they are rendered separately, and
                // actions without an action, with no content or with disabled content are skipped
                // too.
                if (actionInformation.Action != null && actionInformation.ActionContent != null && !actionInformation.ActionContent.DefaultAction && actionInformation.ActionContent.Enabled)
                {
                    wroteSpan = this.RenderAction(htmlWriter, actionInformation, category, product, manufacturer, false, false);
                }
            }

            return wroteSpan;
        }

        /// <summary>
        /// Gets primary lead caption from category parameter or global
        /// </summary>
        /// <returns>string</returns>
        private string GetPrimaryLeadCaption()
        {
            SiteParameter siteParameter = null;
            string leadformcaption = "Request Quote";  // fall back logic, if nothing found in both category paramater & global parameter
            // Lookup order is the category's RequestQuote2 parameter, then the site's, then the
            // fixed text; empty values count as missing.
            var productCategoryParameter
                = this._categoryService.GetCategoryParameter(this.CategoryId, ParameterType.RequestQuote2);
            if (productCategoryParameter != null && !string.IsNullOrEmpty(productCategoryParameter.ParameterValue))
            {
                leadformcaption = productCategoryParameter.ParameterValue;
            }
            else
            {
                siteParameter = this._siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.RequestQuote2);
                if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
                {
                    leadformcaption = siteParameter.ParameterValue;
                }
            }

            return leadformcaption;
        }

        /// <summary>
        /// Gets secondary lead caption from global parameter
        /// </summary>
        /// <returns>string</returns>
        private string GetSecondaryLeadCaption()
        {
            // Only the site-level RequestQuoteButtonText parameter is checked for the secondary
            // caption.
            SiteParameter siteParameter = this._siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.RequestQuoteButtonText);
            string leadformcaption = "Get Quote";  // fall back logic, if nothing found in global parameter
            if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                leadformcaption = siteParameter.ParameterValue;
            }

            return leadformcaption;
        }

        /// <summary>
        /// Returns the direct lead clickthrough caption
        /// </summary>
        /// <returns>string</returns>
        private string GetDirectClickThroughCaption()
        {
            string caption = "Product Info";
            // Caption for direct website links; an empty or missing parameter keeps "Product
            // Info".
            var siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SponsoredClickUrlText);
            if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                caption = siteParameter.ParameterValue;
            }
            return caption;
        }

        /// <summary>
        /// Is click through direct
        /// </summary>
        /// <returns>bool</returns>
        private bool IsDirectClickThrough()
        {
            bool isDirect = false;
            var categoryParameter = _categoryService.GetCategoryParameter(this.CategoryId, ParameterType.SponsoredClickUrl);
            if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue))
            {
                // Convert.ToBoolean accepts only true or false, in any letter case, and throws
                // FormatException for any other text.
                isDirect = Convert.ToBoolean(categoryParameter.ParameterValue, CultureInfo.InvariantCulture);
            }
            return isDirect;
        }

        /// <summary>
        /// Renders price either in the form of a link or price.
        /// </summary>
        /// <param name="htmlWriter">Html Writer.</param>
        private void RenderPrice(HtmlTextWriter htmlWriter)
        {
            // A PriceIsAvailable value of exactly True suppresses the numeric price below, leaving
            // only the inquiry text.
            SiteParameter siteParameter = _siteService.GetSiteParameter(this.SiteId, ParameterType.PriceIsAvailable);
            bool priceAvailable = false;
            if (siteParameter != null)
            {
                priceAvailable = siteParameter.ParameterValue == "True";
            }

            // Takes the first vendor-information entry for the product and, within it, the vendor
            // flagged as manufacturer; that vendor's first price is the one shown.
            ProductVendorInformation vinfo = _productService.GetProductVendorsInformation(this.ProductId.ToString(CultureInfo.InvariantCulture)
                , SiteContext.Current.CurrentUser.Location)
                .FirstOrDefault()
                .VendorInformation
                .FirstOrDefault(p => p.ProductVendor.IsManufacturer);

            Vendor manufacturer = vinfo.Vendor;

            // The parameter manager resolves the display status and site parameters for this site,
            // category, product and manufacturer.
            Matrix.ParameterManager manager =
                new Matrix.ParameterManager(
                    this.SiteId,
                    CategoryId,
                    this.ProductId.ToString(CultureInfo.InvariantCulture),
                    manufacturer.Id.ToString(CultureInfo.InvariantCulture));

            DisplayStatus displayStatus = manager.GetHierarchicalProductDisplayStatusParameter(
                    this.ProductId,
                    manufacturer.Id,
                    ParameterType.ProductDisplayStatus);

            bool renderedPrice = false;
            // A price is rendered only when the site flag is not True, the display status is
            // Display and at least one price exists.
            if (!priceAvailable && displayStatus == DisplayStatus.Display && vinfo.PriceInformations.Count > 0)
            {
                bool showPrice = true;
                // When the site requires a login to view prices and the user is not signed in, a
                // sign-in link replaces the amount.
                if (manager.GetSiteParameter(ParameterType.SiteRequireLoginToViewPrice) == "True"
                    && !SiteContext.Current.CurrentUser.Authenticated)
                {
                    showPrice = false;
                }

                RenderPrice(htmlWriter, vinfo.PriceInformations[0], showPrice);
                renderedPrice = true;
            }

            string getInfoPriceText = manager.GetSiteParameter(ParameterType.GetInfoPriceText);
            if (string.IsNullOrEmpty(getInfoPriceText))
            {
                getInfoPriceText = "Inquire";
            }

            // After a rendered price, the inquiry text follows with a leading space when
            // ShowPriceAsFormattedText is empty or "1"; without a price it is written alone. With
            // culture en-US and price 10, the output is "$10.00 Inquire".
            if (renderedPrice)
            {
                string showPriceAsFormattedText = manager.GetSiteParameter(ParameterType.ShowPriceAsFormattedText);
                if (string.IsNullOrEmpty(showPriceAsFormattedText) || showPriceAsFormattedText == "1")
                {
                    htmlWriter.WriteEncodedText(" " + getInfoPriceText);
                }
            }
            else
            {
                htmlWriter.WriteEncodedText(getInfoPriceText);
            }
        }

        /// <summary>
        /// Renders given price.
        /// </summary>
        /// <param name="htmlWriter">Html writer used to render output.</param>
        /// <param name="priceInformation">Price information.</param>
        /// <param name="showPrice">Indicated whether price has to shown or not.</param>
        private void RenderPrice(HtmlTextWriter htmlWriter, ProductVendorPriceInformation priceInformation, bool showPrice)
        {
            if (showPrice)
            {
                string currencySymbol = string.Empty;
                string cultureName = string.Empty;
                // The currency symbol and culture name come from the current user's country; with
                // no country, both stay empty.
                Country country = SiteContext.Current.CurrentUser.Country;
                if (country != null)
                {
                    currencySymbol = _locationService.GetCurrencySymbol(priceInformation.Price.CurrencyId, country.Id);
                    if (!string.IsNullOrEmpty(country.CultureName))
                    {
                        cultureName = country.CultureName;
                    }
                }

                CultureInfo cultureInfo = null;
                // An empty culture name gives the invariant culture. An unknown one throws
                // CultureNotFoundException, which derives from ArgumentException and is caught
                // below.
                try
                {
                    cultureInfo = new CultureInfo(cultureName);
                }
                catch (ArgumentException)
                {
                    cultureInfo = new CultureInfo(string.Empty);
                }

                // A CultureInfo created with new is writable, so the country's symbol replaces the
                // culture's own; an empty symbol prints the amount with no symbol.
                cultureInfo.NumberFormat.CurrencySymbol = currencySymbol;

                // With culture de-DE, symbol € and price 1234.5, the {0:c} format gives "1.234,50
                // €".
                htmlWriter.Write(string.Format(cultureInfo, "{0:c}", priceInformation.Price.Price));
            }
            else
            {
                // The sign-in placeholder is an anchor with href "#" and the loginlink class.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "loginlink");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Sign In to see prices");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write("Pricing Info");
                htmlWriter.RenderEndTag();
            }
        }
    }
}
