/*
 * Renders a category's product matrix as an ASP.NET user control, together with the list of other
 * vendors, pagers, sorting and action panels, the search-category messages, and the page-level
 * title, analytics and breadcrumb data. OnInit loads the module settings and rejects disabled
 * categories with a 404. OnLoad either shows a search-category message or runs a fixed sequence: a
 * DataManager is chosen, a MatrixBase subclass renders products, the non-paying vendor count is
 * added, and the pagers, messages and tab title are built from those totals. Most steps read the
 * shared settings, _dataManager and _totalVendorCount fields, so they must keep this order.
 * OnPreRender then registers one client script per module instance that wires up the
 * VP.VerticalMatrix object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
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
using VerticalPlatform.Core.Templating;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Extensibility;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.Modules.Articles;
using Vendor = VerticalPlatform.Core.Data.Entities.Vendor;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;

namespace ObmeMex.Modules.Matrix
{
    public partial class Matrix : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IContentMetadataProvider
    {
        /// <summary>
        /// Services are created once per control instance and reused by the render helpers below;
        /// GetSearchTitle and a few other methods still create their own instances.
        /// </summary>
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private LocationService _locationService = ServiceFactory.CreateService<LocationService>();
        /// <summary>
        /// Number of non-paying vendors for the category, set by RenderOtherVendors and added to
        /// the product total when pagers and per-page counts are computed, so it must be set before
        /// SetPagerValuesAfterRetrievingProducts runs.
        /// </summary>
        private int _totalVendorCount;
        /// <summary>
        /// Built in OnInit from the module instance settings; later steps also write paging, sort
        /// and parameter-derived values back into it.
        /// </summary>
        private MatrixSettings settings;
        private MatrixKeys matrixKeys;
        private WebAnalytics _webAnalytics = new WebAnalytics();
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Stays null until RenderProducts runs, so it is still null when OnLoad takes the
        /// search-category message branch.
        /// </summary>
        private DataManager _dataManager;
        private MatrixBase _matrixBase;
        /// <summary>
        /// Reported through IsEmpty; set when the matrix has nothing to show and no message
        /// replaces it.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Set whenever the search-category message path runs, so dependent modules are told this
        /// provider is empty even when a message is shown.
        /// </summary>
        private bool _isEmptyForDependents;
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        /// <summary>
        /// Shared with the MatrixBase built in GetMatrix, so product links and the tracking script
        /// written in RenderProducts use the same builder.
        /// </summary>
        ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Settings must exist before anything else, because every later step reads the category
        /// and flags from them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            settings = new MatrixSettings(ModuleInstanceId, ModuleInstanceInformation.ModuleInstanceSettings);

            // A disabled category ends the request with HTTP 404 before keys or URLs are built.
            if (!settings.Category.Enabled)
            {
                throw new HttpException(404, "Page not found", 404);
            }
            matrixKeys = new MatrixKeys(ModuleInstanceId);

            // Runs in init so that SiteContext.Current.ParameterizedFixedUrl is set before other
            // modules on the page load.
            PopulateParameterizedFixedUrl();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // When the category is not relevant for the current filters, only the message is set
            // up and no products are fetched.
            if (!RenderCategoryRelatedModule())
            {
                SetSearchCategoryMessage();
            }
            else
            {
                // Order matters: the pagers need their page size before RenderProducts reads their
                // row numbers, RenderOtherVendors must set _totalVendorCount before the pager
                // totals are computed, and the count-based messages need both.
                SetPagerValuesBeforeRetrievingProducts();
                PopulateTitle();
                PopulateProductVendorToggleButtons();
                RenderProducts();
                RenderOtherVendors();
                SetPagerValuesAfterRetrievingProducts();
                RenderRequestAllAction();
                SetWebAnalyticsAndAdvertisementVariables();
                PopulateTagModuleProperties();
                SetFeedbackLink();
                RenderRelatedArticles();
                RenderSearchCategoryProductCountMessage();
                SetTabTitleProductCount();
            }
            // Runs on both branches so that empty flags set by either path reach dependent
            // modules.
            UpdateDependentModules();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Scripts are added in PreRender so that sort values chosen during OnLoad (for example
            // a Relevancy default set by RenderDropDownList) are already in settings.
            AddStartupScripts();
        }

        private void PopulateTitle()
        {
            // The search title includes vendor names here; GetBreadcrumb asks for it without them.
            string searchTitle = GetSearchTitle(true);
            SiteContext.Current.CurrentPage.Title = settings.Category.Name;
            SiteContext.Current.Description = settings.Category.Description;
            this.Title = settings.Category.Name;
            // A search title always becomes the module title, but it replaces the page title only
            // when OverridePageTitle allows it.
            if (!string.IsNullOrEmpty(searchTitle))
            {
                this.Title = searchTitle;
                if (OverridePageTitle())
                {
                    SiteContext.Current.CurrentPage.Title = searchTitle;
                }
            }
            // When enabled, the page description becomes a tiny category image followed by the
            // description text; with an empty description the plain value set above stays.
            if (settings.DisplayCategoryImage && settings.Category.HasImage && !string.IsNullOrEmpty(settings.Category.Description))
            {
                StringBuilder descriptionContent = new StringBuilder();
                var imagePath = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Category, settings.Category.Id, ThumbImagesSize.Tiny_Size_50);
                descriptionContent.AppendFormat("<img class=\"directoryImage\" alt=\"{0}\" src=\"{1}\" > {2}", settings.Category.Name, imagePath, settings.Category.Description);
                SiteContext.Current.Description = descriptionContent.ToString();
            }
        }

        /// <summary>
        /// A search category builds its title from its own id and includes the vendor filter; a
        /// regular category uses the search category id stored in its CategorySearchTitleId
        /// parameter, with no vendor ids or names. If that parameter is missing or not an integer,
        /// the result is empty.
        /// </summary>
        private string GetSearchTitle(bool appendVendorNames)
        {
            string searchTitle = string.Empty;
            SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            if (settings.Category.IsSearchCategory)
            {
                searchTitle = searchCategoryService.GetSearchCategoryTitle(settings.Category.Id, settings.SearchText, settings.MatrixTitleSearchOptionIds, settings.SearchAspectId, settings.FilterVendorIds, appendVendorNames);
            }
            else
            {
                CategoryParameter searchCategoryIdParameter = _categoryService.GetCategoryParameter(settings.Category.Id, ParameterType.CategorySearchTitleId);
                int searchCategoryId = 0;
                if (searchCategoryIdParameter != null && int.TryParse(searchCategoryIdParameter.ParameterValue, out searchCategoryId))
                {
                    searchTitle = searchCategoryService.GetSearchCategoryTitle(searchCategoryId, settings.SearchText, settings.MatrixTitleSearchOptionIds, settings.SearchAspectId, string.Empty, false);
                }
            }
            return searchTitle;
        }

        /// <summary>
        /// For a regular category, the override flag is read from the linked search category (via
        /// CategorySearchTitleId) and must then also be enabled by the category's own
        /// SearchCategoryOverrideTitle flag; both must parse as true. For a search category, only
        /// its own MatrixOverridePageTitle flag counts.
        /// </summary>
        private bool OverridePageTitle()
        {
            int categoryId = settings.Category.Id;

            if (!settings.Category.IsSearchCategory)
            {
                CategoryParameter searchCategoryIdParameter = _categoryService.GetCategoryParameter(settings.Category.Id, ParameterType.CategorySearchTitleId);
                int searchCategoryId;
                if (searchCategoryIdParameter != null && int.TryParse(searchCategoryIdParameter.ParameterValue, out searchCategoryId))
                {
                    categoryId = searchCategoryId;
                }
            }
            bool overridePageTitle = false;
            CategoryParameter overridePageTitleParameter = _categoryService.GetCategoryParameter(categoryId, ParameterType.MatrixOverridePageTitle);
            bool value;
            if (overridePageTitleParameter != null && !string.IsNullOrEmpty(overridePageTitleParameter.ParameterValue) && bool.TryParse(overridePageTitleParameter.ParameterValue, out value))
            {
                overridePageTitle = value;
            }
            // A true linked flag is reset to false here, so a regular category needs both
            // parameters set to true to override the page title.
            if (!settings.Category.IsSearchCategory && overridePageTitle)
            {
                overridePageTitle = false;
                CategoryParameter categoryParameter = _categoryService.GetCategoryParameter(settings.Category.Id, ParameterType.SearchCategoryOverrideTitle);

                if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue) && bool.TryParse(categoryParameter.ParameterValue, out value))
                {
                    overridePageTitle = value;
                }
            }
            return overridePageTitle;
        }

        private void PopulateProductVendorToggleButtons()
        {
            // The toggle is shown only when one of the two views is active, and that view's list
            // item gets the "selected" class.
            if (settings.RenderVendorCompressedMatrix || settings.ProductView)
            {
                // These per-instance parameters are removed from the current URL so that switching
                // views starts again on the first page with the default sort.
                string vendorCompressedQueryStringParameterName = string.Concat("vmpi", "_", ModuleInstanceId);
                string sortingQueryStringParameterName = string.Concat("sortby", "_", ModuleInstanceId);
                string vendorCompressedMatrixView = "vcmpv";

                // Other query pairs are kept in order. For example, with instance 7 and URL
                // "/cat?vmpi_7=3&color=red&vcmpv=true", queryText is "color=red" and the company
                // link becomes "/cat?color=red&vcmpv=false".
                List<string> query = new List<string>();
                string[] arr = SiteContext.Current.Url.Split('?');
                string urlWithoutQueryString = arr[0];
                if (arr.Length > 1)
                {
                    string queryString = arr[1];
                    string[] queries = queryString.Split('&');
                    foreach (string urlQuery in queries)
                    {
                        // Only the part before '=' is compared, so a pair without a value is kept
                        // or dropped by its key alone.
                        string queryKey = urlQuery.Split('=')[0];
                        if (queryKey != vendorCompressedQueryStringParameterName && queryKey != sortingQueryStringParameterName && queryKey != vendorCompressedMatrixView)
                        {
                            query.Add(urlQuery);
                        }
                    }
                }
                var queryText = StringHelper.GetSeparatedString(query, x => x, "&");
                string companyLink;
                string productLink;

                // Without other parameters the view flag becomes the only query pair, so there is
                // no leading '&'.
                if (string.IsNullOrWhiteSpace(queryText))
                {
                    companyLink = string.Concat(urlWithoutQueryString, "?", vendorCompressedMatrixView, "=", "false");
                    productLink = string.Concat(urlWithoutQueryString, "?", vendorCompressedMatrixView, "=", "true");
                }
                else
                {
                    companyLink = string.Concat(urlWithoutQueryString, "?", queryText, "&", vendorCompressedMatrixView, "=", "false");
                    productLink = string.Concat(urlWithoutQueryString, "?", queryText, "&", vendorCompressedMatrixView, "=", "true");
                }

                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "toggleView");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                // With HtmlTextWriter, attributes added before RenderBeginTag are written onto
                // that tag, so the class must be added first.
                if (settings.RenderVendorCompressedMatrix)
                {
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
                }
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                RenderLink(txtWriter, string.Empty, "Company View", string.Empty, companyLink, "Company View", string.Empty, false);
                txtWriter.RenderEndTag();
                if (settings.ProductView)
                {
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
                }
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                RenderLink(txtWriter, string.Empty, "Product View", string.Empty, productLink, "Product View", string.Empty, false);
                txtWriter.RenderEndTag();
                txtWriter.RenderEndTag();
                ltlToggleView.Text = stringWriter.ToString();
                divToggleView.Visible = true;
                txtWriter.Dispose();
                stringWriter.Dispose();
            }
        }

        private void AddStartupScripts()
        {
            // One script per module instance: when PreRender runs again or the key is already
            // registered, nothing is added twice.
            string scriptKey = string.Concat("Matrix_", ModuleInstanceId);
            if (!SiteContext.Current.PageScripts.ContainsKey(scriptKey))
            {
                // The container ID must be set before ClientID is read below, so the client object
                // binds to the element that is actually rendered.
                divMatrixContent.ID = matrixKeys.MatrixContentId;
                string primaryLeadUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", string.Empty, settings.Category.Id);
                string primaryLeadUrlForAll = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", "All", settings.Category.Id);

                string verticalMatrixUrl = GenerateNavigateUrl(ContentType.Category, settings.Category.Id);
                string trackingCode = clickThroughTracking.GetTrackingCode();
                StringDictionary parameters = new StringDictionary();
                parameters.Add("catid", settings.Category.Id.ToString(CultureInfo.InvariantCulture));
                string matrixPageUrl = UrlBuilder.GetHorizontalMatrixUrl(settings.Category.Id, parameters);
                // Reads the site parameter through _dataManager, which is null on the message-only
                // path; in that case the value is false.
                bool matrixImageToSupplierPage = GetMatrixImageToSupplierPageParameterValue();
                StringBuilder script = new StringBuilder();
                script.Append("VP.VerticalMatrix.compareMatrixPageUrl = '" + matrixPageUrl + "';");
                script.Append("VP.VerticalMatrix.SelectAllText = '" + "Select All" + "';");
                script.Append("VP.VerticalMatrix.SelectNoneText = '" + "Select None" + "';");
                script.Append("VP.VerticalMatrix.LeadFormUrlForSelected = '" + primaryLeadUrl + "';");
                script.Append("VP.VerticalMatrix.LeadFormUrlForAll = '" + primaryLeadUrlForAll + "';");
                script.Append("VP.VerticalMatrix.ContentIdParameter = '" + "cids" + "';");
                script.Append("VP.VerticalMatrix.VerticalMatrixPageUrl = '" + verticalMatrixUrl + "';");
                script.Append("VP.VerticalMatrix.ItemNameSortDisplayName = '" + "Item Name" + "';");
                script.Append("VP.VerticalMatrix.ItemNameSortText = '" + "Product" + "';");
                script.Append("VP.VerticalMatrix.CompanyNameSortDisplayName = '" + "Company Name" + "';");
                script.Append("VP.VerticalMatrix.CompanyNameSortText = '" + "Vendor" + "';");
                script.Append("VP.VerticalMatrix.PriceSortDisplayName = '" + "Price" + "';");
                script.Append("VP.VerticalMatrix.PriceSortText = '" + "Price" + "';");
                script.Append("VP.VerticalMatrix.RelevancySortDisplayName = '" + "Relevancy" + "';");
                script.Append("VP.VerticalMatrix.RelevancySortText = '" + "Relevancy" + "';");
                script.Append("VP.VerticalMatrix.CategoryId = '" + settings.Category.Id + "';");
                script.Append("VP.VerticalMatrix.MatrixImageToSupplierPage = '" + matrixImageToSupplierPage + "';");
                // Only the search text is JavaScript-encoded; a null search text adds nothing
                // between the quotes.
                script.Append("VP.VerticalMatrix.SearchText = '" + (settings.SearchText != null ? HttpUtility.JavaScriptStringEncode(settings.SearchText) : settings.SearchText) + "';");
                script.Append("$(document).ready(function() {");
                script.Append("var verticalMatrix = new VP.VerticalMatrix(\"" + divMatrixContent.ClientID + "\");");
                // The client dropdown is preset from the display name that matches the current
                // settings.SortBy.
                script.Append("verticalMatrix.dropDownSelectedValue = '" + GetSortDropDownSelectedValue() + "';");
                script.Append("verticalMatrix.pagerTopId = '" + pagerTop.ClientID + "';");
                script.Append("verticalMatrix.pageIndexParameter = '" + GetPageIndexParameter() + "';");
                // The bool becomes "true" or "false" so it is emitted as a JavaScript literal, not
                // a string.
                script.Append("verticalMatrix.directClickThrough = " + settings.DirectClickThrough.ToString().ToLower(CultureInfo.CurrentCulture) + ";");
                script.Append("verticalMatrix.primaryLeadFormButtonText = '" + settings.PrimaryLeadActionText + "';");
                script.Append("verticalMatrix.directClickThroughButtonText = '" + settings.DirectClickThroughActionText + "';");
                script.Append("verticalMatrix.requestSelectedInfoButtonText = '" + settings.SelectedItemsActionText + "';");
                script.Append("verticalMatrix.sortByKey = '" + matrixKeys.SortByKey + "';");
                // These parameter names carry the instance id so several matrices on one page keep
                // their selections apart.
                script.Append("verticalMatrix.selectedLeadEnableParameter = 'lep_" + ModuleInstanceId + "';");
                script.Append("verticalMatrix.selectedProductsParameter = 'sel_" + ModuleInstanceId + "';");
                script.Append("verticalMatrix.selectedProductPositionParameter = 'selp_" + ModuleInstanceId + "';");
                script.Append("verticalMatrix.selectedFeaturedProductsParameter = 'selfp_" + ModuleInstanceId + "';");
                script.Append("MatrixList.push(verticalMatrix);");
                script.Append("verticalMatrix.Init();");
                script.Append("$(\"#" + divMatrixContent.ClientID + "\").clickThroughTrack({});");
                // The row-level tracking plugin is called only when it is loaded, so pages without
                // it do not raise a script error.
                if (settings.ProductRowLevelClickThroughTrackingEnabled)
                {
                    script.Append("if(jQuery().clickThroughProductRowTrack){$(\"#" + divMatrixContent.ClientID + "\").clickThroughProductRowTrack({});}");
                }
                script.Append("});" + trackingCode);
                SiteContext.Current.PageScripts.Add(scriptKey, script.ToString());
            }
        }

        /// <summary>
        /// A missing or non-boolean site parameter gives false, because a failed TryParse leaves
        /// the out value false.
        /// </summary>
        private bool GetMatrixImageToSupplierPageParameterValue()
        {
            var parameter = _dataManager?.GetParameterManager().GetSiteParameter(ParameterType.MatrixImageToSupplierPage);

            var matrixImageToSuppplierPage = false;
            bool.TryParse(parameter, out matrixImageToSuppplierPage);
            return matrixImageToSuppplierPage;
        }

        /// <summary>
        /// Maps the stored sort key to the display text used in the dropdown: "Vendor" becomes
        /// "Company Name" and "Product" becomes "Item Name"; "Price" and "Relevancy" stay the same,
        /// and any other value gives an empty string.
        /// </summary>
        private string GetSortDropDownSelectedValue()
        {
            string selectedOption = string.Empty;
            if (settings.SortBy == "Vendor")
            {
                selectedOption = "Company Name";
            }
            else if (settings.SortBy == "Price")
            {
                selectedOption = "Price";
            }
            else if (settings.SortBy == "Product")
            {
                selectedOption = "Item Name";
            }
            else if (settings.SortBy == "Relevancy")
            {
                selectedOption = "Relevancy";
            }
            else
            {
                selectedOption = string.Empty;
            }
            return selectedOption;
        }

        /// <summary>
        /// Same per-instance name that PopulateProductVendorToggleButtons drops, e.g. "vmpi_7", so
        /// pagers and links agree on the page parameter.
        /// </summary>
        private string GetPageIndexParameter()
        {
            return "vmpi_" + ModuleInstanceId.ToString();
        }

        /// <summary>
        /// Both pagers need the page size and parameter name before RenderProducts reads pagerTop's
        /// starting and ending row numbers.
        /// </summary>
        private void SetPagerValuesBeforeRetrievingProducts()
        {
            pagerTop.RecordsPerPage = settings.NumberOfRecordsPerPage;
            pagerBottom.RecordsPerPage = settings.NumberOfRecordsPerPage;
            pagerTop.PageIndexParameter = GetPageIndexParameter();
            pagerBottom.PageIndexParameter = GetPageIndexParameter();
        }

        /// <summary>
        /// Only regular categories send an empty result to the products-unavailable page; search
        /// categories show their own message.
        /// </summary>
        private bool ForwardToProductUnavailablePage()
        {
            bool forward = true;
            if (settings.Category.IsSearchCategory)
            {
                forward = false;
            }
            return forward;
        }

        /// <summary>
        /// Search categories, and any request with search text, use ElasticsearchNewDataManager
        /// unless full-text search is enabled; every other case, including full-text search, uses
        /// SqlDataManager.
        /// </summary>
        private DataManager GetDataManager()
        {
            DataManager dataManager = null;

            if (settings.Category.IsSearchCategory || !string.IsNullOrEmpty(settings.SearchText))
            {
                if (!settings.EnableFullTextSearch)
                {
                    dataManager = new ElasticsearchNewDataManager(settings);
                }
                else
                {
                    dataManager = new SqlDataManager(settings);
                }
            }
            else
            {
                dataManager = new SqlDataManager(settings);
            }
            return dataManager;
        }

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        public bool IsEmptyForDependent
        {
            get
            {
                return _isEmptyForDependents;
            }
        }

        /// <summary>
        /// The vendor-compressed view takes precedence; otherwise the VerticalMatrixIsColumnBased
        /// category parameter must be exactly "True" (case-sensitive) to choose the column layout.
        /// </summary>
        private MatrixBase GetMatrix(DataManager dataManager)
        {
            BaseParameter isVerticalMatrixColumnBasedParameter = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.VerticalMatrixIsColumnBased);

            MatrixBase matrixBase = null;

            if (settings.RenderVendorCompressedMatrix)
            {
                matrixBase = new VendorCompressedVerticalMatrix(dataManager, settings, matrixKeys);
            }
            else if (isVerticalMatrixColumnBasedParameter != null && isVerticalMatrixColumnBasedParameter.ParameterValue == "True")
            {
                matrixBase = new ColumnBasedVerticalMatrix(dataManager, settings, matrixKeys);
            }
            else
            {
                matrixBase = new VerticalMatrix(dataManager, settings, matrixKeys);
            }
            // The matrix shares this control's analytics object and tracking builder, so values it
            // records appear in GetWebAnalytics and in the tracking script.
            matrixBase.WebAnalytics = _webAnalytics;
            matrixBase.ClickThroughTrackingBuilder = clickThroughTracking;
            matrixBase.ModuleInstanceId = this.ModuleInstanceId;

            return matrixBase;
        }

        private void RenderProducts()
        {
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);
            // Begin and End calls wrap MatrixBase.Render so the tracking code collects exactly the
            // links written by that render.
            clickThroughTracking.BeginTrackingScript(ModuleInstanceId);

            // Pager rows come from the page index in the query string; for example, with 10 per
            // page on page 3 these would be rows 21 to 30.
            settings.StartIndex = pagerTop.StartingRowNumber;
            settings.EndIndex = pagerTop.EndingRowNumber;
            settings.CurrentMatrixPageNumber = GetCurrentMatrixPageNumber();
            _dataManager = GetDataManager();
            // Parameter-driven settings are filled from the chosen data manager before the matrix
            // is built, because GetMatrix and the matrix read them.
            settings.PopulatePropertiesFromParameters(_dataManager);
            _matrixBase = GetMatrix(_dataManager);

            // Query string filters are applied after GetMatrix so they go to the new matrix
            // instance.
            if (!string.IsNullOrEmpty(Request.QueryString["soids"]))
            {
                _matrixBase.SearchOptionIds = Request.QueryString["soids"];
            }
            // "vids" takes precedence; the single "vendor" parameter is used only when "vids" is
            // absent and "vendor" parses as an integer.
            if (!string.IsNullOrEmpty(Request.QueryString["vids"]))
            {
                _matrixBase.SearchVendorIds = Request.QueryString["vids"];
            }
            else
            {
                int vendorId;
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vendor"]) && int.TryParse(HttpContext.Current.Request.QueryString["vendor"], out vendorId))
                {
                    _matrixBase.SearchVendorIds = Request.QueryString["vendor"];
                }
            }
            settings.LogPerformanceMessage("Begin MatrixBase.Render method");
            _matrixBase.Render(txtWriter);
            settings.LogPerformanceMessage("End MatrixBase.Render method");
            clickThroughTracking.EndTrackingScript();
            ltlProductList.Text = stringWriter.ToString();

            // Adds "actionOpen" to whatever class the list already has; a missing class gives "
            // actionOpen".
            if (settings.Category.IsSearchCategory && settings.LoadNewMatrixMarkup)
            {
                string currentCssClassOfProductList = productList.Attributes["class"];
                productList.Attributes["class"] = currentCssClassOfProductList + " actionOpen";
            }
            txtWriter.Dispose();
            stringWriter.Dispose();
            // Sorting and function panels are built after Render because the sorting section
            // depends on PageProductCount and RenderSorting, which are known only after the
            // products are loaded.
            RenderSortingSections();
            RenderFunctionPanels();
        }
        /// <summary>
        /// Must run after RenderOtherVendors, since totalRecords includes _totalVendorCount.
        /// </summary>
        private void SetPagerValuesAfterRetrievingProducts()
        {
            int totalRecords = _dataManager.TotalProductCount + _totalVendorCount;
            // With no products and no vendors, a search category shows its message; a regular
            // category is only marked empty.
            if (totalRecords == 0)
            {
                if (settings.Category.IsSearchCategory)
                {
                    SetSearchCategoryMessage();
                }
                else
                {
                    _isEmpty = true;
                }
            }

            int numberOfProductsOnPage = GetNumberOfRecordsInPage();

            string pagerTitle = string.Empty;
            // When vendor-compressed, the pager counts suppliers and also shows the total product
            // count; when only vendors exist it counts vendors. Example: 10 shown of 23 suppliers
            // with 140 products gives "Showing 10 of 23 suppliers (140 products total)".
            if (_dataManager.TotalProductCountWhenVendorCompressed.HasValue)
            {
                pagerTitle = string.Format(CultureInfo.CurrentCulture, "Showing {0} of {1} suppliers ({2} products total)", numberOfProductsOnPage, totalRecords, _dataManager.TotalProductCountWhenVendorCompressed.Value);
            }
            else if (_dataManager.TotalProductCount == 0 && _totalVendorCount > 0)
            {
                pagerTitle = string.Format(CultureInfo.CurrentCulture, "Showing {0} of {1} vendors", numberOfProductsOnPage, totalRecords);
            }
            else
            {
                pagerTitle = string.Format(CultureInfo.CurrentCulture, "Showing {0} of {1} products", numberOfProductsOnPage, totalRecords);
            }
            pagerTop.PagerTitle = pagerTitle;
            pagerBottom.PagerTitle = pagerTitle;
            pagerTop.TotalRecords = totalRecords;
            pagerBottom.TotalRecords = totalRecords;

            // The bottom pager is hidden when one page holds every record, e.g. 7 shown of 7.
            if (numberOfProductsOnPage == totalRecords)
            {
                pagerBottom.Visible = false;
            }
        }

        /// <summary>
        /// Caps the searched product count at the number of rows on the current page: 40 searched
        /// with 10 on the page gives 10, and 4 searched gives 4.
        /// </summary>
        private int GetNumberOfSearchedRecordsInPage()
        {
            int numberOfRecords = _dataManager.SearchedProductCount;
            int numberOfRecordsInPage = GetNumberOfRecordsInPage();

            if (numberOfRecords > numberOfRecordsInPage)
            {
                numberOfRecords = numberOfRecordsInPage;
            }
            return numberOfRecords;
        }

        private int GetNumberOfRecordsInPage()
        {
            int numberOfRecords = 0;
            int pageNumber = 1;

            // With no page parameter the page stays 1, because the && skips TryParse; a value that
            // is not an integer throws.
            if (!string.IsNullOrEmpty(Request.QueryString[pagerTop.PageIndexParameter]) && !int.TryParse(Request.QueryString[pagerTop.PageIndexParameter], out pageNumber))
            {
                throw new ModuleException("Invalid page number.");
            }
            int totalRecords = _dataManager.TotalProductCount + _totalVendorCount;
            // A full page returns the page size; the last page returns what remains. With 23
            // records and 10 per page, page 2 gives 10 and page 3 gives 23 - 20 = 3.
            if (totalRecords >= (pageNumber * settings.NumberOfRecordsPerPage))
            {
                numberOfRecords = settings.NumberOfRecordsPerPage;
            }
            else
            {
                numberOfRecords = totalRecords - ((pageNumber - 1) * settings.NumberOfRecordsPerPage);
            }
            return numberOfRecords;
        }

        /// <summary>
        /// Uses the same parsing rule as GetNumberOfRecordsInPage: page 1 when the parameter is
        /// absent, ModuleException when it is not an integer.
        /// </summary>
        private int GetCurrentMatrixPageNumber()
        {
            int pageNumber = 1;
            if (!string.IsNullOrEmpty(Request.QueryString[pagerTop.PageIndexParameter]) && !int.TryParse(Request.QueryString[pagerTop.PageIndexParameter], out pageNumber))
            {
                throw new ModuleException("Invalid page number.");
            }
            return pageNumber;
        }

        private void RenderRequestAllAction()
        {
            // The request-all button needs products, the ProductsAvailableWithAction setting, and
            // a regular category, and then also needs the hierarchical display status to be Yes.
            if (_dataManager.TotalProductCount > 0 && settings.ProductsAvailableWithAction && !settings.Category.IsSearchCategory)
            {
                DisplayStatus requestInformationForAllDisplayStatus = _dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.RequestInformationForAllDisplayStatus);
                if (requestInformationForAllDisplayStatus.ToString() == DisplayStatus.Yes.ToString())
                {
                    string requestInfoForAllNavigateUrl = string.Empty;
                    BaseParameter isLeadFormRequestActionParameter = _dataManager.GetParameterManager().GetCategoryParameter(ParameterType.IsLeadFormRequestAction);
                    // A lead-form request action parameter of exactly "True" sends users to the
                    // category lead form; otherwise they go to the primary lead form for all
                    // products.
                    if (isLeadFormRequestActionParameter != null && isLeadFormRequestActionParameter.ParameterValue == "True")
                    {
                        requestInfoForAllNavigateUrl = UrlBuilder.GetLeadFormUrl(base.SiteId, "CategoryLeadForm", "All", settings.Category.Id, null, 1);
                    }
                    else
                    {
                        requestInfoForAllNavigateUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", "All", settings.Category.Id);
                    }

                    string requestAllLabelText = string.Empty;
                    requestAllLabelText = _dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.RequestInformationForAllActionText);
                    // An empty hierarchical action text falls back to the built-in label.
                    if (string.IsNullOrEmpty(requestAllLabelText))
                    {
                        requestAllLabelText = "Request Info For All";
                    }

                    StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                    HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);
                    RenderLink(txtWriter, "btnRequestInfoTop", requestAllLabelText, "button requestInfoAllButton", requestInfoForAllNavigateUrl, string.Empty, string.Empty, false);
                    phRequestInfoButton.Controls.Add(new LiteralControl(stringWriter.ToString()));
                    txtWriter.Dispose();
                    stringWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one anchor. Empty id, title, class and onclick values are left out, but href is
        /// always written; attributes are added before RenderBeginTag so they land on the &lt;a&gt;
        /// tag.
        /// </summary>
        private void RenderLink(HtmlTextWriter htmlWriter, string id, string caption, string cssClass, string navigationUrl, string title, string onClick, bool newWindow)
        {
            if (!string.IsNullOrEmpty(id))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigationUrl);
            if (!string.IsNullOrEmpty(title))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }
            if (!string.IsNullOrEmpty(cssClass))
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
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(caption);
            htmlWriter.RenderEndTag();
        }

        private void RenderFunctionPanels()
        {
            // Top and bottom panels are the same except for the direction word in the hint.
            ltlFunctionPanelTop.Text = GetFunctionPanel("Select up to 5 products from below to compare or request more information.");
            ltlFunctionPanelBottom.Text = GetFunctionPanel("Select up to 5 products from above to compare or request more information.");
        }

        private void RenderSortingSections()
        {
            // Sorting appears only when the current page has products and the matrix type allows
            // sorting; the options depend on the settings flags.
            if (_dataManager.PageProductCount > 0 && _matrixBase.RenderSorting)
            {
                List<string> sortingOptions = new List<string>();
                if (settings.EnableSortByName)
                {
                    sortingOptions.Add("Item Name");
                }
                if (settings.EnableSortByVendor)
                {
                    sortingOptions.Add("Company Name");
                }
                if (settings.EnableSortByPrice)
                {
                    sortingOptions.Add("Price");
                }
                // Relevancy is offered only for a search query when full-text search is off.
                if (!string.IsNullOrEmpty(Request.QueryString["search"]) && !settings.EnableFullTextSearch)
                {
                    sortingOptions.Add("Relevancy");
                }

                if (sortingOptions.Count > 0)
                {
                    StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                    HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);

                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sort");
                    txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.For, "selectTop");
                    txtWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                    txtWriter.Write("Sort By");
                    txtWriter.RenderEndTag();
                    RenderDropDownList(txtWriter, "selectTop_" + ModuleInstanceId.ToString(), sortingOptions.ToArray());
                    txtWriter.RenderEndTag();
                    ltlSortSectionTop.Text = stringWriter.ToString();
                    txtWriter.Dispose();
                    stringWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// The select's id carries the module instance id, for example "selectTop_7", while the
        /// class "selectTop" is shared.
        /// </summary>
        private void RenderDropDownList(HtmlTextWriter txtWriter, string id, string[] options)
        {
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectTop dropDownList");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Select);

            // The "- select -" placeholder appears only without a search term; with a search,
            // Relevancy can become the first selected entry.
            if (string.IsNullOrEmpty(Request.QueryString["search"]))
            {
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Value, string.Empty);
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Option);
                txtWriter.Write("- select -");
                txtWriter.RenderEndTag();
            }
            for (int counter = 0; counter < options.Length; counter++)
            {
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Value, options[counter]);
                // When no sort is set, Relevancy is marked selected and written back to
                // settings.SortBy, which AddStartupScripts later reads for the client dropdown.
                if (options[counter] == "Relevancy" && string.IsNullOrEmpty(settings.SortBy))
                {
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                    settings.SortBy = "Relevancy";
                }
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Option);
                txtWriter.Write(options[counter]);
                txtWriter.RenderEndTag();
            }
            txtWriter.RenderEndTag();
        }

        private string GetFunctionPanel(string displayMessage)
        {
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "toggle");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderLink(txtWriter, string.Empty, "Select All", "selectAll", "#", string.Empty, string.Empty, false);
            txtWriter.RenderEndTag();
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "itemActions");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "hint");
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Style, "opacity: 0.5;");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            txtWriter.Write(displayMessage);
            txtWriter.RenderEndTag();
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            // Five empty slots match the "up to 5 products" limit in the hint text.
            for (int i = 0; i < 5; i++)
            {
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                txtWriter.RenderEndTag();
                txtWriter.RenderEndTag();
            }
            txtWriter.RenderEndTag();
            string requestInfoTitle = string.Format(CultureInfo.CurrentCulture, "{0} for Selected Products", settings.SelectedItemsActionText);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "actionSet buttonSet");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The request button for selected items appears only when ShowAllProductsAction is
            // set; Compare is always rendered.
            if (settings.ShowAllProductsAction)
            {
                RenderLink(txtWriter, string.Empty, settings.SelectedItemsActionText, "button first btnRequestQuote", "#", requestInfoTitle, string.Empty, false);
            }
            RenderLink(txtWriter, string.Empty, "Compare", "button last btnCompare", "#", "Compare Selected Products", string.Empty, false);
            txtWriter.RenderEndTag();
            txtWriter.RenderEndTag();
            return stringWriter.ToString();
        }

        public void SetFeedbackLink()
        {
            StringDictionary parameters = new StringDictionary();
            parameters.Add("catid", settings.Category.Id.ToString(CultureInfo.InvariantCulture));
            HyperLink feedbackLink = new HyperLink();
            feedbackLink.NavigateUrl = UrlBuilder.GetFeedbackPageUrl(parameters);
            feedbackLink.Text = "Feedback";
            divFeedbackLink.Controls.Add(feedbackLink);
        }

        /// <summary>
        /// Common render method for product view and vendor compressed view
        /// </summary>
        private void RenderOtherVendors()
        {
            // An empty parameter counts as enabled; any value other than "True" turns the section
            // off and leaves _totalVendorCount at 0.
            string showOtherVendors = _dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.ShowOtherVendors);
            if (string.IsNullOrEmpty(showOtherVendors) || showOtherVendors == "True")
            {
                bool renderOtherVendors = false;
                int vendorStartingRowIndex = 0;
                int vendorLimit = 0;
                // Vendors fill out a page only when products do not. With 10 per page and 4
                // products on the page, vendors start at 1 with a limit of 10 - 4 = 6.
                if (_dataManager.PageProductCount < settings.NumberOfRecordsPerPage)
                {
                    renderOtherVendors = true;
                    // On a page past all products, the vendor start is taken relative to the
                    // product total: starting row 31 with 25 products gives start 6 and limit 6 +
                    // 10 - 1 = 15.
                    if (_dataManager.PageProductCount == 0)
                    {
                        vendorStartingRowIndex = pagerTop.StartingRowNumber - _dataManager.TotalProductCount;
                        vendorLimit = vendorStartingRowIndex + settings.NumberOfRecordsPerPage - 1;
                    }
                    else
                    {
                        vendorStartingRowIndex = 1;
                        vendorLimit = settings.NumberOfRecordsPerPage - _dataManager.PageProductCount;
                    }
                }
                VendorCollection nonpayingVendors = null;
                if (renderOtherVendors)
                {
                    nonpayingVendors = _productService.GetNonpayingVendors(settings.Category.Id, vendorStartingRowIndex, vendorLimit);
                    _totalVendorCount = nonpayingVendors.TotalCount.Value;
                }
                else
                {
                    int nonpayingVendorCount = _productService.GetNonePayingVendorCount(settings.Category.Id);
                    _totalVendorCount = nonpayingVendorCount;
                }

                if (nonpayingVendors != null && nonpayingVendors.Count > 0)
                {
                    RenderOtherVendors(nonpayingVendors);
                    // A page showing only vendors hides both product selection panels.
                    if (_dataManager.PageProductCount == 0)
                    {
                        divFunctionPanelTop.Visible = false;
                        divFunctionPanelBottom.Visible = false;
                    }
                }
                else if (_dataManager.PageProductCount == 0 && ForwardToProductUnavailablePage())
                {
                    Response.Redirect(UrlBuilder.GetProductsUnavailablePage());
                    divFunctionPanelTop.Visible = false;
                    divFunctionPanelBottom.Visible = false;
                }
            }
        }
        /// <summary>
        /// Writes the vendor grid into ltlOtherVendors, with a heading built from the pluralized
        /// company label and the category name.
        /// </summary>
        private void RenderOtherVendors(VendorCollection vendors)
        {
            string message = GetSetting("MatrixOtherVendorSectionMessage", string.Empty);
            string matrixOtherVendorSectionLabel = string.Empty;
            // "Companies" is used when the site has no singular company label.
            string siteParameterCompany = "Companies";
            SiteParameter siteParameter = ServiceFactory.CreateService<SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SingularOfCompanyLabel);
            if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                string value = siteParameter.ParameterValue;
                // Simple English pluralization of the singular label: "Company" gives "Companies",
                // "Box" gives "Boxes", and "Supplier" gives "Suppliers".
                if (value.EndsWith("y", System.StringComparison.Ordinal))
                {
                    siteParameterCompany = value.Substring(0, value.Length - 1) + "ies";
                }
                else if (value.EndsWith("s", System.StringComparison.Ordinal) || value.EndsWith("z", System.StringComparison.Ordinal) || value.EndsWith("x", System.StringComparison.Ordinal) || value.EndsWith("sh", System.StringComparison.Ordinal) | value.EndsWith("ch", System.StringComparison.Ordinal))
                {
                    siteParameterCompany = value + "es";
                }
                else
                {
                    siteParameterCompany = value + "s";
                }
            }
            if (_dataManager.TotalProductCount > 0)
            {
                matrixOtherVendorSectionLabel = string.Format(CultureInfo.CurrentCulture, "{0} that sell {1}", siteParameterCompany, settings.Category.Name);
            }
            else
            {
                matrixOtherVendorSectionLabel = string.Format(CultureInfo.CurrentCulture, "{0} that sell {1}", siteParameterCompany, settings.Category.Name);
            }
            string vendorPageUrl = string.Empty;
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "otherVendors");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            txtWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            txtWriter.Write(matrixOtherVendorSectionLabel);
            txtWriter.RenderEndTag();
            if (!string.IsNullOrEmpty(message))
            {
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "message");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                txtWriter.Write(message);
                txtWriter.RenderEndTag();
            }
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "otherVendorGrid");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            int rowCount = 1;
            ContactService contactService = ServiceFactory.CreateService<ContactService>();
            foreach (Vendor vendor in vendors)
            {

                Vendor parentVendor;
                // A child vendor is shown under its parent vendor's name, link and contact
                // address.
                if (vendor.ParentVendorId.HasValue)
                {
                    parentVendor = _productService.GetVendor(vendor.ParentVendorId.Value);
                }
                else
                {
                    parentVendor = vendor;
                }
                // Rows alternate: the first, third and later odd rows get "vendorRow", even rows
                // get "vendorRow alternate".
                if (rowCount % 2 == 1)
                {
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorRow");
                }
                else
                {
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorRow alternate");
                }
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                vendorPageUrl = GenerateNavigateUrl(ContentType.Vendor, parentVendor.Id);
                RenderVendor(txtWriter, parentVendor, vendorPageUrl);
                // Looks up contact information by the current user's location, and only the first
                // address is rendered.
                ContactInformation contactInformation = contactService.GetVendorContactAddressInformation(parentVendor.Id, SiteContext.Current.CurrentUser.Location);
                if (contactInformation != null && contactInformation.Addresses.Count > 0)
                {
                    RenderLocation(txtWriter, contactInformation.Addresses[0].Address, vendorPageUrl, parentVendor.Name);
                }
                txtWriter.RenderEndTag();
                rowCount = rowCount + 1;
            }
            txtWriter.RenderEndTag();
            txtWriter.RenderEndTag();
            ltlOtherVendors.Text = stringWriter.ToString();
        }
        private void RenderVendor(HtmlTextWriter htmlWriter, Vendor vendor, string vendorPageUrl)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
            RenderLink(htmlWriter, string.Empty, vendor.Name, "companyName", vendorPageUrl, vendor.Name, string.Empty, false);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }
        /// <summary>
        /// Writes city, state and country as spans inside one link, with commas only between parts
        /// that exist. For example, with city and state set and a known country, three spans are
        /// joined by ", ".
        /// </summary>
        private void RenderLocation(HtmlTextWriter htmlWriter, Address address, string vendorPageUrl, string vendorName)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "location");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "companyLocation");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorName);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, vendorPageUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            if (!string.IsNullOrEmpty(address.City))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "city");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(address.City);
                htmlWriter.RenderEndTag();
            }
            if (!string.IsNullOrEmpty(address.State))
            {
                if (!string.IsNullOrEmpty(address.City))
                {
                    htmlWriter.Write(", ");
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "state");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(address.State);
                htmlWriter.RenderEndTag();
            }
            // A country id of 0 or less, or one the location service cannot find, is left out.
            if (address.Country > 0)
            {
                Country country = _locationService.GetCountry(address.Country);
                if (country != null)
                {
                    if (!string.IsNullOrEmpty(address.City) || !string.IsNullOrEmpty(address.State))
                    {
                        htmlWriter.Write(", ");
                    }
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "country");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.Write(country.Name);
                    htmlWriter.RenderEndTag();
                }
            }
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        private void PopulateTagModuleProperties()
        {
            tagCategory.TagContentId = settings.Category.Id;
        }
        /// <summary>
        /// Fills the analytics variables and the advertisement query; with no searched products the
        /// query becomes "NORESULTS".
        /// </summary>
        private void SetWebAnalyticsAndAdvertisementVariables()
        {
            if (settings.Category != null)
            {
                _webAnalytics.CategoryId = settings.Category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(settings.Category.Name);
                if (_dataManager.SearchedProductCount > 0)
                {
                    if (!SiteContext.Current.IsSearchResultsExist)
                    {
                        SiteContext.Current.IsSearchResultsExist = true;
                    }
                    SiteContext.Current.AdvertisementQuery = OasAdvertisementCodeBuilder.FormatAdvertisementVariable(settings.SearchText);
                }
                else
                {
                    SiteContext.Current.AdvertisementQuery = "NORESULTS";
                }
            }
            // Comma-separated option ids become colon-separated in analytics, e.g. "3,12" becomes
            // "3:12".
            if (settings.SearchOptionIds != null)
            {
                _webAnalytics.SearchOptionIds = settings.SearchOptionIds.Replace(",", ":");
            }
        }
        /// <summary>
        /// Loads the related-articles control for this category; article type ids that are not
        /// integers are skipped, and an empty setting applies no type filter.
        /// </summary>
        private void RenderRelatedArticles()
        {
            if (settings.ShowRelatedArticles)
            {
                ContentArticleList contentArticleListModule = (ContentArticleList)LoadControl("~/Modules/Article/ContentArticleList.ascx");
                if (contentArticleListModule != null)
                {
                    List<int> articleTypes = new List<int>();
                    if (!string.IsNullOrEmpty(settings.FilterRelatedArticlesByArticleTypeIds))
                    {
                        string[] articleTypeIds = settings.FilterRelatedArticlesByArticleTypeIds.Split(',');
                        foreach (string articleTypeId in articleTypeIds)
                        {
                            int value;
                            if (int.TryParse(articleTypeId, out value))
                            {
                                articleTypes.Add(value);
                            }
                        }
                    }
                    contentArticleListModule.ContentType = ContentType.Category;
                    contentArticleListModule.ContentId = settings.Category.Id;
                    contentArticleListModule.ArticlesTypes.AddRange(articleTypes);
                    phCategoryArticle.Controls.Add(contentArticleListModule);
                }
            }
        }

        private void RenderSearchCategoryProductCountMessage()
        {
            SearchService searchService = ServiceFactory.CreateService<SearchService>();
            divSearchCategoryProductCountMessage.Visible = false;
            string paragraph = settings.SearchCategoryParagraph;
            // A blank configured paragraph falls back to the default search-category template
            // script.
            if (string.IsNullOrEmpty(paragraph))
            {
                paragraph = ScriptingContent.GetSearchCategoryParagraphScript();
            }

            VerticalMatrixDetail matrixDetail = new VerticalMatrixDetail();
            // The vendor-compressed view reports the compressed product total (0 when absent);
            // other views use the searched product count.
            if (settings.RenderVendorCompressedMatrix)
            {
                matrixDetail.FilteredProductCount = _dataManager.TotalProductCountWhenVendorCompressed.HasValue ? _dataManager.TotalProductCountWhenVendorCompressed.Value : 0;
            }
            else
            {
                matrixDetail.FilteredProductCount = _dataManager.SearchedProductCount;
            }
            matrixDetail.CurrentPageProductCount = GetNumberOfSearchedRecordsInPage();
            matrixDetail.CategoryDescriptionSingular = settings.CategoryDescriptionSingular;
            matrixDetail.CategoryDescriptionPlural = settings.CategoryDescriptionPlural;
            matrixDetail.Category = settings.Category;
            matrixDetail.VendorCount = settings.UniqueVendors.Count;
            matrixDetail.SearchText = settings.SearchText;
            matrixDetail.SearchOption.AddRange(_searchCategoryService.GetSearchOptions(settings.SearchOptionIds));
            // Only top-level search groups, those without a parent group, are passed to the
            // template.
            matrixDetail.SearchGroup.AddRange(_searchCategoryService.GetSearchGroupsByCategoryId(settings.Category.Id).Where(x => !x.ParentSearchGroupId.HasValue));

            Processor processor = new Processor();
            Hashtable templateContext = null;
            string displayText = string.Empty;
            // The template reads matrixDetail through the "context" key.
            try
            {
                templateContext = new Hashtable();
                templateContext.Add("context", matrixDetail);
                displayText = processor.Process(paragraph, templateContext);
            }
            catch (TemplateProcessException ex)
            {
                templateContext = new Hashtable();
                templateContext.Add("context", matrixDetail);
                paragraph = ScriptingContent.GetSearchCategoryParagraphScript();
                displayText = processor.Process(paragraph, templateContext);
                Log.Error(ex, ex.Message);
            }

            if (!string.IsNullOrEmpty(displayText))
            {
                ltlSearchCategoryProductCountMessage.Text = displayText;
                divSearchCategoryProductCountMessage.Visible = true;
            }
        }

        /// <summary>
        /// Called from OnLoad when the module is not relevant, and from
        /// SetPagerValuesAfterRetrievingProducts when a search category has no results.
        /// </summary>
        private void SetSearchCategoryMessage()
        {
            string message = string.Empty;
            string title = settings.Category.Name;

            // With no search text, option filter or vendor filter, the default message is used and
            // the titles reset to the category name; any filter selects the no-results message.
            if (string.IsNullOrEmpty(settings.SearchText) && string.IsNullOrEmpty(settings.SearchOptionIds) && string.IsNullOrEmpty(settings.FilterVendorIds))
            {
                message = GetSetting("MatrixSearchCategoryDefaultMessage", string.Empty);
                if (settings.Category.IsSearchCategory)
                {
                    this.Title = title;
                    SiteContext.Current.Description = settings.Category.Description;
                    SiteContext.Current.CurrentPage.Title = title;
                }
            }
            else
            {
                message = GetSetting("MatrixSearchCategoryNoResultsMessage", string.Empty);
            }
            if (!string.IsNullOrEmpty(message))
            {
                // The "[search-category]" token becomes the category name, e.g. "No
                // [search-category] found" with category "Valves" gives "No Valves found".
                if (message.Contains("[search-category]"))
                {
                    message = message.Replace("[search-category]", title);
                }
                divVerticalMatrixModule.Visible = false;
                divSearchCategoryMessage.Visible = true;
                ltlSearchCategoryMessage.Text = message;
            }
            else
            {
                // Without a configured message nothing is shown, so the module is only marked
                // empty.
                _isEmpty = true;
            }
            _isEmptyForDependents = true;
            // Publishes a zero count; SetTabTitleProductCount checks for this key because both can
            // run in the same request.
            SiteContext.Current.Properties.Add("MatrixProductCount", 0);
        }

        /// <summary>
        /// Publishes the product count for tabs. With instance 42 and 17 products, key
        /// "42.TabTitle" gets "Products (17)", and MatrixProductCount is set to 17.
        /// </summary>
        private void SetTabTitleProductCount()
        {
            int mainMatrixProductCount;
            if (_dataManager.TotalProductCountWhenVendorCompressed.HasValue)
            {
                mainMatrixProductCount = _dataManager.TotalProductCountWhenVendorCompressed.Value;
            }
            else
            {
                mainMatrixProductCount = _dataManager.TotalProductCount;
            }
            string titleKey = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ModuleInstanceId, "TabTitle");
            string tabTitle = string.Format(CultureInfo.InvariantCulture, "Products ({0})", mainMatrixProductCount);
            SiteContext.Current.Properties.Add(titleKey, tabTitle);

            // The key may already exist when SetSearchCategoryMessage ran earlier in this request,
            // so the value is updated instead of added again.
            if (SiteContext.Current.Properties.ContainsKey("MatrixProductCount"))
            {
                SiteContext.Current.Properties["MatrixProductCount"] = mainMatrixProductCount;
            }
            else
            {
                SiteContext.Current.Properties.Add("MatrixProductCount", mainMatrixProductCount);
            }
        }
        /// <summary>
        /// Builds a sorted, readable URL for the selected search options. For SearchOptionIds
        /// "12,3,x" the valid ids sort to [3, 12], giving "/pfu/{fixed url id}/soids/3-12/{category
        /// name}/{option names joined by _}", plus "?vids=..." when a vendor filter exists.
        /// </summary>
        private void PopulateParameterizedFixedUrl()
        {
            string parameterizedFixedUrl = string.Empty;
            // With no search options, an empty URL is stored in SiteContext.
            if (!string.IsNullOrEmpty(settings.SearchOptionIds))
            {
                FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, settings.Category.Id);
                List<int> searchOptionIds = new List<int>();
                string[] searchOptionSplit = settings.SearchOptionIds.Split(',');
                foreach (string soid in searchOptionSplit)
                {
                    int soidValue;
                    if (int.TryParse(soid, out soidValue))
                    {
                        searchOptionIds.Add(soidValue);
                    }
                }
                searchOptionIds.Sort();
                string soids = string.Empty;
                foreach (int soid in searchOptionIds)
                {
                    soids = soids + soid + "-";
                }
                if (!string.IsNullOrEmpty(soids))
                {
                    // Removes the trailing separator, e.g. "3-12-" becomes "3-12".
                    soids = soids.Remove(soids.LastIndexOf("-", StringComparison.OrdinalIgnoreCase));
                }
                string soNames = string.Empty;
                foreach (int id in searchOptionIds)
                {
                    SearchOption so = _searchCategoryService.GetSearchOption(id);
                    if (so != null)
                    {
                        soNames = soNames + so.Name + "_";
                    }
                }
                if (!string.IsNullOrEmpty(soNames))
                {
                    soNames = soNames.Remove(soNames.LastIndexOf("_", StringComparison.OrdinalIgnoreCase));
                }
                string vids = !string.IsNullOrWhiteSpace(settings.FilterVendorIds) ? string.Format("?{0}={1}", "vids", settings.FilterVendorIds) : string.Empty;
                parameterizedFixedUrl = "/pfu/" + fixedUrl.Id + "/" + "soids" + "/" + soids + "/" + RemoveSpecialCharactors(settings.Category.Name) + "/" + RemoveSpecialCharactors(soNames) + vids;
            }
            SiteContext.Current.ParameterizedFixedUrl = parameterizedFixedUrl;
        }
        /// <summary>
        /// HTML-decodes the text before StringHelper formats it for the URL, so encoded entities in
        /// names become their plain characters first.
        /// </summary>
        private string RemoveSpecialCharactors(string text)
        {
            return StringHelper.FormatParameterizedUrlNames(Server.HtmlDecode(text));
        }

        /// <summary>
        /// The category service makes the first decision; if it says no, the module still renders
        /// when the category is set to show only for single-vendor search, or when it has a lead
        /// template or a legacy default-render value.
        /// </summary>
        private bool RenderCategoryRelatedModule()
        {
            bool isRelevant = _categoryService.RenderCategoryRelatedModule(settings.Category, settings.FilterVendorIds, settings.SearchOptionIds, settings.SearchText);
            if (!isRelevant)
            {
                CategoryParameter legaysDefaultCheckboxParameter = settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.LegacyDefaultMatrixModuleRender);
                CategoryParameter categoryLeadTemplateParameter = settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CategoryLeadTemplate);
                CategoryParameter singleVendorSearchMatrixModuleCategoryParameter = settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.ShowOnlyForSingleVendorSearch);

                if (singleVendorSearchMatrixModuleCategoryParameter != null && singleVendorSearchMatrixModuleCategoryParameter.ParameterValue == "True")
                {
                    isRelevant = true;
                }
                else if ((categoryLeadTemplateParameter != null && !string.IsNullOrEmpty(categoryLeadTemplateParameter.ParameterValue)) || (legaysDefaultCheckboxParameter != null && !string.IsNullOrEmpty(legaysDefaultCheckboxParameter.ParameterValue)))
                {
                    isRelevant = true;
                }
            }
            return isRelevant;
        }

        /// <summary>
        /// Either flag marks the provider empty for dependent modules.
        /// </summary>
        protected override void UpdateDependentModules()
        {
            if (IsEmpty || IsEmptyForDependent)
            {
                base.SetProviderEmpty();
            }
        }

        /// <summary>
        /// Returns null when there is no category; otherwise returns the category's metadata for
        /// the current page.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata contentMetadata = null;
            if (settings.Category != null)
            {
                ContentService contentService = ServiceFactory.CreateService<ContentService>();
                contentMetadata = contentService.GetContentMetadata((int)ContentType.Category, settings.Category.Id, SiteContext.Current.CurrentPage.Id);
            }
            return contentMetadata;
        }

        /// <summary>
        /// Uses the search title without vendor names as the last breadcrumb label when one exists;
        /// the breadcrumb cookie is written on each call.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            ObmeMex.BreadCrumb.BreadcrumbManager breadcrumbManager = new ObmeMex.BreadCrumb.BreadcrumbManager(this.Request, this.Response);
            string title = GetSearchTitle(false);
            if (!string.IsNullOrEmpty(title))
            {
                breadcrumbManager.PopulateBreadcrumbItemsUsingQueryString(title);
            }
            else
            {
                breadcrumbManager.PopulateBreadcrumbItemsUsingQueryString();
            }
            breadcrumbManager.SetBreadcrumbCookie();
            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }
    }
}
