namespace ObmeMex.Modules.Page
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using ObmeMex.Modules.Matrix;

    /// <summary>
    /// Used to track products that are clicked from external sources
    /// This tracks and redirects to the action url
    /// </summary>
    public class ProductTracking : ModuleBase
    {
        int ProductId;
        int CategoryId;
        int VendorId;
        int ActionId;
        string CountryCode = string.Empty;
        string Source = string.Empty;
        string IpAddress = string.Empty;
        string UserAgentName = string.Empty;
        string[] UserLanguages;
        ActionContent ClickAction;
        string RedirectUrl;
        string ReferringUrl;
        string Hash;
        IProductService _productService = ServiceFactory.CreateService<ProductService>();
        ICategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// On init event
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void OnInit(EventArgs e)
        {
            // RedirectUrl starts as the home page and is replaced only when IsValidAction finds an
            // enabled action URL.
            PopulateDateFromQueryString();
            RedirectUrl = UrlBuilder.GetHomePageUrl();

            if (IsValid())
            {
                SaveExternalTrackingData();
            }

            // redirects out after saving the tracking data
            Response.Redirect(RedirectUrl);
        }

        /// <summary>
        /// Populates the required properties from the query string
        /// </summary>
        private void PopulateDateFromQueryString()
        {
            // Populte values from queeru strings
            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                // A failed parse leaves the field at 0, which IsValid rejects.
                int.TryParse(Request.QueryString["pid"], out ProductId);
            }

            if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                int.TryParse(Request.QueryString["catid"], out CategoryId);
            }

            if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
            {
                int.TryParse(Request.QueryString["vendor"], out VendorId);
            }

            if (!string.IsNullOrEmpty(Request.QueryString["ltid"]))
            {
                int.TryParse(Request.QueryString["ltid"], out ActionId);
            }

            if (!string.IsNullOrEmpty(Request.QueryString["source"]))
            {
                Source = Request.QueryString["source"];
            }

            if (!string.IsNullOrEmpty(Request.QueryString["isoc"]))
            {
                CountryCode = Request.QueryString["isoc"];
            }

            if (!string.IsNullOrEmpty(Request.QueryString["hash"]))
            {
                Hash = Request.QueryString["hash"];
            }

            // Populate value from the http request
            HttpRequest httpRequest = HttpContext.Current.Request;

            IpAddress = IPAddressHelper.GetRequestIP(httpRequest);
            UserAgentName = httpRequest.UserAgent;
            UserLanguages = httpRequest.UserLanguages;
            ReferringUrl = HttpContext.Current.Request.Headers["referer"];
        }

        /// <summary>
        /// Builds the content text that is used for hashing
        /// </summary>
        /// <returns>The the text that is validate</returns>
        private string BuildContentForHashing()
        {
            // Keys are iterated in sorted order: catid, isoc, ltid, pid, source, vendor. The
            // sender must build the same string. For example, pid=12, catid=3, vendor=7, ltid=2,
            // source=news, isoc=US gives "catid3isocUSltid2pid12sourcenewsvendor7".
            SortedDictionary<string, string> queryStringValues = new SortedDictionary<string, string>();
            // Parsed integers are hashed, not the raw query text, so "012" hashes as "12".
            queryStringValues.Add("pid", ProductId.ToString());
            queryStringValues.Add("catid", CategoryId.ToString());
            queryStringValues.Add("vendor", VendorId.ToString());
            queryStringValues.Add("ltid", ActionId.ToString());
            queryStringValues.Add("source", Source);
            queryStringValues.Add("isoc", CountryCode.ToString());
            StringBuilder result = new StringBuilder();

            foreach (KeyValuePair<string, string> queryParam in queryStringValues)
            {
                result.Append(queryParam.Key + queryParam.Value);
            }

            return result.ToString();
        }

        /// <summary>
        /// Check if all the rquired values are set and the posted hash is valid
        /// </summary>
        /// <returns>True is all the values are suitable</returns>
        private bool IsValid()
        {
            if (ProductId == 0)
            {
                return false;
            }

            if (CategoryId == 0)
            {
                return false;
            }

            if (VendorId == 0)
            {
                return false;
            }

            if (ActionId == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Source))
            {
                return false;
            }

            if (string.IsNullOrEmpty(CountryCode))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ReferringUrl))
            {
                return false;
            }

            //Check if referring url is allowed
            var ProductTrackingAllowedUrlsList = GetSettingValue("ProductTrackingAllowedUrls", string.Empty);
            // An empty ProductTrackingAllowedUrls setting rejects every request.
            if (string.IsNullOrEmpty(ProductTrackingAllowedUrlsList))
            {
                return false;
            }

            string[] allowedUrls = ProductTrackingAllowedUrlsList.Split(',');

            if (allowedUrls == null || !allowedUrls.Any())
            {
                return false;
            }

            if (Uri.TryCreate(ReferringUrl, UriKind.Absolute, out Uri requestUrl))
            {
                string domain = requestUrl.Scheme + Uri.SchemeDelimiter + requestUrl.Authority;
                if (!allowedUrls.Any(x => x.Contains(domain)))
                {
                    return false;
                }
            }

            // Short-circuiting means the product and action lookups, which set RedirectUrl and
            // ClickAction, run only after the hash matches.
            return IsHashValid() && IsValidAction();
        }

        /// <summary>
        /// Compares the posted hash with the calculated hash of posted data
        /// </summary>
        /// <returns>True if both the hashes are same</returns>
        private bool IsHashValid()
        {
            return !string.IsNullOrEmpty(Hash) && MD5HashHelper.CompareHash(Hash, BuildContentForHashing());
        }

        /// <summary>
        /// Checks if the prodcut and the category has the valid value and is enabled
        /// Gets the benefit of getting the click url if the
        /// action and category is valid for the product
        /// </summary>
        /// <returns>True if the product, category and the vendor is valid and enabled</returns>
        private bool IsValidAction()
        {
            bool result = false;

            Product product = _productService.GetProduct(ProductId);

            Vendor vendor = _productService.GetManufacturer(ProductId);

            var productCategories = _categoryService.GetProductCategoriesForProduct(ProductId);
            var selectedCategory = productCategories.Any(pc => pc.CategoryId == CategoryId);

            // The product must exist and be enabled, its manufacturer must match VendorId, and it
            // must belong to CategoryId.
            if (product != null &&
                product.Enabled &&
                vendor.Id == VendorId &&
                selectedCategory &&
                !string.IsNullOrEmpty(Source))
            {
                ActionManager actionManager = new ActionManager(ProductId.ToString(), VendorId.ToString(), CategoryId);
                ActionContentCollection actionContents = actionManager.GetActionContent(ProductId, VendorId, SiteContext.Current.CurrentUser.Location);
                // The action must be one of those offered for the user's location, be enabled, and
                // have a non-empty URL.
                ClickAction = actionContents.Where(ac => ac.ActionId == ActionId).FirstOrDefault();

                if (ClickAction != null && ClickAction.Enabled)
                {
                    ActionUrl actionUrl = actionManager.GetActionUrl(ProductId, ClickAction.ActionId);

                    if (!string.IsNullOrEmpty(actionUrl?.Url))
                    {
                        result = true;
                        RedirectUrl = actionUrl.Url;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Persists the data that need to be tracked
        /// </summary>
        private void SaveExternalTrackingData()
        {
            ProductTrackingInfo trackingData = new ProductTrackingInfo();

            trackingData.ProductId = ProductId;
            trackingData.CategoryId = CategoryId;
            trackingData.VendorId = VendorId;
            trackingData.ActionId = ActionId;
            trackingData.Enabled = true;
            trackingData.Source = Source;
            trackingData.IsoCode = CountryCode;
            trackingData.UserId = SiteContext.Current.CurrentUser.UserId;
            trackingData.IpAddress = IpAddress;
            trackingData.UserAgentName = UserAgentName;
            trackingData.UserLanguages = string.Empty;

            // For example, the languages ["en-US", "fr;q=0.5"] are stored as "en-US,fr;q=0.5". If
            // the header is absent, the value stays empty.
            if (UserLanguages?.Length > 0)
            {
                trackingData.UserLanguages = string.Join(",", UserLanguages);
            }

            trackingData.ReferringUrl = ReferringUrl;

            _productService.SaveProductTrackingInfo(trackingData);
        }
    }
}
