/*
 * Builds the page's web-analytics script and adds it to the page as a literal control. It takes a
 * template from page or site parameters, fills its angle-bracket tags with values from the
 * request, the shared SiteContext analytics data and category, exhibition and product services,
 * then places it in the top or bottom placeholder. SetWebAnalyticsCode is the entry point: it
 * chooses the template and position and passes them to RegisterWebAnalyticsCode. That method edits
 * one StringBuilder in three passes: product-list expansion, then page-name-specific tags, then
 * common tags. Once a pass fills a tag, the tag is gone from the text, so an earlier pass decides
 * the value of any tag that several passes handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;

namespace ObmeMex
{
    /// <summary>
    /// Holds the request and the two target placeholders it was constructed with, and caches trunk
    /// and category lookups for that request's catid.
    /// </summary>
    internal class WebAnalyticsCodeBuilder
    {
        /// <summary>
        /// The tags are matched literally by StringBuilder.Replace, which compares
        /// case-sensitively. A tag gets a value only if some pass below replaces it, and any tag
        /// that no pass replaces stays in the output as written.
        /// </summary>
        private const string VendorProfileType = "<VendorProfileType>";
        /// <summary>
        /// The site-level template is a wrapper, and this key marks where the page-level code is
        /// inserted inside it.
        /// </summary>
        private const string PageVariablesKey = "<pagevariables>";
        private const string ActionIdTag = "<actionID>";
        private const string ProductIdTag = "<productID>";
        private const string LeadIdTag = "<leadID>";
        private const string CategoryIdTag = "<categoryID>";
        private const string VendorNameTag = "<vendor>";
        private const string VendorIdTag = "<vendorID>";
        private const string CategoryNameTag = "<category>";
        private const string EventsTag = "<events>";
        private const string SearchQueryTag = "<search>";
        private const string SearchNoResultsTag = "<searchNoResults>";
        /// <summary>
        /// These differ from VendorIdTag and VendorNameTag only in letter case, so with
        /// case-sensitive replacement they are separate tags, filled only on the ExhibitionVendor
        /// page.
        /// </summary>
        private const string ExhibitionVendorIdTag = "<VendorID>";
        private const string ExhibitionIdTag = "<ExhibitionID>";
        private const string ExhibitionVendorNameTag = "<Vendor>";
        private const string PageNameTag = "<pagename>";
        private const string ServerAddressTag = "<server>";
        private const string PageTitleTag = "<pagetitle>";
        private const string PageIdTag = "<pageID>";
        private const string UserIdTag = "<userID>";
        private const string UrlTag = "<URL>";
        private const string IpTag = "<IP>";
        private const string TrunkCategoryTag = "<trunk>";
        private const string ContentTypeIdTag = "<ContentTypeID>";
        private const string ContentIdTag = "<ContentID>";
        private const string ActionNameTag = "<action>";
        private const string LeadOriginTag = "<origin>";
        private const string ProductNameTag = "<product>";
        private const string FeaturedItemTag = "<featuredItem>";
        private const string MatrixPositionTag = "<matrixPosition>";
        private const string VendorGroupPositionTag = "<vendorGroupPosition>";
        private const string ModelId = "<modelID>";
        private const string MatrixCompressedTag = "<matrixCompressed>";
        private const string SearchOptionIdsTag = "<options>";
        private const string ProductSearchOptionIdsTag = "<productoptions>";
        private const string MatrixVendorPositionTag = "<matrixVendorPosition>";
        private const string NonFeaturedProductsTag = "<nonFeaturedProducts>";
        /// <summary>
        /// Appended after the previous page's name to mark featured products: FI for Rank 3 and FP
        /// for Rank 4.
        /// </summary>
        private const string FeaturedItemValue = "FI";
        private const string FeaturedPlusItemValue = "FP";

        private readonly HttpRequest _request;
        private readonly SiteService _siteService;
        private readonly PageService _pageService;
        private readonly PlaceHolder _phTop;
        private readonly PlaceHolder _phBottom;
        /// <summary>
        /// Both caches stay null until a lookup returns a category, so with a missing, non-numeric
        /// or unmatched catid the getter repeats its work on every access.
        /// </summary>
        private Category _trunk;
        private Category _category;

        /// <summary>
        /// The site and page services are created once here and reused. The placeholders are only
        /// the destinations for the finished script.
        /// </summary>
        internal WebAnalyticsCodeBuilder(HttpRequest request, PlaceHolder phTop, PlaceHolder phBottom)
        {
            _request = request;
            _siteService = ServiceFactory.CreateService<SiteService>();
            _pageService = ServiceFactory.CreateService<PageService>();
            _phTop = phTop;
            _phBottom = phBottom;
        }

        private static string GetPageId()
        {
            // Uses the current culture's default integer formatting, unlike the other IDs here,
            // which use the invariant culture.
            return SiteContext.Current.CurrentPage.PredefinedPageId.ToString();
        }

        private static string GetPageName()
        {
            // The raw page name goes through FormatWebAnalyticsVariable before it is inserted, and
            // the page title below is handled the same way.
            return WebAnalytics.FormatWebAnalyticsVariable(SiteContext.Current.CurrentPage.Name);
        }

        private static string GetPageTitle()
        {
            return WebAnalytics.FormatWebAnalyticsVariable(SiteContext.Current.CurrentPage.Title);
        }

        /// <summary>
        /// Lazily resolves the trunk category for the catid query value. For example, catid=abc
        /// fails TryParse and leaves the cache null, while catid=12 calls GetTrunkCategory(12) and
        /// caches whatever comes back if it is not null.
        /// </summary>
        private Category Trunk
        {
            get
            {
                if (_trunk == null)
                {
                    string strCatId = _request.QueryString["catid"];
                    int intCatId = 0;
                    if (!string.IsNullOrEmpty(strCatId) && int.TryParse(strCatId, out intCatId))
                    {
                        var categoryService = ServiceFactory.CreateService<CategoryService>();
                        _trunk = categoryService.GetTrunkCategory(intCatId);
                    }
                }
                return _trunk;
            }
        }

        /// <summary>
        /// Same parsing and caching as Trunk, but returns the category itself through GetById
        /// instead of its trunk. The two caches are independent, so each can trigger its own
        /// service call.
        /// </summary>
        private Category CurrentCategory
        {
            get
            {
                if (_category == null)
                {
                    string strCatId = _request.QueryString["catid"];
                    int intCatId = 0;
                    if (!string.IsNullOrEmpty(strCatId) && int.TryParse(strCatId, out intCatId))
                    {
                        var categoryService = ServiceFactory.CreateService<CategoryService>();
                        _category = categoryService.GetById(intCatId);
                    }
                }
                return _category;
            }
        }

        private string GetTrunkName()
        {
            // Reads the Trunk property twice. Once a trunk has been found, the second read comes
            // from the cache, not from another service call.
            if (Trunk != null)
            {
                return Trunk.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when catid gives no category, so a &lt;categoryID&gt; tag is
        /// replaced with nothing rather than left in place.
        /// </summary>
        private string GetCategoryId()
        {
            if (CurrentCategory != null)
            {
                return CurrentCategory.Id.ToString(CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        private static string GetUserId()
        {
            // Creates a new SecurityManager on every call, so the value matches the user at the
            // moment of replacement. The product pass depends on this to pick up a user created
            // during the same visit.
            return new SecurityManager().UserId.ToString(CultureInfo.InvariantCulture);
        }

        private string GetPageUrl()
        {
            return HttpUtility.JavaScriptStringEncode(_request.Url.Scheme + "://" + _request.Url.Host + _request.RawUrl);
        }

        internal void SetWebAnalyticsCode()
        {
            // Analytics runs only when both the configuration flag and the site parameter allow
            // it. The parameter must equal the exact string "True", so "true" or "1" turns
            // analytics off.
            SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.WebAnalyticsEnabled);
            if (Configuration.WebAnalyticsEnabled == true && siteParameter != null && siteParameter.ParameterValue == "True")
            {
                bool isPlaceAnalyticsCodeAtBottom = false;
                StringBuilder sb = new StringBuilder();

                PageParameter webAnalyticsCodeParameter = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.WebAnalyticsCode);
                PageParameter usePageParameter = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.WebAnalyticsUsePageParameter);

                // When the page opts to use its own parameter, the page code replaces the site
                // template completely, and the bottom/top choice comes from the page parameter.
                // Otherwise both the template and the position come from site parameters.
                if (usePageParameter != null && usePageParameter.ParameterValue == "True")
                {
                    // A missing page code leaves the builder empty, and the empty check below then
                    // stops registration.
                    sb.Append(webAnalyticsCodeParameter != null ? webAnalyticsCodeParameter.ParameterValue : string.Empty);
                    PageParameter pageParameter = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.WebAnalyticsBottom);
                    if (pageParameter != null && pageParameter.ParameterValue == "True")
                    {
                        isPlaceAnalyticsCodeAtBottom = true;
                    }
                }
                else
                {
                    SiteParameter webAnalyticsCodeSiteLevelParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.WebAnalyticsCode);
                    // Without a site-level template nothing is emitted on this branch, even if
                    // page code exists.
                    if (webAnalyticsCodeSiteLevelParameter != null)
                    {
                        sb.Append(webAnalyticsCodeSiteLevelParameter.ParameterValue);
                        string pageSpecificVariables = string.Empty;

                        if (webAnalyticsCodeParameter != null)
                        {
                            pageSpecificVariables = webAnalyticsCodeParameter.ParameterValue;
                        }
                        // With no page code the key is replaced by an empty string, so the wrapper
                        // is still emitted without page variables.
                        sb.Replace(PageVariablesKey, pageSpecificVariables);
                        SiteParameter placeAnalyticsCodeAtBottom = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.PlaceWebAnalyticsCodeAtBottom);

                        if (placeAnalyticsCodeAtBottom != null && placeAnalyticsCodeAtBottom.ParameterValue == "True")
                        {
                            isPlaceAnalyticsCodeAtBottom = true;
                        }
                    }

                }

                // An empty template adds no control, so neither placeholder receives an empty
                // literal.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    RegisterWebAnalyticsCode(sb.ToString(), isPlaceAnalyticsCodeAtBottom);
                }
            }
        }

        private void RegisterWebAnalyticsCode(string webAnalyticsCode, bool isPlaceAnalyticsCodeAtBottom)
        {
            // WebAnalyticsData can be null. Each pass below checks it or fetches it again, and
            // only request- and page-derived tags are filled when it is absent.
            WebAnalytics webAnalytics = SiteContext.Current.WebAnalyticsData;
            StringBuilder sb = new StringBuilder(webAnalyticsCode);

            // First we replace the product data so LeadIds can be read in the secondary thank you page
            SetProductsWebAnalyticsVariable(sb, webAnalytics, webAnalyticsCode);

            // Page Specific Web Analytics
            SetPageSpecificWebAnlayticsCode(sb, webAnalyticsCode);
            // Runs after the page-specific pass, so shared tags like <categoryID>, <events> and
            // <vendorID> keep any value that pass already set. This pass only fills what is still
            // present.
            SetCommonWebAnalyticsCode(sb, webAnalyticsCode);

            // Exactly one placeholder receives the finished script as a single LiteralControl.
            if (isPlaceAnalyticsCodeAtBottom == true)
            {
                _phBottom.Controls.Add(new LiteralControl(sb.ToString()));
            }
            else
            {
                _phTop.Controls.Add(new LiteralControl(sb.ToString()));
            }
        }

        /// <summary>
        /// Fills product, vendor and category tags from the analytics data. Each tag is replaced
        /// only when its value is non-null, or for events only when the collection has entries, so
        /// tags with no value survive for the common pass to handle. It returns the same builder it
        /// was given.
        /// </summary>
        private StringBuilder GetSecondaryThankyouWebAnalyticCode(StringBuilder sb, WebAnalytics webAnalytics)
        {
            if (webAnalytics != null)
            {
                if (webAnalytics.CategoryName != null)
                {
                    sb.Replace(CategoryNameTag, webAnalytics.CategoryName);
                }

                if (webAnalytics.Events.Count > 0)
                {
                    sb.Replace(EventsTag, BuildEventsTag(webAnalytics.Events));
                }

                if (webAnalytics.CategoryId != null)
                {
                    sb.Replace(CategoryIdTag, webAnalytics.CategoryId);
                }

                if (webAnalytics.ProductName != null)
                {
                    sb.Replace(ProductNameTag, webAnalytics.ProductName);
                }

                // The position tags are filled only when a product ID is present. Positions are
                // looked up for the first product in Products and default to "0" when there is no
                // product or no entry for it.
                if (webAnalytics.ProductId != null)
                {
                    sb.Replace(ProductIdTag, webAnalytics.ProductId);

                    Product product = null;
                    string intFeaturedProductVendorPostion = "0";
                    string intVendorPostion = "0";

                    if (webAnalytics.Products != null && webAnalytics.Products.Any())
                    {
                        product = webAnalytics.Products.FirstOrDefault();
                    }

                    if (product != null && webAnalytics.VendorGroupPosition.ContainsKey(product.Id))
                    {
                        intFeaturedProductVendorPostion = webAnalytics.VendorGroupPosition[product.Id].ToString(CultureInfo.InvariantCulture);
                    }
                    sb.Replace(VendorGroupPositionTag, intFeaturedProductVendorPostion);

                    if (product != null && webAnalytics.MatrixVendorPosition.ContainsKey(product.Id))
                    {
                        intVendorPostion = webAnalytics.MatrixVendorPosition[product.Id].ToString(CultureInfo.InvariantCulture);
                    }
                    sb.Replace(MatrixVendorPositionTag, intVendorPostion);
                }

                if (webAnalytics.VendorName != null)
                {
                    sb.Replace(VendorNameTag, webAnalytics.VendorName);
                }

                if (webAnalytics.VendorId != null)
                {
                    sb.Replace(VendorIdTag, webAnalytics.VendorId);
                }

                if (!string.IsNullOrEmpty(webAnalytics.VendorProfileType))
                {
                    sb.Replace(VendorProfileType, webAnalytics.VendorProfileType);
                }

                // Whenever analytics data exists, this tag is always replaced, with "1" for a
                // compressed matrix and "0" otherwise.
                sb.Replace(MatrixCompressedTag, webAnalytics.MatrixCompressed ? "1" : "0");
            }

            return sb;
        }

        /// <summary>
        /// Reads the search query value. &lt;search&gt; is filled only when that value is
        /// non-empty, after StringHelper.FormatUrl and JavaScript encoding. &lt;searchNoResults&gt;
        /// becomes empty when results exist and the encoded raw search term when they do not.
        /// </summary>
        private StringBuilder GetSearchWebAnalyticCode(StringBuilder sb, string webAnalyticsCode)
        {

            string search = _request.QueryString["search"];
            // Both checks look at the original template rather than the builder. A tag the product
            // pass already consumed can therefore still pass the check, and the Replace simply
            // finds nothing.
            if (webAnalyticsCode.Contains(SearchQueryTag) == true && string.IsNullOrEmpty(search) == false)
            {
                sb.Replace(SearchQueryTag, HttpUtility.JavaScriptStringEncode(StringHelper.FormatUrl(search)));
            }

            if (webAnalyticsCode.Contains(SearchNoResultsTag) == true)
            {
                if (SiteContext.Current.IsSearchResultsExist == true)
                {
                    sb.Replace(SearchNoResultsTag, string.Empty);
                }
                else
                {
                    sb.Replace(SearchNoResultsTag, HttpUtility.JavaScriptStringEncode(search));
                }
            }

            return sb;
        }

        private void SetPageSpecificWebAnlayticsCode(StringBuilder sb, string webAnalyticsCode)
        {
            WebAnalytics webAnalytics = SiteContext.Current.WebAnalyticsData;

            // The dispatch uses the exact page name. A page name not listed here gets no
            // page-specific replacement and relies entirely on the common pass.
            switch (SiteContext.Current.CurrentPage.Name)
            {
                case "ProductDirectoryBranch":
                    //<category> is generic tag in a few site, so adding a check
                    if (webAnalyticsCode.Contains(CategoryIdTag) == true)
                    {
                        sb.Replace(CategoryIdTag, GetCategoryId());
                    }
                    break;
                // The return values are ignored because each helper changes the shared builder in
                // place.
                case "VerticalMatrix":
                    GetSecondaryThankyouWebAnalyticCode(sb, webAnalytics);
                    GetSearchWebAnalyticCode(sb, webAnalyticsCode);
                    GetSearchOptionsWebAnalyticCode(sb, webAnalytics);
                    break;
                case "ProductDetail":
                case "HorizontalMatrix":
                case "LeadForm":
                case "LeadFormThankYou":
                case "VendorDetail":
                case "ServiceDetail":
                case "LeadFormSecondaryThankYou":
                    // Reassigning sb has no effect beyond this method because the helper returns
                    // the same instance. ProductDetail also receives the search-option tags below.
                    sb = GetSecondaryThankyouWebAnalyticCode(sb, webAnalytics);

                    if (SiteContext.Current.CurrentPage.Name == "ProductDetail")
                    {
                        GetSearchOptionsWebAnalyticCode(sb, webAnalytics);
                    }
                    break;
                case "SearchResults":
                    sb = GetSearchWebAnalyticCode(sb, webAnalyticsCode);
                    break;
                // Exhibition values come from the exid and exvid query values. Each one is looked
                // up only when its tag appears in the template, which avoids service calls the
                // template does not need.
                case "ExhibitionVendor":
                    if (webAnalyticsCode.Contains(ExhibitionIdTag) == true)
                    {
                        sb.Replace(ExhibitionIdTag, GetExhibitionId());
                    }
                    if (webAnalyticsCode.Contains(ExhibitionVendorIdTag) == true)
                    {
                        sb.Replace(ExhibitionVendorIdTag, GetExhibitionVendorId());
                    }
                    if (webAnalyticsCode.Contains(ExhibitionVendorNameTag) == true)
                    {
                        sb.Replace(ExhibitionVendorNameTag, WebAnalytics.FormatWebAnalyticsVariable(GetExhibitionVendorName()));
                    }
                    break;
            }
        }

        /// <summary>
        /// Page name, server, title and IP are replaced without any check on the template. All
        /// other tags here are replaced only if the original template contains them.
        /// </summary>
        private void SetCommonWebAnalyticsCode(StringBuilder sb, string webAnalyticsCode)
        {
            sb.Replace(PageNameTag, GetPageName());

            // LOCAL_ADDR is the address of the server that handled the request, not the client's
            // address. The client's IP goes into the <IP> tag.
            string server = _request.ServerVariables["LOCAL_ADDR"];
            sb.Replace(ServerAddressTag, server);
            sb.Replace(PageTitleTag, GetPageTitle());

            if (webAnalyticsCode.Contains(PageIdTag) == true)
            {
                sb.Replace(PageIdTag, GetPageId());
            }

            //<userID> is generic tag in a few site, so adding a check
            if (webAnalyticsCode.Contains(UserIdTag) == true)
            {
                sb.Replace(UserIdTag, GetUserId());
            }
            if (webAnalyticsCode.Contains(UrlTag) == true)
            {
                sb.Replace(UrlTag, GetPageUrl());
            }
            sb.Replace(IpTag, IPAddressHelper.GetRequestIP(_request));

            if (webAnalyticsCode.Contains(TrunkCategoryTag) == true)
            {
                sb.Replace(TrunkCategoryTag, WebAnalytics.FormatWebAnalyticsVariable(GetTrunkName()));
            }

            // Everything below needs the shared analytics data. Without it, these tags remain in
            // the output as written.
            WebAnalytics webAnalytics = SiteContext.Current.WebAnalyticsData;
            if (webAnalytics != null)
            {

                if (webAnalyticsCode.Contains(ContentTypeIdTag) == true)
                {
                    sb.Replace(ContentTypeIdTag, webAnalytics.ContentTypeId);
                }
                if (webAnalyticsCode.Contains(ContentIdTag) == true)
                {
                    sb.Replace(ContentIdTag, webAnalytics.ContentId);
                }
                if (webAnalyticsCode.Contains(EventsTag) == true)
                {
                    sb.Replace(EventsTag, BuildEventsTag(webAnalytics.Events));
                }
                if (webAnalyticsCode.Contains(LeadIdTag) == true)
                {
                    sb.Replace(LeadIdTag, webAnalytics.LeadId);
                }

                // The model tag takes the first model's ID and becomes empty when the Models list
                // is empty.
                string strModelId = string.Empty;
                if (webAnalyticsCode.Contains(ModelId) == true)
                {
                    if (webAnalytics.Models.Count > 0)
                    {
                        strModelId = webAnalytics.Models[0].Id.ToString(CultureInfo.InvariantCulture);
                    }
                    sb.Replace(ModelId, strModelId);
                }

                // With no action recorded, the name becomes empty and the ID becomes "0", so the
                // script never receives the raw tag.
                if (webAnalytics.Action != null)
                {
                    string action = WebAnalytics.FormatWebAnalyticsVariable(webAnalytics.Action.Name);
                    sb.Replace(ActionNameTag, action);
                    sb.Replace(ActionIdTag, webAnalytics.Action.Id.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Replace(ActionNameTag, string.Empty);
                    sb.Replace(ActionIdTag, "0");
                }

                // Vendor ID and profile type are replaced only when non-empty. Otherwise the tags
                // stay unless the page-specific pass already filled them.
                if (!string.IsNullOrEmpty(webAnalytics.VendorId))
                {
                    sb.Replace(VendorIdTag, webAnalytics.VendorId);
                }

                if (!string.IsNullOrEmpty(webAnalytics.VendorProfileType))
                {
                    sb.Replace(VendorProfileType, webAnalytics.VendorProfileType);
                }

                if (webAnalyticsCode.Contains(CategoryIdTag) == true)
                {
                    sb.Replace(CategoryIdTag, webAnalytics.CategoryId);
                }
                if (webAnalyticsCode.Contains(CategoryNameTag) == true)
                {
                    sb.Replace(CategoryNameTag, webAnalytics.CategoryName);
                }
            }
        }

        /// <summary>
        /// Turns each product-to-position entry into pageNumber-(position minus the number of
        /// Products):productId, joins them with commas and passes the result to RemoveEndingComma.
        /// For example, page 2, 3 products and entry 17-&gt;5 give "2-2:17,". Reading
        /// Products.Count means webAnalytics.Products must be set.
        /// </summary>
        private string GetNonFeaturedProductsAnalyticsInformation(Dictionary<int, int> nonFeaturedProductsList, WebAnalytics webAnalytics, int pageNumber)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int productsCount = webAnalytics.Products.Count;
            foreach (int productId in nonFeaturedProductsList.Keys)
            {
                stringBuilder.Append(pageNumber + "-" + (nonFeaturedProductsList[productId] - productsCount) + ":" + productId + ",");
            }
            return StringHelper.RemoveEndingComma(stringBuilder.ToString());

        }

        private void SetProductsWebAnalyticsVariable(StringBuilder sb, WebAnalytics webAnalytics, string webAnalyticsCode)
        {
            // Does nothing when the builder is empty or no analytics data is available. In that
            // case the <<...>> block stays in the text.
            if (string.IsNullOrEmpty(sb.ToString()) == false && webAnalytics != null)
            {
                // The greedy (.)+ runs from the first << to the last >> on one line, because '.'
                // does not match a newline. Match yields only the first such span.
                Regex r = new Regex(@"<<(.)+>>");
                Match m = r.Match(sb.ToString());

                if (m.Success == true)
                {

                    StringBuilder productsAnalytics = new StringBuilder();
                    // Removes every << and >> inside the matched span, leaving the per-product
                    // template that is copied once for each product.
                    string productCode = (m.Value.Replace("<<", string.Empty)).Replace(">>", string.Empty);

                    // Each product gets its own copy of the inner template with product-specific
                    // values filled in. The copies are joined with commas, and an empty Products
                    // list produces an empty string that erases the block.
                    foreach (Product activeProduct in webAnalytics.Products)
                    {

                        // to ensure dynamically product tag gets the updated user id and action name, copied from site
                        StringBuilder productAnalytics = new StringBuilder();
                        productAnalytics.Append(productCode);

                        //to handle user id updation if user creates a new profile on the same visit.
                        if (productCode.Contains(UserIdTag))
                        {
                            productAnalytics.Replace(UserIdTag, GetUserId());
                        }

                        if (productCode.Contains(TrunkCategoryTag))
                        {
                            productAnalytics.Replace(TrunkCategoryTag, WebAnalytics.FormatWebAnalyticsVariable(GetTrunkName()));
                        }

                        // This replaces events in the outer builder, not in the product copy.
                        if (productCode.Contains(EventsTag) == true)
                        {
                            sb.Replace(EventsTag, BuildEventsTag(webAnalytics.Events));
                        }

                        if (webAnalytics.Action != null)
                        {
                            string action = WebAnalytics.FormatWebAnalyticsVariable(webAnalytics.Action.Name);
                            productAnalytics.Replace(ActionNameTag, action);
                            productAnalytics.Replace(ActionIdTag, webAnalytics.Action.Id.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            productAnalytics.Replace(ActionNameTag, string.Empty);
                            productAnalytics.Replace(ActionIdTag, "0");
                        }

                        // Category tags in the product copy are replaced even when their values
                        // are null, which here has the effect of removing the tag.
                        productAnalytics.Replace(CategoryNameTag, webAnalytics.CategoryName);
                        productAnalytics.Replace(CategoryIdTag, webAnalytics.CategoryId);
                        productAnalytics.Replace(ProductIdTag, activeProduct.Id.ToString(CultureInfo.InvariantCulture));
                        productAnalytics.Replace(ProductNameTag, WebAnalytics.FormatWebAnalyticsVariable(activeProduct.Name));
                        string featuredItemFormatted = string.Empty;

                        // For example, with previous page "VerticalMatrix", Rank 3 gives
                        // "VerticalMatrix FI" and Rank 4 gives "VerticalMatrix FP". With no
                        // previous page the value starts with a space, and any other rank gives an
                        // empty string.
                        if (activeProduct.Rank == 3)
                        {
                            featuredItemFormatted = (webAnalytics.PreviousPage != null ? webAnalytics.PreviousPage.Name : string.Empty) + " " + FeaturedItemValue;
                        }
                        else if (activeProduct.Rank == 4)
                        {
                            featuredItemFormatted = (webAnalytics.PreviousPage != null ? webAnalytics.PreviousPage.Name : string.Empty) + " " + FeaturedPlusItemValue;
                        }

                        productAnalytics.Replace(FeaturedItemTag, featuredItemFormatted);
                        // The lead origin defaults to "0". A recorded origin is cast to its
                        // integer value.
                        string leadOrigin = 0.ToString(CultureInfo.InvariantCulture);
                        if (webAnalytics.LeadOrigins.ContainsKey(activeProduct.Id))
                        {
                            leadOrigin = ((int)webAnalytics.LeadOrigins[activeProduct.Id]).ToString(CultureInfo.InvariantCulture);
                        }
                        productAnalytics.Replace(LeadOriginTag, leadOrigin);
                        string vendorId = string.Empty;
                        string vendorName = string.Empty;

                        // Vendor ID and name become empty when the product has no vendor entry, so
                        // the per-product copy never keeps those tags.
                        if (webAnalytics.Vendors.ContainsKey(activeProduct.Id))
                        {
                            Vendor vendor = webAnalytics.Vendors[activeProduct.Id];
                            vendorId = vendor.Id.ToString(CultureInfo.InvariantCulture);
                            vendorName = WebAnalytics.FormatWebAnalyticsVariable(vendor.Name);
                        }

                        productAnalytics.Replace(VendorIdTag, vendorId);
                        productAnalytics.Replace(VendorNameTag, vendorName);
                        // Matrix position, vendor-group position and matrix vendor position are
                        // each looked up by product ID and default to "0".
                        string intProductRank = "0";
                        if (webAnalytics.MatrixPosition.ContainsKey(activeProduct.Id))
                        {
                            intProductRank = webAnalytics.MatrixPosition[activeProduct.Id].ToString(CultureInfo.InvariantCulture);
                        }
                        productAnalytics.Replace(MatrixPositionTag, intProductRank);
                        string intFeaturedProductVendorPostion = "0";
                        if (webAnalytics.VendorGroupPosition.ContainsKey(activeProduct.Id))
                        {
                            intFeaturedProductVendorPostion = webAnalytics.VendorGroupPosition[activeProduct.Id].ToString(CultureInfo.InvariantCulture);
                        }
                        productAnalytics.Replace(VendorGroupPositionTag, intFeaturedProductVendorPostion);
                        string intVendorPostion = "0";
                        if (webAnalytics.MatrixVendorPosition.ContainsKey(activeProduct.Id))
                        {
                            intVendorPostion = webAnalytics.MatrixVendorPosition[activeProduct.Id].ToString(CultureInfo.InvariantCulture);
                        }
                        productAnalytics.Replace(MatrixVendorPositionTag, intVendorPostion);

                        // A comma is added only before the second and later products, so the list
                        // has no leading or trailing comma.
                        if (productsAnalytics.Length > 0)
                        {
                            productsAnalytics.Append(",");
                        }
                        productsAnalytics.Append(productAnalytics.ToString());
                    }

                    // Regex.Replace substitutes every match in the text with the same expanded
                    // list, and the builder is then cleared and refilled. This keeps the caller's
                    // reference to the builder valid.
                    string productAnalyticsForPage = r.Replace(sb.ToString(), productsAnalytics.ToString());
                    sb.Remove(0, sb.Length);
                    sb.Append(productAnalyticsForPage);
                }

                // The check uses the original template, and this tag is handled here whether or
                // not a product block was found.
                if (webAnalyticsCode.Contains(NonFeaturedProductsTag) == true)
                {
                    sb.Replace(NonFeaturedProductsTag, GetNonFeaturedProductsAnalyticsInformation(webAnalytics.NonFeaturedProductMatrixPosition, webAnalytics, webAnalytics.CurrentMatrixPageNumber));
                }
            }
        }

        private string GetExhibitionId()
        {
            // The raw exid value is JavaScript-encoded, and a missing value becomes an empty
            // string. It is not parsed or checked against any service.
            return HttpUtility.JavaScriptStringEncode(_request.QueryString["exid"] ?? string.Empty);
        }

        /// <summary>
        /// The exvid query value is the ID of an exhibition-vendor record, and the result is that
        /// record's VendorId. Invalid input or a missing record gives an empty string.
        /// </summary>
        private string GetExhibitionVendorId()
        {
            string exhibitionVendorId = string.Empty;
            string strExhibitionVendorId = _request.QueryString["exvid"];
            int intExhibitionVendorId = 0;
            if (!string.IsNullOrEmpty(strExhibitionVendorId) && int.TryParse(strExhibitionVendorId, out intExhibitionVendorId))
            {
                ExhibitionService eventService = ServiceFactory.CreateService<ExhibitionService>();
                ExhibitionVendor exhibitionVendor = eventService.GetExhibitionVendorById(intExhibitionVendorId);
                if (exhibitionVendor != null)
                {
                    exhibitionVendorId = exhibitionVendor.VendorId.ToString(CultureInfo.InvariantCulture);
                }
            }

            return exhibitionVendorId;
        }

        /// <summary>
        /// Goes from exhibition vendor to vendor to name with two service calls. The result is
        /// empty if any step fails or finds nothing.
        /// </summary>
        private string GetExhibitionVendorName()
        {
            string exhibitionVendorName = string.Empty;
            string strExhibitionVendorId = _request.QueryString["exvid"];
            int intExhibitionVendorId = 0;
            if (!string.IsNullOrEmpty(strExhibitionVendorId) && int.TryParse(strExhibitionVendorId, out intExhibitionVendorId))
            {
                ExhibitionService eventService = ServiceFactory.CreateService<ExhibitionService>();
                ExhibitionVendor exhibitionVendor = eventService.GetExhibitionVendorById(intExhibitionVendorId);
                if (exhibitionVendor != null)
                {
                    ProductService productService = ServiceFactory.CreateService<ProductService>();
                    Vendor vendor = productService.GetVendor(exhibitionVendor.VendorId);
                    if (vendor != null)
                    {
                        exhibitionVendorName = vendor.Name;
                    }
                }
            }

            return exhibitionVendorName;
        }

        /// <summary>
        /// Appends each event followed by a comma, then passes the text to
        /// StringHelper.RemoveEndingComma. Events "a" and "b" give "a,b," before that call.
        /// </summary>
        private string BuildEventsTag(StringCollection events)
        {
            var eventsFormatted = new StringBuilder();
            foreach (var e in events)
            {
                eventsFormatted.Append(e + ",");
            }

            return StringHelper.RemoveEndingComma(eventsFormatted.ToString());
        }

        /// <summary>
        /// The option tags are replaced only when their ID strings are non-empty. Otherwise they
        /// stay in the output unless something else fills them.
        /// </summary>
        private void GetSearchOptionsWebAnalyticCode(StringBuilder sb, WebAnalytics webAnalytics)
        {

            if (webAnalytics != null)
            {
                if (!string.IsNullOrEmpty(webAnalytics.SearchOptionIds))
                {
                    sb.Replace(SearchOptionIdsTag, webAnalytics.SearchOptionIds);
                }
                if (!string.IsNullOrEmpty(webAnalytics.ProductSearchOptionIds))
                {
                    sb.Replace(ProductSearchOptionIdsTag, webAnalytics.ProductSearchOptionIds);
                }
            }
        }
    }
}
