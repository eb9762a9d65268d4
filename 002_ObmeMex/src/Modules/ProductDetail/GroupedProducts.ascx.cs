/*
 * Renders the grouped-products section of a product detail page as one HTML string: a heading,
 * then, for each enabled compression group of the product named by the "pid" query value, a table
 * of its child products with a catalog number, one column per enabled and visible specification
 * type, a quote action, a price and a website link. OnLoad sends everything through a single
 * HtmlTextWriter into the ltlGroupedProducts literal, so each Render method must close every tag
 * it opens. While rows are written, the quote and more-info cells add entries to a shared
 * click-through tracking builder, which is read afterwards to register one page start-up script.
 * Per-row lead settings pass through the _secondaryLeadEnabled and _directClickThrough fields,
 * which SetParameterValues fills before the lead buttons read them.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Data.Collections;
using MelraDex.Web;
using MelraDex.Web.Data.Entities.Parameters;
using MelraDex.Web.UI;
using VerticalPlatform.ElasticSearch.NEST;
using ObmeMex.Modules.Matrix;
using WebContentType = VerticalPlatform.Core.Data.Entities.ContentType;
using WebParameter = VerticalPlatform.Core.Data.Entities.Parameters;
using Action = VerticalPlatform.Core.Data.Entities.Action;


#endregion

namespace ObmeMex.Modules.ProductDetail
{
    public partial class GroupedProducts : ModuleBase
    {
        /// <summary>
        /// Each control instance creates its own service objects; they are used throughout one
        /// render, with one or more service calls per product row.
        /// </summary>
        ProductService _productService = ServiceFactory.CreateService<ProductService>();
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        LocationService _locationService = ServiceFactory.CreateService<LocationService>();
        /// <summary>
        /// Collects tracking entries for every click-through link written during this render;
        /// AddStartupScripts reads the result, so it must run after all rows are rendered.
        /// </summary>
        ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Per-row state: SetParameterValues overwrites these for the current product, vendor and
        /// category before any lead button in that row reads them.
        /// </summary>
        private bool _secondaryLeadEnabled;
        private bool _directClickThrough;
        /// <summary>
        /// Starts true in OnLoad and turns false only when a group has at least one enabled
        /// product, so a heading with no tables still counts as empty.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Zero means the value has not been read yet; ProductId fills it lazily from the query
        /// string.
        /// </summary>
        private int _productId;
        private string _blankSpecText;

        private int ProductId
        {
            // A missing or non-numeric "pid" leaves the field 0, so the parse runs again on every
            // read and all service lookups get product id 0.
            get
            {
                if (_productId == 0 && !string.IsNullOrEmpty(Request.QueryString["pid"]))
                    int.TryParse(Request.QueryString["pid"], out _productId);

                return _productId;
            }
        }

        private string SearchOptionIds
        {
            get
            {
                // An empty "soids" value is turned into null, so the child-product query receives
                // either a real value or null and never an empty string.
                if (!string.IsNullOrEmpty(Request.QueryString["soids"]))
                {
                    return Request.QueryString["soids"];
                }
                return null;
            }
        }

        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool status = false;
                // Any non-empty "firofb" value counts as true, including text such as "false" or
                // "0"; only an absent or empty value gives false.
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    status = true;
                }
                return status;
            }
        }

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public string BlankSpecificationText
        {
            // The result is cached in _blankSpecText for the life of the control, so the site
            // parameter is fetched at most once per instance even though each blank cell reads
            // this property.
            get
            {
                if (!string.IsNullOrEmpty(_blankSpecText))
                    return _blankSpecText;

                SiteParameter blankSpecTextParam = _siteService.GetSiteParameter(
                        SiteContext.Current.Site.Id, ParameterType.SpecificationDisplayValueWhenBlank);

                // When the site parameter is missing or empty the text falls back to "Inquire", so
                // the property never returns an empty string.
                if (blankSpecTextParam != null && !string.IsNullOrEmpty(blankSpecTextParam.ParameterValue))
                    _blankSpecText = blankSpecTextParam.ParameterValue;
                else
                    _blankSpecText = "Inquire";

                return _blankSpecText;
            }
        }


        /// <summary>
        /// Writes a plain anchor; parameters are matched by position, so for example RenderLeadLink
        /// passes display text, an empty id, the title, the lead URL and the class in that order.
        /// </summary>
        private static void RenderLink(HtmlTextWriter htmlWriter, string displayText, string id, string title, string url, string cssClass)
        {
            // AddAttribute queues attributes for the next RenderBeginTag, so every attribute must
            // be added before the tag is begun.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (!string.IsNullOrEmpty(title)) htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            if (!string.IsNullOrEmpty(id)) htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            if (!string.IsNullOrEmpty(cssClass)) htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(displayText);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Wraps the anchor in a span with class "gpSpecification"; the bool parameters make this
        /// overload the one chosen by RenderLeadButton and the click-through action link.
        /// </summary>
        private static void RenderLink(HtmlTextWriter htmlWriter, string value, string url, string linkClass, string id, bool newWindow, bool isClickThroughAction = false)
        {
            // The span's class is queued and the span begun first, so the attributes that follow
            // attach to the anchor and not to the span.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "gpSpecification");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);

            if (!string.IsNullOrEmpty(linkClass))
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);

            if (!string.IsNullOrEmpty(id))
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);

            // The new-window flag comes from the action URL's settings; lead buttons always pass
            // false.
            if (newWindow)
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");

            //Add nofollow for all external URLs 
            if (isClickThroughAction && VerticalPlatform.Core.Helpers.UrlHelper.IsExternalUrl(url))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
            }
            
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

            // The value is written raw, without HTML encoding, so captions and action titles reach
            // the page as given.
            htmlWriter.Write(value);

            htmlWriter.RenderEndTag(); // </a>
            htmlWriter.RenderEndTag(); // </span>
        }

        /// <summary>
        /// The encode flag selects between HTML-encoded text and raw markup; every caller in this
        /// control passes true with the literal "Inquire".
        /// </summary>
        private static void RenderSpanTag(HtmlTextWriter htmlWriter, string cssClass, string value, bool encode)
        {
            if (!string.IsNullOrEmpty(cssClass))
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            if (encode)
                htmlWriter.WriteEncodedText(value);
            else
                htmlWriter.Write(value);
            htmlWriter.RenderEndTag(); // </span>
        }


        protected override void OnLoad(EventArgs e)
        {
            // Rendering happens during load instead of at render time because the finished HTML is
            // assigned to a literal and the start-up script must be registered before the page
            // renders.
            base.OnLoad(e);

            // Reset before rendering; RenderCompressionGroup sets it to false when it writes a
            // product table.
            _isEmpty = true;  // Set default value for IsEmpty

            StringWriter sw = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(sw);

            // Order matters: the heading comes first in the markup, the groups fill the tracking
            // builder, and only then can AddStartupScripts read the tracking code.
            RenderModule(htmlWriter);
            DisplayGroupedProducts(htmlWriter);
            AddStartupScripts();

            // All markup built by the writer reaches the page only through this one assignment.
            ltlGroupedProducts.Text = sw.ToString();
        }


        private void DisplayGroupedProducts(HtmlTextWriter htmlWriter)
        {
            string contentIds = string.Empty;
            // Groups are fetched for the product and site, and their ids are joined into one
            // comma-separated list so specification types for all groups come back in a single
            // call.
            ProductCompressionGroupCollection productCompressionGroups = _productService.GetProductCompressionGroups(ProductId, SiteContext.Current.Site.Id);
            contentIds = StringHelper.GetCommaSeparatedString(productCompressionGroups.Select(g => g.Id).ToList());
            // The result holds specification types for all groups together; each group's columns
            // are picked out below by matching ContentId.
            ContentSpecificationTypeInformationCollection csit = _productService.GetSpecificationsByContentTypeIdContentIdList(WebContentType.CompressionGroup, contentIds);

            if (productCompressionGroups != null && productCompressionGroups.Count > 0)
            {
                // Begin and End bracket all groups, so tracking objects added while rendering any
                // row fall inside one tracking script; with no groups neither call is made.
                clickThroughTracking.BeginTrackingScript(ModuleInstanceId);
                foreach (ProductCompressionGroup compGroup in productCompressionGroups)
                {
                    if (compGroup.Enabled)
                    {
                        // Only specification types that are both enabled and visible become
                        // columns, in the order the service returned them; the same collection
                        // drives both the header cells and each row's cells, which keeps the
                        // columns aligned.
                        SpecificationTypeCollection specTypeCollection = new SpecificationTypeCollection();
                        foreach (ContentSpecificationTypeInformation contentST in csit)
                        {
                            if (contentST.ContentId == compGroup.Id && contentST.SpecificationType.Enabled && contentST.SpecificationType.IsVisible)
                            {
                                specTypeCollection.Add(contentST.SpecificationType);
                            }
                        }
                        RenderCompressionGroup(htmlWriter, compGroup, specTypeCollection);
                    }
                }
                clickThroughTracking.EndTrackingScript();
            }
        }

        private void RenderModule(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "GroupedProductsHeader clearfix");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            if (string.IsNullOrEmpty(Title))
                htmlWriter.WriteEncodedText("Grouped Products");
            else
                htmlWriter.WriteEncodedText(Title);
            htmlWriter.RenderEndTag();
        }

        private void RenderCompressionGroup(HtmlTextWriter htmlWriter, ProductCompressionGroup group, SpecificationTypeCollection specTypeCollection)
        {
            // Child products come from the grouping product, the group, the "soids" filter and the
            // current user's location, so the same group can list different products for different
            // visitors.
            ProductCollection products =
                _productService.GetChildProductsByProductCompressionGroupIdSearchOptionIds
                    (
                        ProductId, group.Id, SearchOptionIds, SiteContext.Current.CurrentUser.Location
                    );

            if (products != null)
            {
                // The enabled count only decides whether the group is shown; the row loop below
                // iterates every product returned.
                if (products.Count(x => x.Enabled) > 0)
                {
                    _isEmpty = false;  // Group has product to display a header.

                    // Anchor point for navigation from primary info tab
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, "g" + group.Id.ToString());
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compGroup module");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compGroupTitle");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                    htmlWriter.WriteEncodedText(@group.GroupTitle);
                    htmlWriter.RenderEndTag(); // </h3>

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compGroupProducts");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                    RenderProductListHeader(htmlWriter, specTypeCollection);

                    // One batched lookup maps product ids to categories, so there is no category
                    // query per row; a product missing from the map gets empty quote and more-info
                    // cells.
                    List<int> productIds = products.Select(p => p.Id).ToList();
                    var categoryDictionaryByProductId = _categoryService.GetMaxCategoriesByproductIds(StringHelper.GetCommaSeparatedString(productIds));

                    int productNumber = 0;
                    foreach (Product innerProduct in products)
                    {
                        // number the products we display for table row class purposes
                        productNumber += 1;
                        string productListItemCssClass = "compGroupProductRow";
                        if (productNumber % 2 == 1) productListItemCssClass = "compGroupProductRow alternatingRow";

                        // The manufacturer is fetched per row and passed to the quote and
                        // more-info cells.
                        var vendor = _productService.GetManufacturer(innerProduct.Id);
                        Category category = null;
                        if (categoryDictionaryByProductId.ContainsKey(innerProduct.Id))
                        {
                            category = categoryDictionaryByProductId[innerProduct.Id];
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, productListItemCssClass);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "name");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        RenderProductName(htmlWriter, innerProduct);
                        htmlWriter.RenderEndTag();

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "catNum");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (!string.IsNullOrEmpty(innerProduct.CatalogNumber))
                        {
                            htmlWriter.WriteEncodedText(@innerProduct.CatalogNumber);
                        }
                        else
                        {
                            // A non-breaking space keeps the cell from collapsing when the product
                            // has no catalog number.
                            htmlWriter.Write("&nbsp;");
                        }
                        htmlWriter.RenderEndTag();

                        foreach (SpecificationType specType in specTypeCollection)
                        {
                            RenderSpecification(htmlWriter, specType, innerProduct);
                        }

                        // The quote cell is always written so the column count matches the header,
                        // even when there is no category to build a quote for.
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "getQuote");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (category != null)
                        {
                            // The quote button comes before the price inside the same cell, so the
                            // price is written directly after the button or "Inquire" text.
                            RenderGetQuoteButton(htmlWriter, innerProduct, vendor, category);
                            RenderPrice(htmlWriter, innerProduct, category);
                        }
                        htmlWriter.RenderEndTag();

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "moreInfo");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (category != null)
                        {
                            // The grouping product is read again for each row only to pass its
                            // Rank, which decides whether the tracked copy in the more-info link
                            // gets rank 3 or 4.
                            var groupProduct = _productService.GetProduct(ProductId);
                            if (groupProduct != null)
                            {
                                RenderProductMoreInfo(htmlWriter, innerProduct, vendor, category, groupProduct.Rank);
                            }
                        }
                        htmlWriter.RenderEndTag(); // </td>

                        htmlWriter.RenderEndTag(); // </tr>
                    }
                    htmlWriter.RenderEndTag(); // </table>
                    htmlWriter.RenderEndTag(); // </div>
                }
            }
        }

        private void RenderProductListHeader(HtmlTextWriter htmlWriter, SpecificationTypeCollection specTypeCollection)
        {
            // The header cells must follow the same sequence as the data cells in
            // RenderCompressionGroup: name, catalog number, one cell per specification type,
            // quote, then more info.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "headerRow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "name");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.WriteEncodedText("Item");
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "catNum");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.WriteEncodedText("Catalog Number");
            htmlWriter.RenderEndTag();

            foreach (SpecificationType specType in specTypeCollection)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specType");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.WriteEncodedText(specType.SpecType);
                htmlWriter.RenderEndTag();
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "getQuote");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.WriteEncodedText("Get Quote");
            htmlWriter.RenderEndTag(); // </td>

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "moreInformation");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.WriteEncodedText("More Info");
            htmlWriter.RenderEndTag(); // </td>

            htmlWriter.RenderEndTag(); // </tr>
        }

        private void RenderProductName(HtmlTextWriter htmlWriter, Product product)
        {
            // The product detail URL is built first; the name becomes a link only when the product
            // allows a detail page and a URL exists, otherwise it is written as plain text.
            string productName = UrlBuilder.GetProductDetailPageUrl(product.Id, null);
            if (product.ShowDetailPage && !string.IsNullOrEmpty(productName))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, productName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                // The stored name is HTML-decoded and then encoded once, so a name stored as "A
                // &amp; B" is shown as "A & B" without double encoding.
                htmlWriter.WriteEncodedText(HttpUtility.HtmlDecode(product.Name));
                htmlWriter.RenderEndTag();
                return;
            }

            htmlWriter.WriteEncodedText(HttpUtility.HtmlDecode(product.Name));
        }

        private void RenderGetQuoteButton(HtmlTextWriter htmlWriter, Product product, Vendor vendor, Category category)
        {
            // Either flag being set turns the whole cell into "Inquire" through the outer else
            // branch below.
            bool actionsDisableProduct = _productService.IsAllActionsDisableProduct(product.Id);
            bool actionsDisableVendor = _productService.IsAllActionsDisable(vendor.Id);
            bool primaryLeadEnabled = _productService.LeadEnabled(vendor.Id, product.Id);
            string cssClass = string.Empty;
            bool linkDisplayed = false;

            // Must run before any RenderLeadButton call, since it sets the _secondaryLeadEnabled
            // and _directClickThrough fields those buttons read. A row whose category has no value
            // falls back to no direct click-through.
            SetParameterValues(product.Id, vendor.Id, category.Id);

            if (!actionsDisableVendor && !actionsDisableProduct)
            {
                // The default action is resolved from the product, manufacturer, category and site
                // levels for the user's location; it counts only when the action and its content
                // exist and the content is enabled.
                ActionInformation actionInformation = GetDefaultActionInfomation(product.Id, vendor.Id, category.Id);

                if (actionInformation != null && actionInformation.Action != null && actionInformation.ActionContent != null && actionInformation.ActionContent.Enabled)
                {
                    if (actionInformation.Action.ActionType == ActionType.Form)
                    {
                        switch (actionInformation.Action.Name)
                        {
                            // A primary lead action renders a button only when primary leads are
                            // enabled for this vendor and product; otherwise linkDisplayed stays
                            // false and the fallback below decides.
                            case "PrimaryLeadForm":
                                if (primaryLeadEnabled)
                                {
                                    cssClass = "button primary";
                                    RenderLeadButton(htmlWriter, product, vendor.Id, "PrimaryLeadForm", cssClass, category.Id);
                                    linkDisplayed = true;
                                }
                                break;
                            case "SecondaryLeadForm":
                                // The secondary form always counts as displayed, so the fallback
                                // never adds a primary button after it, even when only "Inquire"
                                // is shown.
                                linkDisplayed = true;
                                if (_secondaryLeadEnabled)
                                {
                                    cssClass = "button secondary";
                                    RenderLeadButton(htmlWriter, product, vendor.Id, "SecondaryLeadForm", cssClass, category.Id);
                                }
                                else
                                {
                                    RenderSpanTag(htmlWriter, string.Empty, "Inquire", true);
                                }
                                break;
                            default:
                                // Any other form action name is rendered as a lead-form link
                                // through RenderLeadLink, which builds its own class from the
                                // action name.
                                cssClass = "button";
                                RenderLeadLink(htmlWriter, vendor.Id, actionInformation.Action, category.Id, product.Id);
                                linkDisplayed = true;
                                break;
                        }
                    }

                    if (actionInformation.Action.ActionType == ActionType.LinkToUrl)
                    {
                        // A URL action with a usable URL adds two tracking entries, the product
                        // context and then the action, and the anchor's id comes from the lead
                        // service for the same product, action and module instance.
                        if (actionInformation.ActionUrl !=null && !string.IsNullOrEmpty(actionInformation.ActionUrl.Url))
                        {
                            clickThroughTracking.AddTrackingObject(category, product, vendor, 0, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, 0);
                            clickThroughTracking.AddTrackingObject(actionInformation.Action, false, false);
                            string linkId = _leadService.CreateClickthroughLinkId(product.Id, actionInformation.Action.Id, ModuleInstanceId, false, false);
                            cssClass = "clickthrough";
                            RenderLink(htmlWriter, actionInformation.Action.Title, actionInformation.ActionUrl.Url, cssClass, linkId, actionInformation.ActionUrl.NewWindow, true);
                            linkDisplayed = true;
                        }
                        else if (actionInformation.ActionUrl == null)
                        {
                            linkDisplayed = true;
                            RenderSpanTag(htmlWriter, string.Empty, "Inquire", true);
                        }
                    }
                }

                // Fallback when nothing was written: a primary lead button if primary leads are
                // enabled, otherwise "Inquire"; so the cell always has content.
                if (!linkDisplayed && primaryLeadEnabled && !actionsDisableProduct && !actionsDisableVendor)
                {
                    cssClass = "button primary";
                    RenderLeadButton(htmlWriter, product, vendor.Id, "PrimaryLeadForm", cssClass, category.Id);
                }
                else if (!linkDisplayed)
                {
                    RenderSpanTag(htmlWriter, string.Empty, "Inquire", true);
                }
            }
            else
            {
                RenderSpanTag(htmlWriter, string.Empty, "Inquire", true);
            }
        }

        private void RenderProductMoreInfo(
            HtmlTextWriter htmlWriter, Product product, Vendor vendor,
            Category category, int rank)
        {
            Url websiteUrl = _productService.GetProductUrl(product.Id, SiteContext.Current.CurrentUser.Location);
            if (websiteUrl != null && websiteUrl.Enabled && !string.IsNullOrEmpty(websiteUrl.UrlText))
            {
                // The product is cloned so the rank change used for tracking does not alter the
                // product object that the rest of the row uses.
                Product trackedProduct = product.Clone();
                // Only a grouping rank of 3 or 4 is copied onto the clone; any other rank leaves
                // the clone with the child product's own rank.
                if (rank == 3)
                {
                    trackedProduct.Rank = 3;
                }
                else if (rank == 4)
                {
                    trackedProduct.Rank = 4;
                }
                clickThroughTracking.AddTrackingObject(category, trackedProduct, vendor, 0, null, 0, this.FeaturedItemRenderedOutsideFeaturedBlock, 0);
                // A synthetic action with id -1 stands for the website link; the same -1 is passed
                // to CreateClickthroughLinkId so the link id and the tracking entry refer to the
                // same action.
                Action action = new Action();
                action.Id = -1;
                action.ActionType = ActionType.LinkToUrl;
                action.Title = "Product Website";
                clickThroughTracking.AddTrackingObject(action, false, true);
                string linkId = _leadService.CreateClickthroughLinkId(product.Id, -1, ModuleInstanceId, false, true);

                // The website link always opens in a new window; nofollow is added only when the
                // URL is external.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, websiteUrl.UrlText);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                //Add nofollow for all external URLs 
                if (VerticalPlatform.Core.Helpers.UrlHelper.IsExternalUrl(websiteUrl.UrlText))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "clickthrough");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, linkId);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write("WebSite");
                htmlWriter.RenderEndTag();
            }
            else
            {
                // With no enabled website URL text, plain "Inquire" is written as raw text.
                htmlWriter.Write("Inquire");
            }
        }

        private void SetParameterValues(int productId, int vendorId, int categoryId)
        {
            // Reset first so a value from the previous row cannot carry over when the category has
            // no click-through parameter.
            _directClickThrough = false;
            bool showGetQuoteEnabled = true;
            var vp = _productService.GetVendorParameter(vendorId, ParameterType.ShowGetQuote);
            // The vendor's ShowGetQuote setting disables secondary leads only when its value is
            // exactly "0"; any other value leaves them allowed.
            if (vp.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
            {
                showGetQuoteEnabled = false;
            }

            ProductVendor productVendor = _productService.GetProductVendor(productId, vendorId);
            if (productVendor != null)
            {
                // Secondary leads need both the product-vendor flag and the vendor-level setting
                // to be true.
                _secondaryLeadEnabled = productVendor.ShowGetQuote & showGetQuoteEnabled;
            }

            CategoryParameter clickThroughParam = _categoryService.GetCategoryParameter(categoryId, ParameterType.IsDirectClickThrough);
            if (clickThroughParam != null && !string.IsNullOrEmpty(clickThroughParam.ParameterValue))
            {
                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException for other non-empty text.
                _directClickThrough = Convert.ToBoolean(clickThroughParam.ParameterValue, CultureInfo.InvariantCulture);
            }
        }

        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId, int categoryId)
        {
            // Each hierarchy level is keyed by its content type, so the lead service receives the
            // product, manufacturer, category and site ids together and picks the default action
            // for the current location.
            Dictionary<WebContentType, int> hierarchySettingValues = new Dictionary<WebContentType, int>();
            hierarchySettingValues.Add(WebContentType.Product, productId);
            hierarchySettingValues.Add(WebContentType.Manufacturer, manufacturerId);
            hierarchySettingValues.Add(WebContentType.Category, categoryId);
            hierarchySettingValues.Add(WebContentType.Site, SiteId);

            ActionInformation actionInfo = _leadService.GetDefaultActionInformation(hierarchySettingValues, SiteContext.Current.CurrentUser.Location, productId);

            return actionInfo;
        }

        private string GetDirectClickThroughCaption()
        {
            // "Product Info" is used unless the site sets a non-empty
            // GroupedProductsClickThroughCaption.
            string caption = "Product Info";
            SiteParameter ct = _siteService.GetSiteParameter(SiteId, ParameterType.GroupedProductsClickThroughCaption);
            if (ct != null && !string.IsNullOrEmpty(ct.ParameterValue))
            {
                caption = ct.ParameterValue;
            }

            return caption;
        }

        private void RenderLeadButton(
            HtmlTextWriter htmlWriter,
            Product product,
            int vendorId, string leadType,
            string cssClass,
            int categoryId)
        {
            string buttonUrl = string.Empty;
            string buttonCaption = string.Empty;
            string websiteUrl = string.Empty;

            // The website URL is looked up only for direct click-through categories, so normal
            // lead buttons cost no extra URL query.
            if (_directClickThrough)
            {
                websiteUrl = _urlService.GetProductWebsiteUrl(product.Id, vendorId, SiteContext.Current.CurrentUser.Location);
            }

            // Direct click-through replaces the lead form with the product website only when that
            // URL is non-empty; the class gains " leadClickThrough", so "button primary" becomes
            // "button primary leadClickThrough".
            if (_directClickThrough && !string.IsNullOrEmpty(websiteUrl))
            {
                buttonUrl = websiteUrl;
                buttonCaption = GetDirectClickThroughCaption();
                cssClass += " leadClickThrough";
            }
            else
            {
                // Without a direct click-through the button points at the lead form URL for this
                // site, lead type, product, category and vendor.
                buttonUrl = UrlBuilder.GetLeadFormUrl(
                                SiteContext.Current.Site.Id,
                                leadType,
                                product.Id.ToString(CultureInfo.InvariantCulture),
                                categoryId,
                                vendorId,
                                string.Empty);

                // The caption follows the lead type: primary uses the category-then-site caption
                // chain, anything else uses the site's secondary caption.
                if (leadType == "PrimaryLeadForm")
                    buttonCaption = GetPrimaryLeadCaption(categoryId);
                else
                    buttonCaption = GetSecondaryLeadCaption();
            }

            RenderLink(htmlWriter, buttonCaption, buttonUrl, cssClass, string.Empty, false, true);
        }

        private void RenderLeadLink(
            HtmlTextWriter htmlWriter,
            int vendorId,
            Action action,
            int categoryId,
            int productId)
        {
            string linkUrl = string.Empty;
            string displayText = string.Empty;
            StringBuilder sb = new StringBuilder();

            // The class joins "button" with the action name, so an action named "X" gives the
            // class "button X".
            sb.Append("button " + action.Name);

            linkUrl = UrlBuilder.GetLeadFormUrl(
                      SiteId,
                      action.Name,
                      productId.ToString(CultureInfo.InvariantCulture),
                      categoryId,
                      vendorId,
                      2,
                      string.Empty);
            // The action title is used both as the link text and as its title attribute.
            displayText = action.Title;

            RenderLink(htmlWriter, displayText, string.Empty, displayText, linkUrl, sb.ToString());
        }

        private string GetSecondaryLeadCaption()
        {
            // "Get Quote" is used unless the site sets a non-empty SecondaryLeadCaption.
            string caption = "Get Quote";
            SiteParameter secondaryLeadCaption = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SecondaryLeadCaption);
            if (secondaryLeadCaption != null && !string.IsNullOrEmpty(secondaryLeadCaption.ParameterValue))
            {
                caption = secondaryLeadCaption.ParameterValue;
            }

            return caption;
        }

        private string GetPrimaryLeadCaption(int categoryId)
        {
            SiteParameter primaryLeadCaption = null;
            string caption = "Request Quote";

            // The caption is chosen in order: the category's PrimaryLeadCaption, then the site's,
            // then the default "Request Quote"; the site is queried only when the category value
            // is missing or empty.
            CategoryParameter pcc = _categoryService.GetCategoryParameter(categoryId, ParameterType.PrimaryLeadCaption);
            if (pcc != null && !string.IsNullOrEmpty(pcc.ParameterValue))
            {
                caption = pcc.ParameterValue;
            }
            else
            {
                primaryLeadCaption = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.PrimaryLeadCaption);
                if (primaryLeadCaption != null && !string.IsNullOrEmpty(primaryLeadCaption.ParameterValue))
                {
                    caption = primaryLeadCaption.ParameterValue;
                }
            }

            return caption;
        }

        private void AddStartupScripts()
        {
            string trackingCode = clickThroughTracking.GetTrackingCode();
            // Nothing is registered when no click-through link was tracked during this render.
            if (!string.IsNullOrEmpty(trackingCode))
            {
                // Register start-up script that call clickthrough function
                string key = "GroupedProduct";
                // PageScripts is shared by the page, so only the first instance that registers
                // this key adds its script; a later instance with the same key adds none of its
                // tracking code.
                if (!SiteContext.Current.PageScripts.ContainsKey(key))
                {
                    // On document ready the clickThroughTrack jQuery plugin is applied to elements
                    // with class "groupedProducts", followed by the tracking code collected during
                    // rendering.
                    string script = "$(document).ready(function() {$(\".groupedProducts\").clickThroughTrack({});});" + trackingCode;
                    SiteContext.Current.PageScripts.Add(key, script);
                }
            }
        }

        private void RenderSpecification(HtmlTextWriter htmlWriter, SpecificationType specType, Product product)
        {
            // One specification lookup runs per product per column, so a table of 10 products and
            // 4 specification columns makes 40 calls.
            Specification spec = _productService.GetSpecification(WebContentType.Product, product.Id, specType.Id);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specType");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            if (spec != null && !string.IsNullOrEmpty(spec.SpecificationValue))
            {
                // Real specification values are HTML-encoded, while the blank-value text from the
                // site parameter is written raw and may contain markup.
                htmlWriter.WriteEncodedText(spec.SpecificationValue);
            }
            else if (!string.IsNullOrEmpty(BlankSpecificationText))
            {
                htmlWriter.Write(BlankSpecificationText);
            }
            else
            {
                htmlWriter.Write("Inquire");
            }
            htmlWriter.RenderEndTag(); // </td>
        }

        private void RenderPrice(HtmlTextWriter htmlWriter, Product product, Category category)
        {
            // Pricing uses the first vendor-information entry for the product and, in it, the
            // first vendor marked as manufacturer; with no manufacturer the price area is left
            // empty.
            ProductVendorInformation manufacturer = _productService.GetProductVendorsInformation(product.Id.ToString(CultureInfo.InvariantCulture), SiteContext.Current.CurrentUser.Location).FirstOrDefault().VendorInformation.FirstOrDefault(p => p.ProductVendor.IsManufacturer);
            if (manufacturer == null)
                return;
            ParameterManager parameterManager = new ParameterManager(SiteId, category.Id, product.Id.ToString(CultureInfo.InvariantCulture), manufacturer.Vendor.Id.ToString(CultureInfo.InvariantCulture));
            // A price is shown only when the hierarchical ProductDisplayPricing status resolves to
            // Enable and the manufacturer has at least one price entry, of which only the first is
            // used.
            if (parameterManager.GetHierarchicalProductDisplayStatusParameter(product.Id, manufacturer.Vendor.Id, ParameterType.ProductDisplayPricing) == DisplayStatus.Enable &&
                manufacturer.PriceInformations.Count > 0)
            {
                bool showPrice = true;
                // The comparison with bool.TrueString is an exact string match, so only the value
                // "True" limits prices to signed-in users.
                if (parameterManager.GetSiteParameter(ParameterType.GroupedProductsShowPriceOnlyToRegisteredUsers) == bool.TrueString
                    && !SiteContext.Current.CurrentUser.Authenticated)
                {
                    showPrice = false;
                }
                RenderPrice(htmlWriter, manufacturer.PriceInformations[0], showPrice);
            }
        }

        private void RenderPrice(HtmlTextWriter htmlWriter, ProductVendorPriceInformation priceInformation, bool showPrice)
        {
            // For anonymous users on a site that hides prices, a "Pricing Info" link to "#" with
            // class "loginlink" and title "Sign In to see prices" is shown instead of the price.
            if (!showPrice)
            {
                RenderLink(htmlWriter, "Pricing Info", string.Empty, "Sign In to see prices", "#", "loginlink");
                return;
            }

            string symbol = string.Empty;
            string cultureName = string.Empty;
            // Both the currency symbol and the number format come from the current user's country;
            // with no country the symbol is empty and the culture name stays empty.
            Country country = SiteContext.Current.CurrentUser.Country;

            if (country != null)
            {
                symbol = _locationService.GetCurrencySymbol(priceInformation.Price.CurrencyId, country.Id);

                if (!string.IsNullOrEmpty(country.CultureName))
                    cultureName = country.CultureName;
            }

            CultureInfo cultureInfo = null;

            // catch exception thrown when culture name is invalid.
            try
            {
                // An empty culture name gives the invariant culture without an exception, so the
                // catch only handles names that are set but not recognized.
                cultureInfo = new CultureInfo(cultureName);
            }
            catch (ArgumentException)
            {
                cultureInfo = new CultureInfo(string.Empty);
            }
            // The symbol from the location service replaces the culture's own symbol; for example
            // 1234.5 with culture en-US and symbol "$" prints "$1,234.50", and with no country it
            // prints "1,234.50".
            cultureInfo.NumberFormat.CurrencySymbol = symbol;
            htmlWriter.Write(string.Format(cultureInfo, "{0:c}", priceInformation.Price.Price));
        }
    }
}
