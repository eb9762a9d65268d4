/*
 * Builds the page shown after a lead form is submitted, and every branch is driven by query-string
 * values. During init it works out the requested content type from ctid and loads the category, or
 * the model and its category, which also set the page title. It then reads "s" to choose between
 * the success markup and a fixed failure message, both placed in phThankYou. The success path
 * renders one list item per lead in a way that depends on the content type. Products gathered from
 * product and model leads have their associated documents rendered into phAssociatedDocuments.
 * Along the way it fills one shared WebAnalytics instance, which hosting code reads through
 * GetWebAnalytics, and GetBreadcrumb builds a breadcrumb from the category loaded during init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Specification;
using VerticalPlatform.Core.Extensions;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using ObmeMex.BreadCrumb;
using ObmeMex.Controls;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.LeadForm
{
    /// <summary>
    /// Serves breadcrumb and analytics data through the two provider interfaces; both read state
    /// that OnInit stores, so their results reflect what init found in the query string.
    /// </summary>
    public class LeadFormThankYou : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider
    {
        #region Variables
        /// <summary>
        /// Each control instance creates its own service objects through ServiceFactory when it is
        /// constructed.
        /// </summary>
        private readonly LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// Cache of product id to matrix position; ProductMatrixPosition fills it from the "ppim"
        /// query value on first use.
        /// </summary>
        private readonly Dictionary<int, int> _matrixPosition = new Dictionary<int, int>();

        private readonly WebAnalytics _webAnalytics = new WebAnalytics();
        private readonly Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Set in OnInit either from catid or from the first category of the model's product; it is
        /// read for the page title, the analytics category fields and the breadcrumb title.
        /// </summary>
        private Category _category = null;
        /// <summary>
        /// Only loaded for Model requests; ModelThankYouPageDesign reads _model.ProductId, so it
        /// expects OnInit to have loaded a model from cid.
        /// </summary>
        private Model _model = null;
        /// <summary>
        /// Nullable so that ctid is parsed once and the result is reused by every later access to
        /// LeadRequestContentType.
        /// </summary>
        private ContentType? _leadRequestContentType = null;
        /// <summary>
        /// Becomes true only in SetSuccessfullMessage, when lids or fid is missing.
        /// </summary>
        private bool _isEmpty;

        protected PlaceHolder phThankYou;
        protected PlaceHolder phAssociatedDocuments;

        private ContentType LeadRequestContentType
        {
            get
            {
                // On first access the type defaults to Product, and any integer ctid is cast as
                // is. For example, a missing ctid or ctid=abc gives Product, while ctid=5 gives
                // (ContentType)5 even if no member has that value.
                if (_leadRequestContentType.HasValue == false)
                {
                    _leadRequestContentType = ContentType.Product;
                    String queryStringCT = Request.QueryString["ctid"];
                    int leadContentType;
                    if (!string.IsNullOrEmpty(queryStringCT) && int.TryParse(queryStringCT, out leadContentType))
                    {
                        _leadRequestContentType = (ContentType)leadContentType;
                    }
                }

                return _leadRequestContentType.Value;
            }
        }

        public Dictionary<int, int> ProductMatrixPosition
        {
            get
            {
                // An empty dictionary means not parsed yet. If "ppim" is absent or holds no valid
                // pair, it is parsed again on the next access.
                if (_matrixPosition.Count == 0)
                {
                    if (Request.QueryString["ppim"] != null)
                    {
                        // Expects comma-separated "productId_position" pairs: "12_3,45_1" gives
                        // {12:3, 45:1}. Pairs such as "12" or "a_1" are skipped, and a repeated
                        // product id makes Dictionary.Add throw.
                        var positions = Request.QueryString["ppim"].Split(',');
                        foreach (var pair in positions)
                        {
                            var ids = pair.Split('_');
                            int productId, position;
                            if (ids.Length == 2 && int.TryParse(ids[0], out productId)
                                && int.TryParse(ids[1], out position))
                            {
                                _matrixPosition.Add(productId, position);
                            }
                        }
                    }
                }

                return _matrixPosition;
            }
        }

        /// <summary>
        /// The host reads this to tell whether the control rendered anything for the success path.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the OnInit event.
        /// </summary>
        /// <param name="e">Event arguments needed when handling an event.</param>
        protected override void OnInit(EventArgs e)
        {
            // Times the whole init so that LogTime can record the elapsed milliseconds under the
            // label "Init".
            Stopwatch timeLog = new Stopwatch();
            timeLog.Start();

            base.OnInit(e);
            // Category and Product requests both take their category from catid; only Product
            // requests also publish the ids of the lead contents.
            if (LeadRequestContentType == ContentType.Category
            || LeadRequestContentType == ContentType.Product)
            {
                if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
                {
                    // An empty catid is skipped by the check above, but a non-numeric one makes
                    // Convert.ToInt32 throw a FormatException. An unknown id leaves _category null
                    // and the title unchanged.
                    _category = _categoryService.GetById(Convert.ToInt32(Request.QueryString["catid"], CultureInfo.InvariantCulture));
                    if (_category != null)
                    {
                        this.Title = _category.Name;
                        SiteContext.Current.CurrentPage.Title = _category.Name;
                    }
                }

                if (!string.IsNullOrEmpty(Request.QueryString["lids"]))
                {
                    if (LeadRequestContentType == ContentType.Product)
                    {
                        // Resolves the comma-separated lead ids and stores the ContentId of each
                        // lead as a comma-separated list on the site context.
                        LeadCollection leads = _leadService.GetLeads(Request.QueryString["lids"]);
                        SiteContext.Current.ProductIdList = StringHelper.GetCommaSeparatedString(leads, x => x.ContentId);
                    }
                }
            }
            else if (LeadRequestContentType == ContentType.Model)
            {
                if (!string.IsNullOrEmpty(Request.QueryString["cid"]))
                {
                    // cid is the model id; the category is then the first one returned for the
                    // model's product, or null when the product has none.
                    _model = _productService.GetModel(Convert.ToInt32(Request.QueryString["cid"], CultureInfo.InvariantCulture));
                    if (_model != null)
                    {
                        _category = _categoryService.GetCategoriesByProductId(_model.ProductId).FirstOrDefault();
                        if (_category != null)
                        {
                            this.Title = _category.Name;
                            SiteContext.Current.CurrentPage.Title = _category.Name;
                        }
                    }
                }
            }

            // Convert.ToInt32 returns 0 for a missing "s", so an absent flag renders the failure
            // message. A non-numeric value throws instead.
            if (Convert.ToInt32(Request.QueryString["s"], CultureInfo.InvariantCulture) > 0)
            {
                SetSuccessfullMessage();
            }
            else
            {
                SetFailureMessage();
            }

            // Must run after the category is loaded above, because it copies _category into the
            // analytics object.
            SetWebAnalytics();

            timeLog.Stop();
            LogTime((int)timeLog.ElapsedMilliseconds, "Init", null);
        }

        /// <summary>
        /// Get Product URL
        /// </summary>
        /// <param name="productId">Product Id</param>
        /// <returns>Action URL</returns>
        private static string GetProductUrl(int productId)
        {
            // The three URL helpers differ only in content type, and each one builds its link for
            // the current site.
            return UrlProvider.GenerateNavigateUrl(ContentType.Product, productId, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Get Vendor URL
        /// </summary>
        /// <param name="vendorId">Vendor Id</param>
        /// <returns>Action URL</returns>
        private static string GetVendorUrl(int vendorId)
        {
            return UrlProvider.GenerateNavigateUrl(ContentType.Vendor, vendorId, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Get Category URL
        /// </summary>
        /// <param name="categoryId">Category Id</param>
        /// <returns>Action URL</returns>
        private static string GetCategoryUrl(int categoryId)
        {
            return UrlProvider.GenerateNavigateUrl(ContentType.Category, categoryId, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Set successfull message
        /// </summary>
        private void SetSuccessfullMessage()
        {
            // Both lids and fid are required; without them nothing is rendered and the control
            // reports itself as empty.
            var leadIds = Request.QueryString["lids"];
            var formId = Request.QueryString["fid"];

            if (!string.IsNullOrEmpty(leadIds) && !string.IsNullOrEmpty(formId))
            {
                // A non-numeric fid throws. An unknown form renders nothing, but the lead ids are
                // still stored on the analytics object below.
                var form = _leadService.GetLeadForm(Convert.ToInt32(formId, CultureInfo.InvariantCulture));
                if (form != null)
                {
                    if (LeadRequestContentType == ContentType.Product
                        || LeadRequestContentType == ContentType.Category)
                    {
                        ProductCollection products = RenderLeadMessage(form, leadIds);
                        RenderAssociatedDocuments(products);
                    }
                    else if (LeadRequestContentType == ContentType.Model)
                    {
                        ModelThankYouPageDesign(form, leadIds);
                    }
                    else if (LeadRequestContentType == ContentType.Vendor)
                    {
                        Vendor vendor = null;
                        // For vendor leads, each lead's vendor is looked up, and analytics are
                        // recorded only when that vendor has a dummy product. The listing is built
                        // afterwards by SuccessfullMessageForVendor, which reads the leads again.
                        foreach (var id in leadIds.Split(",".ToCharArray()))
                        {
                            Lead lead = _leadService.GetLead(Convert.ToInt32(id, CultureInfo.InvariantCulture));
                            vendor = _productService.GetVendor(lead.VendorId);
                            Product product = _productService.GetDummyProductForVendor(vendor.Id);
                            if (product != null)
                            {
                                SetWebAnalytics(product, vendor, lead);
                            }
                        }
                        phThankYou.Controls.Add(new LiteralControl(SuccessfullMessageForVendor(form, leadIds)));

                    }
                }

                // The raw comma-separated lids string is passed on unchanged as the analytics lead
                // id.
                _webAnalytics.LeadId = leadIds;
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Render Lead Message
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="leadIds">The lead ds.</param>
        /// <returns>Product collection</returns>
        private ProductCollection RenderLeadMessage(VerticalPlatform.Core.Data.Entities.LeadForm form, string leadIds)
        {
            // Builds the whole success block into a string and adds it to phThankYou as one
            // literal. It returns the products of product leads so the caller can render their
            // documents.
            ProductCollection productCollection = new ProductCollection();
            var writer = new System.IO.StringWriter(CultureInfo.CurrentCulture);
            var htmlTextWriter = new HtmlTextWriter(writer);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.Write(form.ThankMsg);
            htmlTextWriter.RenderEndTag();
            // HtmlTextWriter applies AddAttribute to the next tag it begins. The outer div here
            // therefore has no class, and "itemList" lands on the inner div begun two lines below.
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "itemList");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            var lIds = leadIds.Split(',');

            // First pass: collect the vendor of every lead so that the second pass can tell
            // whether a vendor's parent also received a lead in this submission.
            IList<int> vendorIds = new List<int>();
            foreach (var lId in lIds)
            {
                var lead = _leadService.GetLead(int.Parse(lId, CultureInfo.InvariantCulture));
                vendorIds.Add(lead.VendorId);
            }

            foreach (var id in lIds)
            {
                var lead = _leadService.GetLead(int.Parse(id, CultureInfo.InvariantCulture));
                var vendor = _productService.GetVendor(lead.VendorId);
                bool isParentVendorAvailableForLead = true;
                // A category lead is skipped when its vendor's parent is among the lead vendors.
                // For example, leads to vendor 7 (parent 3) and vendor 3 produce an item only for
                // vendor 3's lead. Product leads are never skipped this way.
                if (vendor.ParentVendorId.HasValue 
                    && lead.ContentType==ContentType.Category)
                {
                    if (vendorIds.Contains(vendor.ParentVendorId.Value))
                    {
                        isParentVendorAvailableForLead = false;
                    }
                }

                if (isParentVendorAvailableForLead)
                {
                    // From here on the parent vendor replaces the lead's vendor, both in the
                    // displayed name and in the vendor passed to analytics.
                    if (vendor.ParentVendorId.HasValue)
                    {
                        vendor = _productService.GetVendor(vendor.ParentVendorId.Value);
                    }

                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "module");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dl);

                    Product product = null;
                    // Product leads render a linked product name and add the product to the
                    // returned collection, which drives the associated documents.
                    if (lead.ContentType == ContentType.Product)
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dt);
                        product = _productService.GetProduct(lead.ContentId);
                        productCollection.Add(product);

                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, product.Name);
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, GetProductUrl(product.Id));
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlTextWriter.Write(product.Name);
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();

                        //Omniture event should be triggered only if Vendor is Manufacturer
                        if (_productService.GetProductVendor(lead.ContentId, lead.VendorId).IsManufacturer)
                        {
                            SetWebAnalytics(product, vendor, lead);
                        }
                    }
                    else if (lead.ContentType == ContentType.Category)
                    {
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dt);
                        var cat = _categoryService.GetById(lead.ContentId);
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, cat.Name);
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, GetCategoryUrl(cat.Id));
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlTextWriter.Write(cat.Name);
                        htmlTextWriter.RenderEndTag();
                        htmlTextWriter.RenderEndTag();
                    }

                    // The vendor line shows the name followed directly by the product catalog
                    // number in parentheses, with no space, such as "VendorName(123)"; category
                    // leads show the name only.
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dd);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlTextWriter.Write(vendor.Name);
                    if (product != null && string.IsNullOrEmpty(product.CatalogNumber) == false)
                    {
                        htmlTextWriter.Write("("+product.CatalogNumber+ ")");
                    }
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                }
            }

            // Closes the ul, the inner itemList div and the outer div, in the order they were
            // opened.
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();

            phThankYou.Controls.Add(new LiteralControl(writer.ToString()));
            htmlTextWriter.Dispose();
            writer.Dispose();
            return productCollection;
        }

        /// <summary>
        /// Renders one list item per lead, and every item shows the same model's product. With two
        /// lead ids the product is added twice, so RenderAssociatedDocuments loads a documents
        /// control for it once per lead.
        /// </summary>
        private void ModelThankYouPageDesign(VerticalPlatform.Core.Data.Entities.LeadForm leadForm, string leadIds)
        {
            var writer = new System.Text.StringBuilder();
            writer.Append("<div>");
            writer.Append(leadForm.ThankMsg);
            writer.Append("</div>");
            writer.Append("<div>");
            writer.Append("<div class=\"itemList\">");
            writer.Append("<ul>");
            var productCollection = new ProductCollection();

            foreach (var id in leadIds.Split(",".ToCharArray()))
            {
                Lead lead = _leadService.GetLead(int.Parse(id, CultureInfo.InvariantCulture));
                var product = _productService.GetProduct(_model.ProductId);
                productCollection.Add(product);

                var vendor = _productService.GetVendor(lead.VendorId);
                var productVendor = _productService.GetProductVendor(_model.ProductId, lead.VendorId);

                // GetProductVendor may return null when the lead's vendor does not sell the
                // product; product analytics are recorded only for a manufacturer.
                if (productVendor != null && productVendor.IsManufacturer)
                {
                    SetWebAnalytics(product, vendor, lead);
                }

                // The model is added to the analytics once per lead, so it appears once for each
                // lead id.
                SetWebAnalytics(_model);

                writer.Append("<li class=\"module\">");
                writer.Append("<dl>");
                writer.Append("<dt>");
                if (product != null)
                {
                    // The link text and title combine the product name with the model's catalog
                    // number, for example "Name - 123".
                    writer.Append("<a href=\"" + GetProductUrl(product.Id) + "\" title=\"" + product.Name + " - " + _model.CatalogNumber + " \">" + product.Name + " - " + _model.CatalogNumber + "</a>");
                }
                writer.Append("</dt>");
                writer.Append("<dd class=\"vendor\">");
                if (vendor != null)
                {
                    writer.Append("<strong>" + vendor.Name + "</strong>");
                    if (!string.IsNullOrEmpty(product.CatalogNumber))
                    {
                        writer.Append("(" + product.CatalogNumber + ")");
                    }
                }
                writer.Append("</dd>");
                writer.Append("</dl>");
                writer.Append("</li>");
            }

            writer.Append("</ul>");
            writer.Append("</div>");
            writer.Append("</div>");
            phThankYou.Controls.Add(new LiteralControl(writer.ToString()));

            RenderAssociatedDocuments(productCollection);
        }

        /// <summary>
        /// Support legacy WebAnalytics rendering
        /// </summary>
        /// <param name="model"></param>
        private void SetWebAnalytics(Model model)
        {
            // A null model is ignored, so only loaded models reach the analytics list.
            if (model != null)
            {
                _webAnalytics.Models.Add(model);
            }
        }

        /// <summary>
        /// Returns the vendor success markup in the same outer structure as RenderLeadMessage. Each
        /// item holds only a dt that links to the lead's vendor page but shows the parent vendor's
        /// name.
        /// </summary>
        private string SuccessfullMessageForVendor(VerticalPlatform.Core.Data.Entities.LeadForm leadForm, string leadIds)
        {
            var writer = new System.IO.StringWriter(CultureInfo.CurrentCulture);
            var htmlTextWriter = new HtmlTextWriter(writer);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.Write(leadForm.ThankMsg);
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "itemList");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (var id in leadIds.Split(",".ToCharArray()))
            {
                Lead lead = _leadService.GetLead(int.Parse(id, CultureInfo.InvariantCulture));

                var vendor = _productService.GetVendor(lead.VendorId);
                Vendor parentVendor;
                // Falls back to the vendor itself when it has no parent or the parent lookup
                // returns null. For example, vendor 7 with parent 3 links to vendor 7 but shows
                // vendor 3's name.
                if (vendor.ParentVendorId.HasValue)
                {
                     parentVendor = _productService.GetVendor(vendor.ParentVendorId.Value);
                    if (parentVendor == null)
                    {
                        parentVendor = vendor;
                    }
                }
                else
                {
                    parentVendor = vendor;
                }


                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "module");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dl);

                #region Vendor
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Dt);
                
                if (vendor != null)
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, GetVendorUrl(vendor.Id));
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, parentVendor.Name);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlTextWriter.Write(parentVendor.Name);
                    htmlTextWriter.RenderEndTag();
                }

                htmlTextWriter.RenderEndTag();
                #endregion



                // Closes the dl and the li of this lead.
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
            }
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();

            // The string is read before the writers are disposed.
            var retVal = writer.ToString();
            htmlTextWriter.Dispose();
            writer.Dispose();
            return retVal;
        }

        /// <summary>
        /// Set fail message.
        /// </summary>
        private void SetFailureMessage()
        {
            // The same fixed text is shown whenever "s" is missing, zero or negative.
            phThankYou.Controls.Add(new LiteralControl("Information submission failed!<br />Please try again later."));
        }

        /// <summary>
        /// Populats the webanalytics with the needed information.
        /// </summary>
        /// <param name="product">The lead associated product details.</param>
        /// <param name="vendor">The vendor the lead submitted to.</param>
        /// <param name="lead">The lead being submitted.</param>
        private void SetWebAnalytics(Product product, Vendor vendor, Lead lead)
        {
            // Each call adds the product, so repeated calls add it again. A matrix position is
            // recorded only when "ppim" held one for this product.
            _webAnalytics.Products.Add(product);
            if (ProductMatrixPosition.ContainsKey(product.Id))
            {
                _webAnalytics.MatrixPosition.Add(product.Id, ProductMatrixPosition[product.Id]);
            }

            if (vendor != null)
            {
                // The vendor and the lead origin are keyed by product id, and a missing origin is
                // simply left out.
                _webAnalytics.Vendors.Add(product.Id, vendor);
            }

            if (lead != null)
            {
                if (lead.Origin.HasValue)
                {
                    _webAnalytics.LeadOrigins.Add(product.Id, lead.Origin.Value);
                }
            }

            //Action tracking
            string actionId = Request.QueryString["ltid"];
            // The action is looked up from ltid on every call. Each call assigns the same action,
            // so the last lookup is the one kept.
            int actionIdInt = 0;
            if (!string.IsNullOrEmpty(actionId) && int.TryParse(actionId, out actionIdInt))
            {
                var action = _leadService.GetAction(actionIdInt);
                _webAnalytics.Action = action;
            }
        }

        /// <summary>
        /// Sets the category details and the analytics events derived from the request.
        /// </summary>
        private void SetWebAnalytics()
        {
            if (_category != null)
            {
                // The category id is written with the invariant culture, and the name passes
                // through the analytics formatter before it is stored.
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            // The event names depend only on whether certain query keys are present and non-empty;
            // their values are never parsed.
            if (string.IsNullOrEmpty(Request.QueryString["lset"]))
            {
                _webAnalytics.Events.Add("event8");
                _webAnalytics.Events.Add("event9");
            }

            // Either tnur or alsp adds the same event, and it is added once even when both are
            // present.
            if (!string.IsNullOrEmpty(Request.QueryString["tnur"]) || !string.IsNullOrEmpty(Request.QueryString["alsp"]))
            {
                _webAnalytics.Events.Add("event2");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["stn"]))
            {
                _webAnalytics.Events.Add("event3");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["sto"]))
            {
                _webAnalytics.Events.Add("event4");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["alfp"]))
            {
                _webAnalytics.Events.Add("event10");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get Breadcrumb
        /// </summary>
        /// <returns>Returns Breadcrumb object</returns>
        public Breadcrumb GetBreadcrumb()
        {
            // Only Product and Model requests get a breadcrumb; Category, Vendor and other types
            // return null.
            if (LeadRequestContentType == ContentType.Product
                || LeadRequestContentType == ContentType.Model)
            {
                BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);
                breadcrumbManager.PopulateBreadcrumbItems();
                // The links come from a BreadcrumbManager built from the current request and
                // response, and they are appended to the control's own breadcrumb.
                _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());

                if (_category != null)
                {
                    _breadCrumb.CurrentPageTitle = _category.Name;
                }
                _breadCrumb.CurrentPage = "ProductDirectoryBranch";

                // The last link stays clickable and no separate current-page item is appended, so
                // the category name set above serves only as the page title.
                _breadCrumb.IsDisplayLastItemAsLink = true;
                _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

                return _breadCrumb;
            }

            return null;
        }

        /// <summary>
        /// Get WebAnalytics
        /// </summary>
        /// <returns>Returns WebAnalytics</returns>
        public WebAnalytics GetWebAnalytics()
        {
            // Always returns the same instance, so callers see every change made during init.
            return _webAnalytics;
        }

        private void RenderAssociatedDocuments(ProductCollection products)
        {
            // Creates one AssociatedDocuments control per product and keeps only those that found
            // documents.
            List<AssociatedDocuments> pus = new List<AssociatedDocuments>();

            for (int i = 0; i < products.Count; i++)
            {
                AssociatedDocuments pu = LoadControl("~/Controls/AssociatedDocuments.ascx") as AssociatedDocuments;

                if (pu != null)
                {
                    // The index-based ID, such as "doc_0" or "doc_1", keeps sibling controls
                    // distinct, even when the same product appears twice.
                    pu.ID = "doc_" + i;
                    pu.TargetContentType = ContentType.Product;
                    pu.ContentId = products[i].Id;
                    // Each control renders its documents before it is added to the page, because
                    // IsEmpty is only meaningful once rendering has run.
                    pu.RenderAssociatedDocuments();
                    if (!pu.IsEmpty)
                    {
                        pus.Add(pu);
                    }
                }
            }
            // The "White Papers" heading and its wrapper div are emitted only when at least one
            // product has documents, so an empty list adds no markup.
            if (pus.Count > 0)
            {
                phAssociatedDocuments.Controls.Add(new LiteralControl("<div class=\"whitePaperTitle\">White Papers</div>"));
                phAssociatedDocuments.Controls.Add(new LiteralControl("<div class=\"whitePaperLink\">"));

                foreach (AssociatedDocuments pu in pus)
                {
                    phAssociatedDocuments.Controls.Add(pu);
                }
                phAssociatedDocuments.Controls.Add(new LiteralControl("</div>"));
            }
        }
        #endregion
    }
}
