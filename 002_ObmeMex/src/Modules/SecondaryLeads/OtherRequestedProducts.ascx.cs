/*
 * Offers a visitor who has just sent product leads a list of other products that users who
 * requested the same items also requested, and turns the ones the visitor ticks into new product
 * leads. In OnInit the module settings are loaded, then RenderModule builds the markup.
 * GetOtherProducts takes the lead ids from the "lids" query value and asks for similar products;
 * if fewer than the limit come back, it tops the list up from the "catid" category and skips
 * products whose manufacturer is already shown. GetOtherProducts and GetLeadProducts each cache
 * their result in a field, so rendering and the click handler work on the same list within a
 * request. A submit, from the rendered button or through SubmitOtherRelatedProducts, saves the
 * leads, queues real-time delivery for vendors flagged for it, and goes to the secondary thank-you
 * page with the new lead ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Messaging.Models;
using MelraDex.Web;
using MelraDex.Web.UI;
using Action = VerticalPlatform.Core.Data.Entities.Action;

namespace ObmeMex.Modules.SecondaryLeads
{
    public class OtherItemsModel
    {
        public OtherItemsModel() { }

        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string VendorName { get; set; }
        public string LeadFormPage { get; set; }


        /// <summary>
        /// These collections have private setters, so they can only be assigned through the two Set
        /// methods below.
        /// </summary>
        public ICollection<ProductVendorComposite> ProductVendorCompositeCollection { get; private set; }
        public ICollection<OtherRequestedProductInfo> RelatedProductCollection { get; private set; }

        public void SetRelatedProductCollection(ICollection<OtherRequestedProductInfo> relatedProducts)
        {
            RelatedProductCollection = relatedProducts;
        }
        public void SetProductVendorCompositeCollection(ICollection<ProductVendorComposite> productVendorComposites)
        {
            ProductVendorCompositeCollection = productVendorComposites;
        }
    }

    /// <summary>
    /// Describes one related product; each value is set once through the constructor and is
    /// read-only after that.
    /// </summary>
    public class OtherRequestedProductInfo
    {
        public int ProductId { get; private set; }
        public string ProductName { get; private set; }
        public string ProductImage { get; private set; }
        public string ProductLink { get; private set; }

        public OtherRequestedProductInfo(int productId, string productName, string productImage, string productLink)
        {
            ProductId = productId;
            ProductName = productName;
            ProductImage = productImage;
            ProductLink = productLink;
        }
    }

    public class OtherRequestedProducts : ModuleBase
    {
        /// <summary>
        /// Separates lead ids in the "lids" query value, and product ids and lead ids in the lists
        /// built from them.
        /// </summary>
        private const char Delimeter = ',';
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private readonly LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        /// <summary>
        /// Holds null until GetLeadRequestContentType first runs; after that it holds the resolved
        /// type for the rest of the request.
        /// </summary>
        private ContentType? _leadRequestType;
        /// <summary>
        /// Set only in RenderModule's branch for no products; IsEmpty returns it.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Filled lazily by GetOtherProducts. It stays null when the visitor is not authenticated
        /// or no lead ids are given, so each call repeats those checks.
        /// </summary>
        private ProductCollection _otherProducts;
        private ProductCollection _leadProducts;
        /// <summary>
        /// When this is zero, which is also its starting value, RenderProducts shows full product
        /// names; a positive value truncates them to that length.
        /// </summary>
        private int _titleDisplayLength;
        public override bool IsEmpty
        {
            get => _isEmpty;
        }

        /// <summary>
        /// These controls come from the module's markup; all generated content is added to
        /// phProduct.
        /// </summary>
        protected HtmlGenericControl mainDiv;
        protected PlaceHolder phProduct;
        protected HyperLink lnkContinue;

        /// <summary>
        /// Try to determine what is requested in lead
        /// which is last part of request (lead) when submit primary lead form.
        /// </summary>
        /// <returns></returns>
        private ContentType GetLeadRequestContentType()
        {
            // Resolved once per request. The default is Product, and it is replaced only by a
            // "ctid" query value that parses as an int; a missing or non-numeric value leaves
            // Product.
            if (!_leadRequestType.HasValue)
            {
                _leadRequestType = ContentType.Product;
                string qContentType = HttpContext.Current.Request.QueryString["ctid"];
                if (!string.IsNullOrEmpty(qContentType) && int.TryParse(qContentType, out int contentType))
                {
                    // The cast accepts any int, and RedirectToThankyouPage writes this number back
                    // as the thank-you page's ctid parameter.
                    _leadRequestType = (ContentType)contentType;
                }
            }

            return _leadRequestType.Value;
        }

        public ProductCollection GetOtherProducts()
        {
            if (_otherProducts == null)
            {
                SecurityManager securityManager = new SecurityManager();
                // Suggestions are looked up by the current user id, so anonymous visitors get none
                // and the field stays null.
                if (securityManager.IsAuthenticated)
                {
                    string leadIds = Request.QueryString["lids"];
                    if (!string.IsNullOrEmpty(leadIds))
                    {
                        LeadService leadService = ServiceFactory.CreateService<LeadService>();
                        // Suggestions are scoped by the "PrimaryLeadForm" lead-filter action,
                        // which is also the action the new leads are saved under.
                        Action action = leadService.GetAction(SiteId, ActionType.LeadFilter, "PrimaryLeadForm");

                        //Default Limit
                        int productLimit = 10;
                        // The limit setting is read only when the enable flag is exactly "True";
                        // otherwise the limit is 10. If the setting is not numeric, TryParse sets
                        // productLimit to 0.
                        if (GetSetting("OtherRequestedProductEnableLimitation", "False") == "True")
                        {
                            int.TryParse(GetSetting("OtherRequestedProductLimit", productLimit.ToString(CultureInfo.InvariantCulture)), out productLimit);
                        }
                        // RenderModule calls this method only when "catid" is present in the
                        // query.
                        int categoryId = int.Parse(Request.QueryString["catid"], CultureInfo.InvariantCulture);
                        _otherProducts = _productService.GetSimilarProductsRequestedByOtherUsers(SiteId, securityManager.UserId, action.Id, leadIds, productLimit, categoryId);

                        // Worked example: with a limit of 10 and 6 similar products found,
                        // GetProductsFromCategory is asked to fill the remaining 4 places.
                        if (_otherProducts.Count < productLimit)
                        {
                            // If similar products are fewer than the limit, get products also requested in this category by other users.
                            GetProductsFromCategory(productLimit, action.Id, leadIds, categoryId, securityManager.UserId);
                        }
                    }
                }
            }

            return _otherProducts;
        }

        public ProductCollection GetLeadProducts()
        {
            if (_leadProducts == null)
            {
                _leadProducts = new ProductCollection();

                string leadIds = Request.QueryString["lids"];
                if (!string.IsNullOrEmpty(leadIds))
                {
                    LeadService leadService = ServiceFactory.CreateService<LeadService>();
                    // Each comma-separated entry that parses as an int is looked up. Entries that
                    // are not numbers are skipped, and only leads whose content is a product add a
                    // product to the list.
                    foreach (string leadIdValue in leadIds.Split(Delimeter))
                    {
                        int leadId = 0;
                        if (int.TryParse(leadIdValue, out leadId))
                        {
                            Lead lead = leadService.GetLead(leadId);
                            if (lead.ContentType == ContentType.Product)
                            {
                                Product product = _productService.GetProduct(lead.ContentId);
                                _leadProducts.Add(product);
                            }
                        }
                    }
                }
            }

            return _leadProducts;
        }

        /// <summary>
        /// Rendering runs in OnInit so that the dynamic checkboxes and button exist before posted
        /// values and the Click event are processed. The elapsed time of the whole step is logged.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            base.OnInit(e);
            // Settings must be loaded before RenderModule runs, because RenderProducts reads
            // _titleDisplayLength.
            LoadModuleInstanceSettings();
            RenderModule();

            stopWatch.Stop();
            LogTime((int)stopWatch.ElapsedMilliseconds, "Init", null);
        }

        /// <summary>
        /// Joins the names of the requested products for the heading; for example, products "A" and
        /// "B" give "A, B".
        /// </summary>
        string GetLeadProductNames()
        {
            StringBuilder productName = new StringBuilder();

            foreach (Product p in GetLeadProducts())
            {
                if (productName.Length > 0)
                {
                    productName.Append(", ");
                }
                productName.Append(p.Name);
            }

            return productName.ToString();
        }

        /// <summary>
        /// Joins the ids of the requested products with commas, for example "12,40", for the
        /// category lookup.
        /// </summary>
        string GetLeadProductIds()
        {
            StringBuilder productIds = new StringBuilder();

            foreach (Product p in GetLeadProducts())
            {
                if (productIds.Length > 0)
                {
                    productIds.Append(Delimeter);
                }
                productIds.Append(p.Id);
            }

            return productIds.ToString();
        }

        /// <summary>
        /// Get products also requested in this category by other users.
        /// </summary>
        /// <param name="productLimit"></param>
        /// <param name="actionId"></param>
        /// <param name="leadIds"></param>
        /// <param name="categoryId"></param>
        /// <param name="userId"></param>
        private void GetProductsFromCategory(int productLimit, int actionId, string leadIds, int categoryId, int userId)
        {
            string productIds = GetLeadProductIds();
            // Asks for five more candidates than the shortfall, because some will be dropped
            // below. Example: limit 10 with 6 products already found requests 10 - 6 + 5 = 9.
            int productLimitRandomAdd = productLimit - _otherProducts.Count + 5; // Get 5 Random Products extra
            ProductCollection categoryProducts = _productService.GetProductsByOtherUserRequestedListCategoryId(SiteId, categoryId, actionId, productIds, productLimitRandomAdd, leadIds, userId);

            //Dont show the product offered by same manufacturer
            List<int> lstManufacturerId = new List<int>();
            // Collects the manufacturer vendors of the products already in the list. Only these
            // results are checked; candidates added in the loop below do not extend the list.
            foreach (var item in _otherProducts)
            {
                var product_vendorInfoCol = _productService.GetProductVendorInformationByProductId(item.Id);
                foreach (ProductVendorInformation pinfo in product_vendorInfoCol)
                {
                    if (pinfo.ProductVendor.IsManufacturer)
                    {
                        lstManufacturerId.Add(pinfo.ProductVendor.VendorId);
                    }

                }
            }

            foreach (Product product in categoryProducts)
            {
                // A candidate is skipped if it is already in the list or if any of its
                // manufacturer vendors is in lstManufacturerId.
                Product tempProduct = _otherProducts.SingleOrDefault(p => p.Id == product.Id);
                bool IsSameManufactuere = false;

                var product_vendorInfoCol = _productService.GetProductVendorInformationByProductId(product.Id);
                foreach (ProductVendorInformation pinfo in product_vendorInfoCol)
                {
                    if (pinfo.ProductVendor.IsManufacturer && lstManufacturerId.Contains(pinfo.ProductVendor.VendorId))
                    {
                        IsSameManufactuere = true;
                    }
                }


                if (tempProduct == null && !IsSameManufactuere)
                {
                    _otherProducts.Add(product);
                    // Adding stops once the list reaches the limit; otherwise every eligible
                    // candidate is appended.
                    if (_otherProducts.Count == productLimit)
                    {
                        break;
                    }
                }
            }
        }

        protected void RenderModule()
        {
            ProductCollection products = new ProductCollection();
            // Without "catid" no lookup happens, and the empty collection leads to the else
            // branch.
            if (Request.QueryString["catid"] != null)
            {
                products = GetOtherProducts();
            }

            if (products != null && products.Any())
            {
                StringDictionary parameters = new StringDictionary();
                parameters.Add("s", "1");
                // The continue link goes to the secondary thank-you page with only s=1, so it
                // carries no lead ids.
                lnkContinue.NavigateUrl = UrlBuilder.GetLeadFormSecondaryThankYouPage(parameters);

                phProduct.Controls.Add(new LiteralControl("<div class=\"product_div\" >"));

                // Product names are HTML-encoded because they are written into raw literal markup.
                string sMessage = string.Concat("Users who requested information on ", HttpUtility.HtmlEncode(GetLeadProductNames()), " also requested information on:");
                phProduct.Controls.Add(new LiteralControl(string.Concat("<h3>", sMessage, "</h3>")));

                RenderProducts();

                phProduct.Controls.Add(new LiteralControl("<div class=\"information_div clearfix\" >"));
                phProduct.Controls.Add(new LiteralControl("<div class=\"info\" >"));
                phProduct.Controls.Add(new LiteralControl("Select the products you are interested in and click 'Request Information'. All information has been saved from your previous request."));
                phProduct.Controls.Add(new LiteralControl("</div>"));
                // The fixed ID keeps the button's id the same on postback, so its Click event
                // reaches lbtnRequestInfo_Click.
                LinkButton lb = new LinkButton
                {
                    ID = "lbtnRequestOther",
                    CssClass = "request_button",
                    Text = "Request Information"
                };
                lb.Click += lbtnRequestInfo_Click;
                phProduct.Controls.Add(lb);
                phProduct.Controls.Add(new LiteralControl("</div>"));
                phProduct.Controls.Add(new LiteralControl("</div>"));
            }
            else
            {
                // The continue link is hidden and the module reports itself empty through IsEmpty.
                lnkContinue.Visible = false;
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Reads the checkboxes back by the "chk_pro_" + product id pattern that RenderProducts
        /// used. It walks the cached GetOtherProducts list, so only products rendered in this
        /// request can be selected.
        /// </summary>
        protected void lbtnRequestInfo_Click(object sender, EventArgs e)
        {
            string ipAddress = IPAddressHelper.GetRequestIP(Request);
            long ipNumber = IPAddressHelper.IPAddressToNumber(ipAddress);
            Action action = _leadService.GetAction(SiteId, ActionType.LeadFilter, "PrimaryLeadForm");
            SecurityManager securityManager = new SecurityManager();
            LeadCollection leads = new LeadCollection();

            ProductCollection otherProducts = GetOtherProducts();
            foreach (Product product in otherProducts)
            {
                CheckBox chkProduct = FindControl(string.Concat("chk_pro_", product.Id.ToString(CultureInfo.InvariantCulture))) as CheckBox;
                if (chkProduct != null && chkProduct.Checked == true)
                {
                    Vendor vendor = _productService.GetManufacturer(product.Id);
                    // Each lead is filed against the product's manufacturer and records the
                    // request IP, its numeric form and the current user.
                    Lead lead = _leadService.GetProductLead(SiteId, product.Id, action.Id, ipAddress, ipNumber, securityManager.UserId, vendor.Id);
                    leads.Add(lead);
                }
            }

            if (leads.Count > 0)
            {
                _leadService.SaveLeads(leads);
                DeployRealTimeLeads(leads);
                // Passing a null redirectUrl makes RedirectToThankyouPage redirect the response
                // instead of returning the address.
                string redirectUrl = null;
                RedirectToThankyouPage(leads, action.Id, ref redirectUrl);
            }
        }

        protected void RenderProducts()
        {
            phProduct.Controls.Add(new LiteralControl("<ul id=\"ulRequestedProducts\" class=\"product_list clearfix\" >"));

            ProductCollection otherProducts = GetOtherProducts();
            foreach (Product product in otherProducts)
            {
                phProduct.Controls.Add(new LiteralControl("<li class=\"product\" >"));

                CheckBox chkProduct = new CheckBox();
                chkProduct.CssClass = "requested_product";
                // The ID ties the checkbox to the product id; lbtnRequestInfo_Click finds it again
                // by this ID.
                chkProduct.ID = string.Concat("chk_pro_", product.Id.ToString(CultureInfo.InvariantCulture));
                phProduct.Controls.Add(chkProduct);

                string testName = string.Empty;
                ThumbImagesSize imageSize;

                var vendor = _productService.GetManufacturer(product.Id);

                // Image fallback order: product image, then manufacturer image, then the site's
                // "matrixdefault" image at Lite size. The width and height come from the size that
                // belongs to the chosen source.
                if (product.HasImage)
                {
                    imageSize = _mediaService.GetDefaultImagesSizeForContentType(ContentType.Product);
                    testName = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, product.Id);
                }
                else if (vendor.HasImage)
                {
                    imageSize = _mediaService.GetDefaultImagesSizeForContentType(ContentType.Vendor);
                    testName = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, vendor.Id);
                }
                else
                {
                    imageSize = ThumbImagesSize.Lite;
                    testName = VirtualPathUtility.ToAbsolute(_mediaService.GetPublicSiteMediaContentImageAppPath(SiteContext.Current.Site.Code, "matrixdefault", ThumbImagesSize.Lite));
                }

                Size size = _mediaService.GetImageDimensions(imageSize);
                phProduct.Controls.Add(new LiteralControl("<img src=\"" + testName + "\" width=\"" + size.Width.ToString(CultureInfo.InvariantCulture)
                                                                                         + "\" height=\"" + size.Height.ToString(CultureInfo.InvariantCulture)
                                                                                         + "\" alt=\"" + HttpUtility.HtmlEncode(product.Name) + "\" />"));

                string productUrl = UrlBuilder.GetProductDetailPageUrl(product.Id, null);

                // A positive _titleDisplayLength truncates the visible link text; the alt text
                // above always uses the full name.
                if (_titleDisplayLength > 0)
                {
                    var newtitle = StringHelper.Truncate(product.Name, _titleDisplayLength);
                    phProduct.Controls.Add(new LiteralControl("<a class=\"product_link\" href=\"" + productUrl + "\">" + HttpUtility.HtmlEncode(newtitle) + "</a>"));
                }
                else
                {
                    phProduct.Controls.Add(new LiteralControl("<a class=\"product_link\" href=\"" + productUrl + "\">" + HttpUtility.HtmlEncode(product.Name) + "</a>"));
                }

                phProduct.Controls.Add(new LiteralControl("</li>"));
            }

            phProduct.Controls.Add(new LiteralControl("</ul>"));
        }

        /// <summary>
        /// Sending the Related Product Data directly from Service
        /// </summary>
        /// <param name="selectedProducts"></param>
        /// <returns></returns>
        public string SubmitOtherRelatedProducts(List<int> selectedProducts)
        {
            // Starting with an empty string rather than null makes RedirectToThankyouPage return
            // the address here instead of redirecting. An empty selection saves nothing and
            // returns "".
            string redirectUrl = "";
            HttpRequest request = HttpContext.Current.Request;
            string ipAddress = IPAddressHelper.GetRequestIP(request);
            long ipNumber = IPAddressHelper.IPAddressToNumber(ipAddress);
            Action action = _leadService.GetAction(SiteId, ActionType.LeadFilter, "PrimaryLeadForm");
            SecurityManager securityManager = new SecurityManager();
            LeadCollection leads = new LeadCollection();

            foreach (int productId in selectedProducts)
            {
                Vendor vendor = _productService.GetManufacturer(productId);
                Lead lead = _leadService.GetProductLead(SiteId, productId, action.Id, ipAddress, ipNumber, securityManager.UserId, vendor.Id);
                leads.Add(lead);
            }

            if (leads.Count > 0)
            {
                _leadService.SaveLeads(leads);
                DeployRealTimeLeads(leads);
                RedirectToThankyouPage(leads, action.Id, ref redirectUrl);
            }

            return redirectUrl;
        }
        /// <summary>
        /// Builds the thank-you query with lids as the new lead ids joined by commas (leads 7 and 9
        /// give "7,9"), fid copied through when present, s=1, ctid from GetLeadRequestContentType,
        /// and ltid as the action id.
        /// </summary>
        private void RedirectToThankyouPage(LeadCollection leads, int actionId, ref string redirectUrl)
        {
            StringDictionary leadParameters = new StringDictionary();
            StringBuilder leadIds = new StringBuilder();
            foreach (Lead lead in leads)
            {
                if (leadIds.Length > 0)
                {
                    leadIds.Append(Delimeter);
                }
                leadIds.Append(lead.Id.ToString(CultureInfo.InvariantCulture));
            }
            string fid = HttpContext.Current.Request.QueryString["fid"];
            if (!string.IsNullOrEmpty(fid))
            {
                leadParameters.Add("fid", fid);
            }
            leadParameters.Add("lids", leadIds.ToString());
            leadParameters.Add("s", "1");
            leadParameters.Add("ctid", ((int)GetLeadRequestContentType()).ToString(CultureInfo.InvariantCulture));
            leadParameters.Add("ltid", actionId.ToString(CultureInfo.InvariantCulture));

            // A null redirectUrl means redirect now; any other value receives the address and the
            // caller handles navigation.
            if (redirectUrl == null)
            {
                Response.Redirect(UrlBuilder.GetLeadFormSecondaryThankYouPage(leadParameters));
            }
            else
            {
                redirectUrl = UrlBuilder.GetLeadFormSecondaryThankYouPage(leadParameters);
            }
        }

        private void LoadModuleInstanceSettings()
        {
            // The current value, 0 at first, is the default when the setting is missing; a
            // non-numeric setting also gives 0, which means no truncation.
            int.TryParse(GetSetting("OtherRequestedProductTitleDisplayLength", _titleDisplayLength.ToString(CultureInfo.InvariantCulture)), out _titleDisplayLength);
        }

        private void DeployRealTimeLeads(LeadCollection leads)
        {
            string refererUrl = SiteContext.Current.BaseUrl.ToString();
            foreach (var lead in leads)
            {
                try
                {
                    var query = _productService.GetVendorParametersByVendorId(lead.VendorId);
                    // A vendor counts as real-time only if it has an enabled IsRealTimeVendor
                    // parameter whose value is exactly "1".
                    var vendorParameter = query.Any(x => x.ParameterType == ParameterType.IsRealTimeVendor && x.Enabled && x.ParameterValue.Equals("1"));
                    if (vendorParameter)
                    {
                        RealTimeLeadApiMessage apiMessage = new RealTimeLeadApiMessage{
                            VendorId = lead.VendorId,
                            SiteId = lead.SiteId,
                            LeadId = lead.Id,
                            RefererUrl = refererUrl,
                            VendorLeadApiUrl = string.Empty,
                            VisitorKey = string.Empty,
                            VendorApiType = VendorApiType.RealTimePrimaryLead,
                        };

                        var messageService = ServiceFactory.CreateService<MessagingService>();
                        messageService.QueueRealTimeLeadDeploy(apiMessage);
                    }
                }
                catch (System.Exception exception)
                {
                    // A failure for one lead is logged and the loop goes on, so the other leads
                    // are still queued; the leads themselves are already saved.
                    Log.Error(string.Format("Error occurred proccessing Lead : {0} : {1}", lead.Id, exception.Message));
                }
            }
        }
    }
}
