/*
 * Shows a questionnaire lead-form link for a product within a category, and registers
 * click-through tracking script for it. CategoryId, ProductId and MatrixPosition read "ncatid" or
 * "catid", "pid" and "ppim" from the query string. OnLoad acts only when both ids are positive.
 * DisplayQuestionnaireSection checks that the category exists, that product and manufacturer exist
 * and are enabled, and that questionnaire leads are enabled, then links the first
 * questionnaire-type action. AddStartupScripts then adds the tracking script at most once per
 * page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Services;
using System.Text;
using MelraDex.Web;
using VerticalPlatform.Core.Data.Entities;
using System.Globalization;
using System.IO;
using MelraDex.Web.UI;
using ObmeMex.Modules.LeadForm;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Web.UI;

namespace ObmeMex.Modules.ProductDetail
{
    public partial class Questionnaire : ModuleBase
    {
        private readonly VerticalPlatform.Core.Services.CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private readonly VerticalPlatform.Core.Services.ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly VerticalPlatform.Core.Services.LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private int _productId;
        private int _categoryId;
        private string _matrixPosition;
        ActionCollection _questionairTypeActions;
        /// <summary>
        /// Used by both DisplayQuestionnaireSection, which wraps the link rendering in Begin and
        /// EndTrackingScript, and AddStartupScripts, which reads its tracking code; OnLoad calls
        /// them in that order.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        private bool _leadEnabled = true;

        /// <summary>
        /// "ncatid" takes precedence over "catid"; e.g. ncatid=abc with catid=12 gives 12. When
        /// neither parses, the value stays 0 and is parsed again on every read.
        /// </summary>
        private int CategoryId
        {
            get
            {
                if (_categoryId == 0)
                {
                    int result;
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out result))
                    {
                        int.TryParse(Request.QueryString["ncatid"], out _categoryId);
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out result))
                    {
                        int.TryParse(Request.QueryString["catid"], out _categoryId);
                    }
                }
                return _categoryId;
            }
        }

        /// <summary>
        /// Re-parses "pid" on every read while it is present; with no pid and no earlier value,
        /// TryParse of null yields 0.
        /// </summary>
        private int ProductId
        {
            get
            {
                if (_productId == 0 || !string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    int.TryParse(Request.QueryString["pid"], out _productId);
                }
                return _productId;
            }
        }

        /// <summary>
        /// Checks the backing field _productId rather than the property, so "ppim" is returned only
        /// after ProductId has been read; OnLoad reads ProductId before any link is built.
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

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Short-circuit evaluation: ProductId is read only when CategoryId is positive.
            if (CategoryId > 0 && ProductId > 0)
            {
                DisplayQuestionnaireSection();

                AddStartupScripts();
            }
        }

        private void AddStartupScripts()
        {
            var manufacturer = _productService.GetManufacturer(ProductId);
            // Tracking is added only if the manufacturer exists and actions are disabled neither
            // for the manufacturer nor for the product.
            if (manufacturer != null && !_productService.IsAllActionsDisable(manufacturer.Id) &&
                !_productService.IsAllActionsDisableProduct(ProductId))
            {
                string productSearchTrackCode = clickThroughTracking.GetTrackingCode();
                if (!string.IsNullOrEmpty(productSearchTrackCode))
                {
                    string scriptKey = "Questionnaire";
                    // The fixed key means the script is added only once, even when several
                    // instances of this module are on one page.
                    if (!SiteContext.Current.PageScripts.ContainsKey(scriptKey))
                    {
                        string trackingScript =
                            @"$(document).ready(function() {" +
                            @"$("".questionnaireModule"").clickThroughTrack({});" +
                            @"});" +
                            productSearchTrackCode;

                        SiteContext.Current.PageScripts.Add(scriptKey, trackingScript);
                    }
                }
            }
        }
        private void DisplayQuestionnaireSection()
        {
            var product = _productService.GetProduct(ProductId);
            var manufacturer = _productService.GetManufacturer(ProductId);

            if (_categoryService.GetById(CategoryId) != null &&
                product != null && product.Enabled &&
                manufacturer != null && manufacturer.Enabled)
            {
                using (StringWriter rmWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(rmWriter))
                    {
                        // When questionnaire leads are disabled, nothing is assigned to the
                        // literal.
                        _leadEnabled = _productService.QuestionnaireLeadEnabled(manufacturer.Id, product.Id);

                        if (_leadEnabled)
                        {
                            _questionairTypeActions = _leadService.GetQuestionaireTypeActions(base.SiteId);

                            clickThroughTracking.BeginTrackingScript(ModuleInstanceId);
                            if (_questionairTypeActions != null && _questionairTypeActions.Any())
                            {
                                // Only the first questionnaire-type action gets a link; with no
                                // actions the literal receives the writer's output, which then is
                                // an empty string.
                                RenderLeadLink(htmlWriter, manufacturer.Id, _questionairTypeActions.FirstOrDefault());
                            }
                            clickThroughTracking.EndTrackingScript();

                            ltlQuestionnaireSection.Text = rmWriter.ToString();
                        }
                    }
                }
            }
        }
        private void RenderLeadLink(HtmlTextWriter htmlWriter, int vendorId, VerticalPlatform.Core.Data.Entities.Action action)
        {
            StringBuilder cssClass = new StringBuilder();

            string url = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, action.Name, ProductId.ToString(CultureInfo.InvariantCulture), CategoryId, vendorId, MatrixPosition);
            string title = action.Title;

            // Compared as an exact string, so a lower-case "true" does not enable the popup; the
            // classes are appended with leading spaces, so the class value starts with a space.
            if (GetSetting("QuestionnaireOpenLeadFormPopup", "False") == "True")
            {
                cssClass.Append(" lead-action-btn");
                cssClass.Append(" clickthrough");

                LeadFormPopup.EnableLeadFormPopupScripts(Page);
            }

            RenderLink(htmlWriter, title, string.Empty, title, url, cssClass.ToString());
        }
        /// <summary>
        /// Attributes must be added before RenderBeginTag to land on the anchor; title, id and
        /// class are written only when non-empty.
        /// </summary>
        private void RenderLink(HtmlTextWriter writer, string displayText, string id, string title, string url, string cssClass)
        {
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
            writer.Write(displayText);
            writer.RenderEndTag();
        }
    }
}
