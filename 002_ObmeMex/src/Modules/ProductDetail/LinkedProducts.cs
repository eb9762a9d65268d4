/*
 * Builds a table of linked products for a product detail page. The parent product id comes from
 * the "pid" query value, and when that product has related items, each enabled related product
 * becomes a table row with a name link, a catalog number, a lead or click-through action cell and,
 * where a website URL exists, a "Website" link. OnLoad writes an H2 heading into a literal, then
 * PopulateRelatedProducts adds the header row and the data rows, then AddStartupScripts registers
 * the click-through tracking script. One ClickThroughTrackingCodeBuilder is shared across all
 * rows, so its script is begun before the rows are built and ended before it is read. Two per-row
 * flags are reset by SetParameterValues and read while that row's action buttons render.
 */
namespace ObmeMex.Modules.ProductDetail
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.UI;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using Action = VerticalPlatform.Core.Data.Entities.Action;
    using UrlHelper = VerticalPlatform.Core.Helpers.UrlHelper;

    /// <summary>
    /// The Linked product list.
    /// </summary>
    public class LinkedProducts : ModuleBase
    {
        /// <summary>
        /// PopulateRelatedProductUrls fills this, and it is used only as a yes/no test: when it is
        /// non-empty the header gets a "More Info" column, and rows without a website show
        /// "Inquire" in that column. The filling loop stops after its first addition, so it holds
        /// at most one URL.
        /// </summary>
        private readonly VerticalPlatform.Core.Data.Collections.UrlCollection _productUrls = new VerticalPlatform.Core.Data.Collections.UrlCollection();
        private VerticalPlatform.Core.Services.SiteService _siteService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.SiteService>();
        private VerticalPlatform.Core.Services.ProductService _productService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.ProductService>();
        private VerticalPlatform.Core.Services.CategoryService _categoryService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.CategoryService>();
        private VerticalPlatform.Core.Services.LeadService _leadService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.LeadService>();
        private VerticalPlatform.Core.Services.UrlService _urlService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.UrlService>();

        /// <summary>
        /// These header texts are also the source of each column's CSS class through
        /// StringHelper.GetCamelCaseText, and GetQuoteHeaderText is also the default secondary lead
        /// caption.
        /// </summary>
        private const string ProductNameHeaderText = "Item";
        private const string CatalogNumberHeaderText = "Catalog Number";
        private const string GetQuoteHeaderText = "Get Quote";
        private const string MoreInforHeaderText = "More Info";

        /// <summary>
        /// These flags are set per row by SetParameterValues and hold the values of the row most
        /// recently prepared.
        /// </summary>
        private bool _secondaryLeadEnabled = false;
        private bool _directClickThrough = false;
        /// <summary>
        /// Set to true when the parent product is missing or has no related items, when no relation
        /// is enabled, or when only the header row was added.
        /// </summary>
        private bool _isEmpty = false;
        /// <summary>
        /// Cache for ParentProductId; 0 means the value is not yet parsed or could not be parsed.
        /// </summary>
        private int _productId = 0;
        /// <summary>
        /// Shared by every row. PopulateProductMoreInfo and the redirect branch of
        /// PopulateDefaultActionList add tracking objects to it between BeginTrackingScript and
        /// EndTrackingScript, and AddStartupScripts reads the finished code.
        /// </summary>
        private VerticalPlatform.Core.Web.UI.ClickThroughTrackingCodeBuilder clickThroughTracking = new VerticalPlatform.Core.Web.UI.ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Gets the product id.
        /// </summary>
        /// <value>The product id.</value>
        private int ParentProductId
        {
            get
            {
                // The query value is parsed only while the cache is 0. A missing or non-numeric
                // "pid" leaves it at 0, so it is read again on each access and 0 is returned.
                // Example: "pid=42" gives 42, and later calls return the cached 42 without reading
                // the query string.
                if (_productId == 0)
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
                    {
                        int.TryParse(Request.QueryString["pid"], out _productId);
                    }
                }

                return _productId;
            }
        }

        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool result = false;
                // Any non-empty "firofb" value turns this on, including "0" or "false". Only a
                // missing or empty value gives false. The result is passed to each product
                // AddTrackingObject call.
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    result = true;
                }

                return result;
            }
        }

        protected Literal ltlLinkedProductHeader;
        protected Table tblLinkedProducts;

        /// <summary>
        /// Default state of the control module is empty
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The stopwatch covers the whole load, including the service calls for every related
            // row. The time is logged whether or not any rows were built.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            base.OnLoad(e);

            VerticalPlatform.Core.Data.Entities.Product parentProduct = new VerticalPlatform.Core.Data.Entities.Product();
            parentProduct = this._productService.GetProduct(ParentProductId);
            // HasRelated is checked first, so the heading, table and script work is skipped when
            // there is nothing to link, and the module is then marked empty.
            if (parentProduct != null && parentProduct.HasRelated)
            {
                // The heading is rendered to a string and assigned as literal text rather than
                // added as a child control.
                StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
                HtmlTextWriter htmlTextWriter = new HtmlTextWriter(writer);
                RenderModule(htmlTextWriter);
                this.ltlLinkedProductHeader.Text = htmlTextWriter.InnerWriter.ToString();

                // The parent's rank is passed down so each related product's website click can be
                // tracked with the parent's Featured or Premium rank.
                this.PopulateRelatedProducts(parentProduct.Rank);

                // This runs after the rows are built, because the tracking code it reads is
                // assembled while the rows are populated.
                this.AddStartupScripts();
            }
            else
            {
                this._isEmpty = true;
            }

            stopWatch.Stop();
            this.LogTime((int)stopWatch.ElapsedMilliseconds, "Load", null);
        }

        /// <summary>
        /// Renders the span tag.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <param name="value">The value.</param>
        /// <param name="encode">if set to <c>true</c> [encode].</param>
        private static void RenderSpanTag(HtmlTextWriter writer, string cssClass, string value, bool encode)
        {
            // Attributes added to the writer apply to the next begin tag, so the class is queued
            // just before the span opens. An empty class adds no attribute at all.
            if (!string.IsNullOrEmpty(cssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            // With encode true the value is HTML-encoded; with false it is written as markup. The
            // callers in this class pass the literal "Inquire" with encoding on.
            if (encode)
            {
                writer.WriteEncodedText(value);
            }
            else
            {
                writer.Write(value);
            }

            writer.RenderEndTag();
        }

        /// <summary>
        /// Renders the single specification link.
        /// </summary>
        /// <param name="writer">The HtmlTextWriter instance.</param>
        /// <param name="value">The link text.</param>
        /// <param name="url">The url.</param>
        /// <param name="alternative">if set to true, render a alternative row style.</param>
        /// <param name="linkClass">The link class.</param>
        /// <param name="id">The id.</param>
        /// <param name="newWindow">if set to <c>true</c>, open a new window.</param>
        /// <param name="isClickThroughAction">Specifies whether the action taken is a clickthrough action.</param>
        private static void RenderSingleSpecificationLink(HtmlTextWriter writer, string value, string url, bool alternative, string linkClass, string id, bool newWindow, bool isClickThroughAction)
        {
            // Wraps the anchor in a span whose class marks alternating rows; for example,
            // alternative set to true gives "linkedProductRow alternatingRow". RenderLeadButton
            // and the redirect branch both pass false.
            string cssClass = "linkedProductRow";

            if (alternative)
            {
                cssClass = "linkedProductRow alternatingRow";
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Empty);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);

            // The anchor attributes are queued in order and all land on the A tag opened below,
            // after the span is already open.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);

            if (!string.IsNullOrEmpty(linkClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);
            }

            if (!string.IsNullOrEmpty(id))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            if (newWindow)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            // nofollow is added only when both conditions hold: the link is a click-through action
            // and UrlHelper.IsExternalUrl judges the URL external.
            if (isClickThroughAction && UrlHelper.IsExternalUrl(url))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // The link text is written without encoding.
            writer.Write(value);
            writer.RenderEndTag();

            writer.RenderEndTag();
        }

        /// <summary>
        /// Gets the product catalog number.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns>The product catalog number.</returns>
        private static string GetProductCatalogNumber(VerticalPlatform.Core.Data.Entities.Product product)
        {
            // A null product yields an empty string rather than throwing. A null CatalogNumber is
            // returned as is, and GetSpecificationText then replaces it with the blank text.
            string catalogNumber = string.Empty;

            if (product != null)
            {
                catalogNumber = product.CatalogNumber;
            }

            return catalogNumber;
        }

        /// <summary>
        /// Gets the specification text.
        /// </summary>
        /// <param name="actual">The actual.</param>
        /// <param name="blankText">The blank text.</param>
        /// <returns>The specification text.</returns>
        private static string GetSpecificationText(string actual, string blankText)
        {
            string text = actual;

            // Both null and empty count as blank. The only caller passes string.Empty as the blank
            // text, so a product with no catalog number gets an empty cell.
            if (string.IsNullOrEmpty(text))
            {
                text = blankText;
            }

            return text;
        }

        /// <summary>
        /// Populates the name of the product.
        /// </summary>
        /// <param name="tableRow">The table row.</param>
        /// <param name="product">The product.</param>
        private static void PopulateProductName(TableRow tableRow, VerticalPlatform.Core.Data.Entities.Product product)
        {
            StringWriter writer = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(writer);

            // The name link points to the product's detail page, with null passed as the second
            // argument of GetProductDetailPageUrl.
            string productUrl = UrlBuilder.GetProductDetailPageUrl(product.Id, null);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, productUrl);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(product.Name);
            htmlTextWriter.RenderEndTag();

            // The cell class comes from the same header text that PopulateHeaderRow uses, so the
            // header cell and the data cells of one column share a class.
            PopulateDataCell(tableRow, writer.ToString(), StringHelper.GetCamelCaseText(ProductNameHeaderText));
        }

        /// <summary>
        /// Populates the data cell.
        /// </summary>
        /// <param name="tableRow">The table row.</param>
        /// <param name="value">The value.</param>
        /// <param name="cssClass">The CSS class.</param>
        private static void PopulateDataCell(TableRow tableRow, string value, string cssClass)
        {
            TableCell cell = new TableCell();
            // Text is assigned without encoding, so the anchor and span markup built by the
            // callers renders as HTML in the cell.
            cell.Text = value;

            // Header rows and data rows both come through here as TableRow, since TableHeaderRow
            // derives from TableRow.
            if (!string.IsNullOrEmpty(cssClass))
            {
                cell.CssClass = cssClass;
            }

            tableRow.Cells.Add(cell);
        }

        /// <summary>
        /// Renders the link.
        /// </summary>
        /// <param name="writer">The HtmlTextWriter instance.</param>
        /// <param name="displayText">The display text.</param>
        /// <param name="id">The id.</param>
        /// <param name="title">The title.</param>
        /// <param name="url">The url.</param>
        /// <param name="cssClass">The CSS class.</param>
        private static void RenderLink(HtmlTextWriter writer, string displayText, string id, string title, string url, string cssClass)
        {
            // Only the href is always written; title, id and class are each added only when
            // non-empty.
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

            // The display text is written without encoding.
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(displayText);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Renders the module.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void RenderModule(HtmlTextWriter writer)
        {
            // The H2 text falls back to "Product Specific Information" when the module has no
            // Title; either text is encoded.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "linkedProductHeader clearfix");
            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            if (string.IsNullOrEmpty(this.Title))
            {
                writer.WriteEncodedText("Product Specific Information");
            }
            else
            {
                writer.WriteEncodedText(this.Title);
            }

            writer.RenderEndTag();
        }

        /// <summary>
        /// Adds the click through tracking script to the page scripts.
        /// </summary>
        private void AddStartupScripts()
        {
            // Nothing is registered when the builder produced no tracking code.
            string trackingScript = clickThroughTracking.GetTrackingCode();

            if (!string.IsNullOrEmpty(trackingScript))
            {
                string pageScriptName = "LinkedProduct";
                // Because the key is fixed, only the first LinkedProducts instance on a page
                // registers its script; later instances leave the existing entry in place.
                if (!SiteContext.Current.PageScripts.ContainsKey(pageScriptName))
                {
                    // The ready handler binds clickThroughTrack to elements with the
                    // "linkedProducts" class, and this module's tracking code is appended after
                    // it.
                    string pageScript = "$(document).ready(function() {$(\".linkedProducts\").clickThroughTrack({});});" + trackingScript;
                    SiteContext.Current.PageScripts.Add(pageScriptName, pageScript);
                }
            }
        }

        /// <summary>
        /// Populates the product more info.
        /// </summary>
        /// <param name="tableRow">The table row.</param>
        /// <param name="product">The product.</param>
        /// <param name="manufacturer">The manufacturer.</param>
        /// <param name="category">The category.</param>
        private void PopulateProductMoreInfo(TableRow tableRow, VerticalPlatform.Core.Data.Entities.Product product, Vendor manufacturer, Category category, int rank)
        {
            StringWriter writer = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(writer);

            // The URL is looked up for the current user's location. A URL that is missing,
            // disabled or has no text sends the row to the fallback branch.
            VerticalPlatform.Core.Data.Entities.Url productUrl = this._productService.GetProductUrl(product.Id, MelraDex.Web.SiteContext.Current.CurrentUser.Location);

            if (productUrl != null && productUrl.Enabled && !string.IsNullOrEmpty(productUrl.UrlText))
            {
                // The rank override is applied to the object returned by Clone rather than to
                // product. Only a parent rank of Featured or Premium replaces the rank; any other
                // parent rank leaves the related product's own rank.
                VerticalPlatform.Core.Data.Entities.Product prod = product.Clone();

                if (rank == (int)ProductRank.Featured)
                {
                    prod.Rank = (int)ProductRank.Featured;
                }
                else if (rank == (int)ProductRank.Premium)
                {
                    prod.Rank = (int)ProductRank.Premium;
                }

                // The product tracking object and the redirect action built below are added as a
                // pair for this one link.
                clickThroughTracking.AddTrackingObject(category, prod, manufacturer, 0, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, 0);

                Action action = new Action();
                // The id -1 matches the action id -1 passed to CreateClickthroughLinkId below,
                // which ties this "Product Website" action to the link's tracking id.
                action.Id = -1;
                action.ActionType = ActionType.Redirect;
                action.Title = "Product Website";
                clickThroughTracking.AddTrackingObject(action, false, true);

                // The generated id becomes the anchor's id, and the "clickthrough" class marks the
                // anchor for tracking.
                string trackingId = _leadService.CreateClickthroughLinkId(product.Id, -1, this.ModuleInstanceId, false, true);

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, productUrl.UrlText);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                if (VerticalPlatform.Core.Helpers.UrlHelper.IsExternalUrl(productUrl.UrlText))
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                }

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "clickthrough");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, trackingId);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.Write("Website");
                htmlTextWriter.RenderEndTag();

                PopulateDataCell(tableRow, writer.ToString(), StringHelper.GetCamelCaseText(MoreInforHeaderText));
            }
            else if (this._productUrls != null && this._productUrls.Count != 0)
            {
                htmlTextWriter.Write("Inquire");
                PopulateDataCell(tableRow, writer.ToString(), StringHelper.GetCamelCaseText(MoreInforHeaderText));
            }
        }

        /// <summary>
        /// Sets primary and secondary lead parameters.
        /// </summary>
        /// <param name="productId">The product id of the component being rendered.</param>
        /// <param name="vendorId">The vendor id of the component being rendered.</param>
        /// <param name="categoryId">The category id of the component being rendered.</param>
        private void SetParameterValues(int productId, int vendorId, int categoryId)
        {
            // Both flags are cleared first, so a row with no ProductVendor record or no category
            // parameter does not inherit the previous row's values.
            this._secondaryLeadEnabled = false;
            this._directClickThrough = false;
            ProductVendor pv = this._productService.GetProductVendor(productId, vendorId);
            if (pv != null)
            {
                this._secondaryLeadEnabled = pv.ShowGetQuote;
            }

            CategoryParameter cp = this._categoryService.GetCategoryParameter(categoryId, ParameterType.DirectClickThrough);
            if (cp != null && !string.IsNullOrEmpty(cp.ParameterValue))
            {
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, with
                // surrounding whitespace allowed; any other non-empty value throws a
                // FormatException.
                this._directClickThrough = Convert.ToBoolean(cp.ParameterValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the default action information for a product/vendor given specific associations.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="manufacturerId">The vendor/manufacturer id.</param>
        /// <returns>Default action configured</returns>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId, int categoryId)
        {
            // Each association type is added once, so Add cannot hit a duplicate key; the site
            // entry uses this module's SiteId.
            Dictionary<ContentType, int> associations = new Dictionary<ContentType, int>();
            associations.Add(ContentType.Product, productId);
            associations.Add(ContentType.Vendor, manufacturerId);
            associations.Add(ContentType.Category, categoryId);
            associations.Add(ContentType.Site, this.SiteId);

            return this._leadService.GetDefaultActionInformation(associations, MelraDex.Web.SiteContext.Current.CurrentUser.Location, productId);
        }

        /// <summary>
        /// Gets the direct click through caption.
        /// </summary>
        /// <returns>The direct click through caption.</returns>
        private string GetDirectClickThroughCaption()
        {
            // A non-empty DirectClickThroughCaption site parameter replaces the default "Product
            // Info".
            string buttonCaption = "Product Info";

            SiteParameter sp = this._siteService.GetSiteParameter(this.SiteId, ParameterType.DirectClickThroughCaption);
            if (sp != null && !string.IsNullOrEmpty(sp.ParameterValue))
            {
                buttonCaption = sp.ParameterValue;
            }

            return buttonCaption;
        }

        /// <summary>
        /// Renders the lead button.
        /// </summary>
        /// <param name="htmlWriter">The HtmlTextWriter instance.</param>
        /// <param name="product">The product associated with this lead button.</param>
        /// <param name="vendorId">The vendor id assoicated with this lead button.</param>
        /// <param name="leadType">Type of the lead button being created.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <param name="categoryId">The category id of the lead component.</param>
        private void RenderLeadButton(HtmlTextWriter htmlWriter, VerticalPlatform.Core.Data.Entities.Product product, int vendorId, string leadType, string cssClass, int categoryId)
        {
            string leadFormPopUpUrl = string.Empty;
            string leadFormPopUpText = string.Empty;
            string clickThroughProductPageUrl = string.Empty;

            // The website URL is looked up only when direct click-through is on for this row's
            // category.
            if (this._directClickThrough)
            {
                clickThroughProductPageUrl = this._urlService.GetProductWebsiteUrl(product.Id, vendorId, MelraDex.Web.SiteContext.Current.CurrentUser.Location);
            }

            // Direct click-through is used only when a website URL was actually found; otherwise
            // the lead form is used even with the flag on. Example: on the direct path, a cssClass
            // of "button primary" becomes "button primary leadClickThrough".
            if (this._directClickThrough && !string.IsNullOrEmpty(clickThroughProductPageUrl))
            {
                leadFormPopUpUrl = clickThroughProductPageUrl;
                leadFormPopUpText = this.GetDirectClickThroughCaption();
                cssClass += " leadClickThrough";
            }
            else
            {
                leadFormPopUpUrl = UrlBuilder.GetLeadFormUrl(MelraDex.Web.SiteContext.Current.Site.Id, leadType, product.Id.ToString(CultureInfo.InvariantCulture), categoryId, vendorId, string.Empty);
                // Any lead type other than "PrimaryLeadForm" takes the secondary caption.
                if (leadType == "PrimaryLeadForm")
                {
                    leadFormPopUpText = this.GetPrimaryLeadCaption(categoryId);
                }
                else
                {
                    leadFormPopUpText = this.GetSecondaryLeadCaption();
                }
            }

            // Both paths render through RenderSingleSpecificationLink with no id, in the same
            // window and as a click-through, so an external website URL gets rel="nofollow".
            RenderSingleSpecificationLink(htmlWriter, leadFormPopUpText, leadFormPopUpUrl, false, cssClass, string.Empty, false, true);
        }

        /// <summary>
        /// Renders the lead link.
        /// </summary>
        /// <param name="htmlWriter">The HtmlTextWriter instance.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="action">The action.</param>
        /// <param name="categoryId">The category id.</param>
        /// <param name="productId">The product id.</param>
        private void RenderLeadLink(HtmlTextWriter htmlWriter, int vendorId, Action action, int categoryId, int productId)
        {
            string leadFormPopUpUrl = string.Empty;
            string leadFormPopUpText = string.Empty;

            StringBuilder cssClass = new StringBuilder();
            // The action name becomes a second CSS class; for example, an action named Sample
            // gives "button Sample".
            cssClass.Append("button " + action.Name);

            // Unlike RenderLeadButton, this call uses this.SiteId and the overload with an extra
            // numeric argument.
            leadFormPopUpUrl = UrlBuilder.GetLeadFormUrl(this.SiteId, action.Name, productId.ToString(CultureInfo.InvariantCulture), categoryId, vendorId, 2, string.Empty);
            leadFormPopUpText = action.Title;

            // The action title serves as both the link text and the title attribute.
            RenderLink(htmlWriter, leadFormPopUpText, string.Empty, leadFormPopUpText, leadFormPopUpUrl, cssClass.ToString());
        }

        /// <summary>
        /// Gets the secondary lead caption.
        /// </summary>
        /// <returns>The seconday lead caption.</returns>
        private string GetSecondaryLeadCaption()
        {
            SiteParameter sp = this._siteService.GetSiteParameter(MelraDex.Web.SiteContext.Current.Site.Id, ParameterType.SecondaryLeadButtonCaption);

            // "Get Quote" is the default; a non-empty SecondaryLeadButtonCaption site parameter
            // replaces it.
            string buttonCaption = GetQuoteHeaderText;
            if (sp != null && !string.IsNullOrEmpty(sp.ParameterValue))
            {
                buttonCaption = sp.ParameterValue;
            }

            return buttonCaption;
        }

        /// <summary>
        /// Populates the default action list.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="product">The product.</param>
        /// <param name="vendor">The vendor.</param>
        /// <param name="category">The category.</param>
        private void PopulateDefaultActionList(HtmlTextWriter writer, VerticalPlatform.Core.Data.Entities.Product product, Vendor vendor, Category category)
        {
            // If either of the first two service results is true, the row goes straight to
            // "Inquire". leadEnabled then decides whether lead-form buttons may appear.
            bool productAllActionEnabled = this._productService.IsAllActionsDisableProduct(product.Id);
            bool vendorAllActionEnabled = this._productService.IsAllActionsDisable(vendor.Id);
            bool leadEnabled = this._productService.LeadEnabled(vendor.Id, product.Id);

            string buttonLinkCssClass = string.Empty;
            // Records whether any action markup was written, so the fallback after the
            // default-action checks runs only when nothing was rendered.
            bool spanPrinted = false;

            // These values must be set before any RenderLeadButton call, which reads
            // _directClickThrough. The fields fall back to false when this row has no
            // matching parameter.
            this.SetParameterValues(product.Id, vendor.Id, category.Id);

            if (!vendorAllActionEnabled && !productAllActionEnabled)
            {
                // The default action is used only when the info, its action and its content are
                // all present and the content is enabled; otherwise spanPrinted stays false and
                // the fallback decides.
                ActionInformation info = this.GetDefaultActionInfomation(product.Id, vendor.Id, category.Id);

                if (info != null && info.Action != null && info.ActionContent != null && info.ActionContent.Enabled)
                {
                    // With leads enabled, a primary form always renders. A secondary form renders
                    // only when the ProductVendor allows Get Quote. Any other lead action,
                    // including a secondary form that is not allowed, renders as a plain lead
                    // link.
                    if (info.Action.ActionType == ActionType.Lead && leadEnabled)
                    {
                        if (info.Action.Name == "PrimaryLeadForm")
                        {
                            buttonLinkCssClass = "button primary";
                            this.RenderLeadButton(writer, product, vendor.Id, "PrimaryLeadForm", buttonLinkCssClass, category.Id);
                            spanPrinted = true;
                        }
                        else if (info.Action.Name == "SecondaryLeadForm" && this._secondaryLeadEnabled)
                        {
                            buttonLinkCssClass = "button secondary";
                            this.RenderLeadButton(writer, product, vendor.Id, "SecondaryLeadForm", buttonLinkCssClass, category.Id);
                            spanPrinted = true;
                        }
                        else
                        {
                            buttonLinkCssClass = "button";
                            this.RenderLeadLink(writer, vendor.Id, info.Action, category.Id, product.Id);
                            spanPrinted = true;
                        }
                    }
                    else if (info.Action.ActionType == ActionType.Lead && info.Action.Name != "PrimaryLeadForm" && !leadEnabled)
                    {
                        // This branch covers non-primary lead actions when leads are disabled. A
                        // primary form action with leads disabled matches no branch, so the
                        // fallback prints "Inquire".
                        if (info.Action.Name == "SecondaryLeadForm" && this._secondaryLeadEnabled)
                        {
                            buttonLinkCssClass = "button secondary";
                            this.RenderLeadButton(writer, product, vendor.Id, "SecondaryLeadForm", buttonLinkCssClass, category.Id);
                            spanPrinted = true;
                        }
                        else
                        {
                            buttonLinkCssClass = "button";
                            this.RenderLeadLink(writer, vendor.Id, info.Action, category.Id, product.Id);
                            spanPrinted = true;
                        }
                    }
                    else if (info.Action.ActionType == ActionType.Redirect)
                    {
                        // A redirect without a URL renders nothing here and falls through to the
                        // fallback below.
                        if (info.ActionUrl != null && !string.IsNullOrEmpty(info.ActionUrl.Url))
                        {
                            // Tracking objects are added only when the link is rendered, so the
                            // tracking script lists just the click-through links that appear on
                            // the page.
                            clickThroughTracking.AddTrackingObject(category, product, vendor, 0, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, 0);
                            clickThroughTracking.AddTrackingObject(info.Action, false, false);

                            string id = _leadService.CreateClickthroughLinkId(product.Id, info.Action.Id, this.ModuleInstanceId, false, false);

                            buttonLinkCssClass = "clickthrough";
                            RenderSingleSpecificationLink(writer, info.Action.Title, info.ActionUrl.Url, false, buttonLinkCssClass, id, info.ActionUrl.NewWindow, true);

                            spanPrinted = true;
                        }
                    }
                }

                // When nothing was written, this renders a primary lead button if leads are
                // enabled, and "Inquire" otherwise. Example: a Redirect action with an empty URL
                // and leadEnabled true yields a primary button.
                if (!spanPrinted && leadEnabled && !productAllActionEnabled && !vendorAllActionEnabled)
                {
                    buttonLinkCssClass = "button primary";
                    this.RenderLeadButton(writer, product, vendor.Id, "PrimaryLeadForm", buttonLinkCssClass, category.Id);
                }
                else if (!spanPrinted)
                {
                    RenderSpanTag(writer, string.Empty, "Inquire", true);
                }
            }
            else
            {
                // Reached when either service check at the top returned true.
                RenderSpanTag(writer, string.Empty, "Inquire", true);
            }
        }

        /// <summary>
        /// Gets the primary lead caption.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns>The primary lead caption.</returns>
        private string GetPrimaryLeadCaption(int categoryId)
        {
            SiteParameter sp = null;

            // Caption precedence is the category parameter, then the site parameter, then "Request
            // Quote". The site parameter is queried only when the category one is missing or
            // empty.
            string buttonCaption = "Request Quote";

            CategoryParameter cp = this._categoryService.GetCategoryParameter(categoryId, ParameterType.PrimaryLeadButtonCaption);
            if (cp != null && !string.IsNullOrEmpty(cp.ParameterValue))
            {
                buttonCaption = cp.ParameterValue;
            }
            else
            {
                sp = this._siteService.GetSiteParameter(MelraDex.Web.SiteContext.Current.Site.Id, ParameterType.PrimaryLeadButtonCaption);

                if (sp != null && !string.IsNullOrEmpty(sp.ParameterValue))
                {
                    buttonCaption = sp.ParameterValue;
                }
            }

            return buttonCaption;
        }

        /// <summary>
        /// Populates the related products.
        /// </summary>
        private void PopulateRelatedProducts(int rank)
        {
            // Relations are loaded once and reused for the header decision, the category lookup
            // and the row loop.
            ProductToProductCollection productToProductList = this._productService.GetProductToProductByProductId(ParentProductId);
            // This runs before any data row is added because it also adds the header row, whose
            // More Info column depends on the URLs it collects.
            this.PopulateRelatedProductUrls(productToProductList);

            // Only rows actually added are counted, so skipped relations do not break the plain
            // and alternating pattern; the first added row is plain.
            int row_even_odd = 1;

            // With no enabled relation the loop below adds nothing, and the table keeps only the
            // header row added above.
            if (productToProductList.Count(x => x.Enabled) == 0)
            {
                this._isEmpty = true;
            }

            // Categories are fetched in one call for all relation ids, disabled ones included, and
            // are keyed by product id.
            var ids = productToProductList.Select(p => p.ProductId).ToList();
            Dictionary<int, Category> catDict = this._categoryService.GetMaxCategoriesByproductIds(StringHelper.GetCommaSeparatedString(ids));

            // Every tracking object added while building rows must fall between this call and
            // EndTrackingScript.
            clickThroughTracking.BeginTrackingScript(this.ModuleInstanceId);

            foreach (ProductToProduct productRelation in productToProductList.Where(x => x.Enabled))
            {
                VerticalPlatform.Core.Data.Entities.Product product = new VerticalPlatform.Core.Data.Entities.Product();
                product = this._productService.GetProduct(productRelation.ProductId);

                // A relation that points to a missing product is skipped along with disabled
                // products.
                if (product != null && product.Enabled)
                {
                    // A product missing from the category map gets an empty action cell and no
                    // More Info cell.
                    Vendor manufacturer = this._productService.GetManufacturer(productRelation.ProductId);
                    Category cat = null;
                    if (catDict.ContainsKey(product.Id))
                    {
                        cat = catDict[product.Id];
                    }

                    TableRow tableRow = new TableRow();

                    if ((row_even_odd % 2) == 1)
                    {
                        tableRow.CssClass = "linkedProductRow";
                    }
                    else
                    {
                        tableRow.CssClass = "linkedProductRow alternatingRow";
                    }

                    row_even_odd++;

                    PopulateProductName(tableRow, product);
                    PopulateDataCell(tableRow, GetSpecificationText(GetProductCatalogNumber(product), string.Empty), StringHelper.GetCamelCaseText(CatalogNumberHeaderText));

                    // Each row gets its own writer, so one product's action markup does not mix
                    // with another's.
                    HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture));
                    if (cat != null)
                    {
                        this.PopulateDefaultActionList(htmlTextWriter, product, manufacturer, cat);
                    }

                    PopulateDataCell(tableRow, htmlTextWriter.InnerWriter.ToString(), StringHelper.GetCamelCaseText(GetQuoteHeaderText));

                    if (cat != null)
                    {
                        this.PopulateProductMoreInfo(tableRow, product, manufacturer, cat, rank);
                    }

                    this.tblLinkedProducts.Rows.Add(tableRow);
                }
            }

            clickThroughTracking.EndTrackingScript();

            // The header row is always first, so a count of 1 means no related product produced a
            // row. Example: three relations that all point to disabled products leave only the
            // header and mark the module empty.
            if (this.tblLinkedProducts.Rows.Count == 1)
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// Populates the header row.
        /// </summary>
        private void PopulateHeaderRow()
        {
            TableHeaderRow headerRow = new TableHeaderRow();
            headerRow.CssClass = "linkedProductHeader";

            // The name, catalog number and Get Quote columns are always present; More Info is
            // added only when a related product has a usable website URL.
            PopulateDataCell(headerRow, ProductNameHeaderText, StringHelper.GetCamelCaseText(ProductNameHeaderText));
            PopulateDataCell(headerRow, CatalogNumberHeaderText, StringHelper.GetCamelCaseText(CatalogNumberHeaderText));
            PopulateDataCell(headerRow, GetQuoteHeaderText, StringHelper.GetCamelCaseText(GetQuoteHeaderText));
            if (this._productUrls != null && this._productUrls.Count != 0)
            {
                PopulateDataCell(headerRow, MoreInforHeaderText, StringHelper.GetCamelCaseText(MoreInforHeaderText));
            }

            this.tblLinkedProducts.Rows.Add(headerRow);
        }

        /// <summary>
        /// Populates the related product urls.
        /// </summary>
        /// <param name="productToProductList">The product to product list.</param>
        private void PopulateRelatedProductUrls(ProductToProductCollection productToProductList)
        {
            // Relations to missing products are skipped; product.Enabled is checked together with
            // the URL below.
            foreach (ProductToProduct productRelation in productToProductList.Where(x => x.Enabled))
            {
                VerticalPlatform.Core.Data.Entities.Product product = new VerticalPlatform.Core.Data.Entities.Product();
                product = this._productService.GetProduct(productRelation.ProductId);
                if (product == null)
                {
                    continue;
                }

                VerticalPlatform.Core.Data.Entities.Url productUrl = this._productService.GetProductUrl(product.Id, MelraDex.Web.SiteContext.Current.CurrentUser.Location);

                if (product.Enabled && productUrl != null && productUrl.Enabled && !string.IsNullOrEmpty(productUrl.UrlText))
                {
                    // The loop stops at the first usable URL, since one is enough to decide that
                    // the More Info column is needed.
                    this._productUrls.Add(productUrl);

                    if (this._productUrls.Count > 0)
                    {
                        break;
                    }
                }
            }

            // The header row is added here, after the URL check and before PopulateRelatedProducts
            // adds any data row.
            this.PopulateHeaderRow();
        }
    }
}
