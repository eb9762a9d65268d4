/*
 * Builds the per-request configuration of a product matrix module by merging query string values,
 * module instance settings, category parameters and site parameters, and falls back to hard-coded
 * defaults where nothing is set. Both constructors run PopulateMatrixSettings in a fixed order:
 * the query string pass (which can resolve Category from "catid"), loading of the site and
 * category parameter lists, module instance settings, vendor compression and page size, then one
 * configuration flag. The overload PopulatePropertiesFromParameters(DataManager) is not called by
 * the constructors; it fills the display flags, action texts, scoring multipliers and featured
 * count. The two search request objects are built lazily on their first read and cached, so
 * StartIndex, paging and MaxSearchScore must be in place before that read. The class also
 * accumulates timestamped performance messages and event load times as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using MelraDex.Web;
using VerticalPlatform.Core.Data.Collections;
using System.Text;

namespace ObmeMex.Modules.Matrix
{
    public class MatrixSettings
    {
        /// <summary>
        /// Services are created once per instance through ServiceFactory; _categoryService also
        /// serves the Category lookups, the parameter reads and DisplayMissingProducts.
        /// </summary>
        SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        /// <summary>
        /// Starts empty at construction and is handed out as this same instance by UniqueVendors.
        /// </summary>
        VendorCollection _uniqueVendors = new VendorCollection();
        /// <summary>
        /// Used only to look up a specification type when sorting by specification.
        /// </summary>
        ProductService _productService = ServiceFactory.CreateService<ProductService>();
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        /// <summary>
        /// Loaded once in PopulateMatrixSettings after the query string pass, then read by the
        /// vendor compression and page size steps instead of calling the services again.
        /// </summary>
        SiteParameterCollection _siteParameters;
        CategoryParameterCollection _categoryParameters;
        /// <summary>
        /// Backing fields for the lazily built search requests; null means "build on next read".
        /// </summary>
        CategorySearchInformation _categorySearchInformation;
        CategorySearchFeaturedProductInformation _categorySearchFeaturedProductInformation;
        /// <summary>
        /// Supplies the per-instance query string keys for sort and sort order, so it has to exist
        /// before PopulatePropertiesFromQueryString runs.
        /// </summary>
        MatrixKeys _matrixKeys;
        StringBuilder _performanceMessages = new StringBuilder();
        StringBuilder _eventLoadTimes = new StringBuilder();
        /// <summary>
        /// Either the collection passed to the constructor or one loaded from ModuleService; every
        /// GetSetting call reads from it.
        /// </summary>
        ModuleInstanceSettingsCollection _settings;

        public Category Category { get; set; }
        /// <summary>
        /// Treated as 1-based by PopulateSearchInformation, which sends StartIndex - 1 as the
        /// search offset; nothing in this class assigns it.
        /// </summary>
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public int CurrentMatrixPageNumber { get; set; }
        /// <summary>
        /// Set only when the "vendor" query value parses as an integer; otherwise it stays null.
        /// </summary>
        public int? VendorId { get; set; }
        /// <summary>
        /// Assigned only when the "page" query value parses; otherwise it keeps its default of 0.
        /// </summary>
        public int CurrentPageNumber { get; set; }
        /// <summary>
        /// Result of PopulateNumberOfRecordsPerPage; it becomes the Size of the main search
        /// request.
        /// </summary>
        public int NumberOfRecordsPerPage { get; set; }
        public int AllSpecificationDisplayLength { get; set; }
        /// <summary>
        /// Taken from the "said" query value when it parses; otherwise it stays 0.
        /// </summary>
        public int SearchAspectId { get; set; }
        public bool DirectClickThrough { get; set; }
        public bool ShowCatalogNumber { get; set; }
        public bool EnableShowInMatrixFilter { get; set; }
        public bool ShowAllProductsAction { get; set; }
        public bool ShowCheckBoxes { get; set; }
        public bool ShowManufacturer { get; set; }
        public bool ShowSpecifications { get; set; }
        public bool ShowLinkToItemDetailPage { get; set; }
        public bool ShowImages { get; set; }
        public bool ShowImagesForFeatured { get; set; }
        public bool ShowVendorSpecifications { get; set; }
        public bool ShowRelatedArticles { get; set; }
        public bool ShowPrices { get; set; }
        public bool ShowModelCount { get; set; }
        /// <summary>
        /// At most one of the three search mode flags is switched on, chosen in priority order by
        /// PopulatePropertiesFromModuleInstanceSettings.
        /// </summary>
        public bool EnableFullTextSearch { get; set; }
        public bool EnableElasticSearch { get; set; }
        public bool EnableSqlElasticSearch { get; set; }
        public bool DisableLocalizationFilter { get; set; }
        public bool DisableColumnBasedMatrixSort { get; set; }
        public bool ProductsAvailableWithAction { get; set; }
        public ThumbImagesSize ThumbImageSize { get; set; }
        /// <summary>
        /// Holds either "Right" or "Left" once PopulatePropertiesFromParameters(DataManager) has
        /// run.
        /// </summary>
        public String CheckBoxAlignment { get; set; }
        /// <summary>
        /// After the query string pass this is never null or empty; it defaults to "Relevancy".
        /// </summary>
        public String SortBy { get; set; }
        public String SortOrderBy { get; set; }
        public int SortBySpecificationTypeId { get; set; }
        public string BlankSpecificationText { get; set; }
        public string PrimaryLeadActionText { get; set; }
        public string SecondaryLeadActionText { get; set; }
        public string ActionsTurnedOffText { get; set; }
        public string DirectClickThroughActionText { get; set; }
        /// <summary>
        /// Empty string rather than null after the query string pass, "-1" when "vendor" is not
        /// numeric, or the raw "vids" or "vendor" text.
        /// </summary>
        public string FilterVendorIds { get; set; }
        public string FilterRelatedArticlesByArticleTypeIds { get; set; }
        public string SearchText { get; set; }
        public string SelectedItemsActionText { get; set; }
        public string SearchOptionIds { get; set; }
        public bool RetrieveUniqueVendors { get; set; }
        public bool DisplayCategoryImage { get; set; }        
        public bool DisplayPriceAndNoLeadText { get; set; }
        public string ShowMoreVersionsText { get; set; }
        public bool DisplayRatings { get; set; }
        public bool EnableSortByName { get; set; }
        public bool EnableSortByVendor { get; set; }
        public bool EnableSortByPrice { get; set; }
        public bool ShowVendorAddress { get; set; }        
        public String ChildProductIds { get; set; }
        public bool ProductView { get; set; }
        public bool VendorCompressionEnabled { get; set; }
        public bool ProductRowLevelClickThroughTrackingEnabled { get; set; }
        public int VendorCompressionPageSize { get; set; }
        public int VendorCompressionInitialCount { get; set; }
        public int VendorCompressionExpandCount { get; set; }
        public bool RetrieveVendorCompressedExpandedProducts { get; set; }
        /// <summary>
        /// Percent values from parameters divided by 100, so 100 percent gives 1.0.
        /// </summary>
        public double CompletenessMultiplier { get; set; }
        public double BusinessValueMultiplier { get; set; }
        /// <summary>
        /// Must be set before the featured search request is first read, because it is the base for
        /// the minimum score cutoff.
        /// </summary>
        public double? MaxSearchScore { get; set; }
        /// <summary>
        /// Zero unless a category or site parameter supplies a count.
        /// </summary>
        public int FeaturedItemCount { get; set; }
        /// <summary>
        /// Falls back to Int32.MaxValue when the setting is absent or not an integer.
        /// </summary>
        public int ProductTitleDisplayLength { get; set; }

        public bool DisableScriptingContribution { get; set; }
        public int MaxProductsWhenDisablingScriptingContribution { get; set; }
        public string FeaturedProductsHeaderText { get; set; }

        public string MatrixTitleSearchOptionIds { get; set; }
        public bool LoadNewMatrixMarkup { get; set; }

        /// <summary>
        /// The first get builds the request from the current property values and caches it; later
        /// changes to paging or sort don't reach it unless the setter replaces it or sets it to
        /// null to force a rebuild.
        /// </summary>
        public CategorySearchInformation CategorySearchInformation
        {
            get
            {
                if (_categorySearchInformation == null)
                {
                    _categorySearchInformation = PopulateSearchInformation();
                }
                return _categorySearchInformation;
            }
            set
            {
                _categorySearchInformation = value;
            }
        }

        /// <summary>
        /// Built the same way; the builder also reads CategorySearchInformation, so the first read
        /// here builds and caches the main request too.
        /// </summary>
        public CategorySearchFeaturedProductInformation CategorySearchFeaturedProductInformation
        {
            get
            {
                if (_categorySearchFeaturedProductInformation == null)
                {
                    _categorySearchFeaturedProductInformation = PopulateSearchFeaturedProductInformation();
                }
                return _categorySearchFeaturedProductInformation;
            }
            set
            {
                _categorySearchFeaturedProductInformation = value;
            }
        }

        /// <summary>
        /// Recomputed on every read, with a category service call each time. No parameter gives
        /// true; any search category or vendor compressed matrix forces false. Example: parameter
        /// "True" on a normal category with no compression yields true.
        /// </summary>
        public bool DisplayMissingProducts
        {
            get
            {
                bool results = false;

                BaseParameter displayEmptyParameter = _categoryService.GetCategoryParameter(Category.Id,ParameterType.MatrixDisplayMissingProducts);
                if (displayEmptyParameter != null)
                {
                    // bool.Parse throws a FormatException for any value other than "True" or
                    // "False" (case-insensitive, surrounding whitespace allowed).
                    results = bool.Parse(displayEmptyParameter.ParameterValue);
                } else
                {
                    results = true;
                }

                if (Category.IsSearchCategory)
                {
                    results = false;
                }

                if (RenderVendorCompressedMatrix)
                {
                    // We want to turn off displaying missing products since the featured products are already displayed.
                    results = false;
                }
                return results;
            }
        }        

        public string CategoryDescriptionSingular { get; set; }
        /// <summary>
        /// True only when no vendor filter is set, the "vcmpv" product view is off, vendor
        /// compression and Elasticsearch are both enabled, and the category is a search category or
        /// search text is present. Example: compression on, Elasticsearch on, no "vids", SearchText
        /// "pumps" gives true. It is evaluated on each read, so its value depends on how far
        /// population has gone.
        /// </summary>
        public bool RenderVendorCompressedMatrix
        {
            get
            {
                bool results = false;
                if (String.IsNullOrEmpty(FilterVendorIds) && ! ProductView && VendorCompressionEnabled && EnableElasticSearch)
                {
                    if (Category.IsSearchCategory || !String.IsNullOrEmpty(SearchText))
                    {
                        results = true;
                    }
                }
                return results;
            }
        }
        public string CategoryDescriptionPlural { get; set; }
        public string SearchCategoryParagraph { get; set; }


        public SearchPerformance SearchPerformance { get; set; }

        /// <summary>
        /// Returns the same collection instance created at construction.
        /// </summary>
        public VendorCollection UniqueVendors
        {
            get
            {
                return _uniqueVendors;
            }
        }

        /// <summary>
        /// MatrixSettings is a collection of the matrix settings.
        /// </summary>
        public MatrixSettings(int moduleInstanceId, ModuleInstanceSettingsCollection settings)
        {
            // Without a categoryId, Category must come from the "catid" query value; if that
            // fails, Category stays null and the later Category.Id reads fail.
            PopulateMatrixSettings(moduleInstanceId, settings);
        }

        /// <summary>
        /// MatrixSettings is a collection of the matrix settings for a Matrix Module.
        /// </summary>
        public MatrixSettings(int moduleInstanceId, int categoryId, ModuleInstanceSettingsCollection settings)
        {
            // Setting Category before population makes the query string pass skip the "catid"
            // lookup.
            Category = _categoryService.GetById(categoryId);
            PopulateMatrixSettings(moduleInstanceId, settings);
        }

        /// <summary>
        /// Order matters: the query pass needs _matrixKeys and sets Category, the parameter lists
        /// need Category, and the page size step reads RenderVendorCompressedMatrix, which needs
        /// EnableElasticSearch from the module settings.
        /// </summary>
        private void PopulateMatrixSettings(int moduleInstanceId, ModuleInstanceSettingsCollection settings)
        {
            _matrixKeys = new MatrixKeys(moduleInstanceId);

            // A null collection means the settings are loaded for this module instance from
            // ModuleService.
            if (settings == null)
            {
                ModuleService moduleService = ServiceFactory.CreateService<ModuleService>();
                _settings = moduleService.GetModuleInstanceSettings(moduleInstanceId);
            }
            else
            {
                _settings = settings;
            }

            // Must run before the parameter loads, because it may resolve Category from the query
            // string.
            PopulatePropertiesFromQueryString();

            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            _siteParameters = siteService.GetSiteParameterListBySiteId(SiteContext.Current.Site.Id);
            _categoryParameters = _categoryService.GetCategoryParametersByCategoryId(Category.Id);

            // Module settings come before the parameter step so that EnableElasticSearch is
            // already set when the page size checks the vendor compressed matrix.
            PopulatePropertiesFromModuleInstanceSettings();
            PopulatePropertiesFromParameters();
            PopulateOtherProperties();
        }

        public SiteParameterCollection SiteParameters
        {
            get
            {
                return _siteParameters;
            }
        }

        public CategoryParameterCollection CategoryParameters
        {
            get
            {
                return _categoryParameters;
            }
        }

        /// <summary>
        /// Vendor compression comes first because the page size step can replace its result with
        /// VendorCompressionPageSize.
        /// </summary>
        private void PopulatePropertiesFromParameters()
        {
            PopulateVendorCompressionSettings();
            PopulateNumberOfRecordsPerPage();
        }

        /// <summary>
        /// Precedence is a non-empty category SystemPageSize parameter, otherwise the "PageSize"
        /// module setting (default "40"). Unparsable or zero results become 40. Example: a category
        /// value of "abc" skips the module setting entirely, leaves 0 and ends at 40. Negative
        /// numbers pass through unchanged.
        /// </summary>
        private void PopulateNumberOfRecordsPerPage()
        { 
            int pageSize = 0;
            CategoryParameter currentNumRecords = _categoryParameters.Where(p => p.ParameterType == ParameterType.SystemPageSize).FirstOrDefault();
            if (currentNumRecords != null && !String.IsNullOrEmpty(currentNumRecords.ParameterValue))
            {
                int pSize = 0;
                if (int.TryParse(currentNumRecords.ParameterValue, out pSize))
                {
                    pageSize = pSize;
                }
            } else
            {
                String currentPageSize = GetSetting("PageSize","40");

                int cSize = 0;
                if (int.TryParse(currentPageSize, out cSize))
                {
                    pageSize = cSize;
                }
            }

            if (pageSize == 0)
            {
                pageSize = 40;
            }

            // RenderVendorCompressedMatrix requires VendorCompressionEnabled, so the compression
            // page size has already been filled in, with 10 as its fallback.
            if (RenderVendorCompressedMatrix)
            {
                pageSize = VendorCompressionPageSize;
            }

            NumberOfRecordsPerPage = pageSize;
        }

        /// <summary>
        /// Returns the stored value whenever the name is present, even if it is empty; the default
        /// applies only when the name is absent.
        /// </summary>
        public string GetSetting(string settingName, string defaultValue)
        {
            String result = defaultValue;
            if (_settings.Contains(settingName))
            {
                return _settings[settingName].Value;
            }
            return result;
        }

        private void PopulatePropertiesFromQueryString()
        {
            // Skipped when the constructor has already set Category from its categoryId.
            if (Category == null)
            {
                int categoryId = 0;
                if (Int32.TryParse(HttpContext.Current.Request.QueryString["catid"], out categoryId))
                {
                    Category = _categoryService.GetById(categoryId);
                }
            }

            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[_matrixKeys.SortByKey]))
            {
                SortBy = HttpContext.Current.Request.QueryString[_matrixKeys.SortByKey];
                // The ordinal StartsWith needs a lowercase prefix. Example: "specificationtype42"
                // loses the prefix and parses to 42. A non-numeric suffix leaves
                // SortBySpecificationTypeId at 0 while SortBy keeps the raw text.
                if (!String.IsNullOrEmpty(SortBy) && SortBy.StartsWith("specificationtype", StringComparison.Ordinal))
                {
                    int specificationTypeId = 0;
                    if (Int32.TryParse(SortBy.ToLower(CultureInfo.InvariantCulture).Replace("specificationtype", String.Empty), out specificationTypeId))
                    {
                        SortBySpecificationTypeId = specificationTypeId;
                    }
                }
            }

            // Any value other than "desc", compared case-insensitively, keeps ascending order.
            SortOrderBy = "ASC";
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[_matrixKeys.SortOrderKey]) && HttpContext.Current.Request.QueryString[_matrixKeys.SortOrderKey].ToLowerInvariant() == "desc")
            {
                SortOrderBy = "DESC";
            }

            int pageNumberInt = 1;
            if (Int32.TryParse(HttpContext.Current.Request.QueryString["page"], out pageNumberInt))
            {
                CurrentPageNumber = pageNumberInt;
            }

            // HasDefaultCategorySearchText reads Category.Id, so Category must already be set at
            // this point.
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["search"]) || HasDefaultCategorySearchText())
            {
                if (!EnableFullTextSearch)
                {
                    // When only the category default search text triggered this branch, the
                    // "search" query value is absent and SearchText becomes null.
                    SearchText = HttpContext.Current.Request.QueryString["search"];

                    if (String.IsNullOrEmpty(SortBy))
                    {
                        SortBy = "Relevancy";
                    }
                }
            }

            // Reset to empty first so the "vendor" check below can tell that no "vids" value was
            // given.
            FilterVendorIds = String.Empty;
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vids"]))
            {
                FilterVendorIds = HttpContext.Current.Request.QueryString["vids"];
            }

            // Only "true" or "false" (case-insensitive) change it; any other value leaves product
            // view off.
            ProductView = false;
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vcmpv"]))
            {
                bool decideProductView = false;
                if (bool.TryParse(HttpContext.Current.Request.QueryString["vcmpv"],out decideProductView))
                {
                    ProductView = decideProductView;
                }
            }
            
            int searchAspectId = -1;
            if (int.TryParse(HttpContext.Current.Request.QueryString["said"], out searchAspectId))
            {
                SearchAspectId = searchAspectId;
            }

            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["soids"]))
            {
                SearchOptionIds = HttpContext.Current.Request.QueryString["soids"];
            }

            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["mtsoids"]))
            {
                MatrixTitleSearchOptionIds = HttpContext.Current.Request.QueryString["mtsoids"];
            }

            // A numeric "vendor" sets VendorId and becomes the filter only when "vids" was empty.
            // A non-numeric value replaces any filter with "-1". Example: vendor=abc&vids=5,6
            // gives FilterVendorIds "-1".
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vendor"]))
            {
                int vendorId;
                if (Int32.TryParse(HttpContext.Current.Request.QueryString["vendor"], out vendorId))
                {
                    VendorId = vendorId;

                    if (String.IsNullOrEmpty(FilterVendorIds))
                    {
                        FilterVendorIds = HttpContext.Current.Request.QueryString["vendor"];
                    }
                }
                else
                {
                    FilterVendorIds = "-1";
                }
            }

            // don't let the search only based on querystring alter sort with search text setting.
            if (!String.IsNullOrEmpty(SearchOptionIds) || HasDefaultCategorySearchOptions())
            {
                if (String.IsNullOrEmpty(SortBy) && !EnableFullTextSearch)
                {
                    SortBy = "Relevancy";
                }
            }

            //No search performed so set sort by default.
            if (String.IsNullOrEmpty(SortBy))
            {
                // Final fallback that guarantees SortBy is set no matter which query values were
                // present.
                SortBy = "Relevancy";
            }
        }

        /// <summary>
        /// Fetches the category parameters from the service directly, because _categoryParameters
        /// is not loaded until after the query string pass.
        /// </summary>
        private bool HasDefaultCategorySearchOptions()
        {
            bool results = false;
            CategoryParameterCollection categoryParameters = _categoryService.GetCategoryParametersByCategoryId(Category.Id);
            CategoryParameter soIdsParameter = categoryParameters.Where(cp => cp.ParameterType == ParameterType.SearchOptionIdList).FirstOrDefault();
            if (soIdsParameter != null && !String.IsNullOrEmpty(soIdsParameter.ParameterValue))
            {
                results = true;
            }


            return results;
        }

        /// <summary>
        /// Fetches the parameters directly for the same reason; only a non-empty SearchText
        /// parameter counts.
        /// </summary>
        private bool HasDefaultCategorySearchText()
        {
            bool results = false;

            CategoryParameterCollection categoryParameters = _categoryService.GetCategoryParametersByCategoryId(Category.Id);
            CategoryParameter searchTextParameter = categoryParameters.Where(cp => cp.ParameterType == ParameterType.SearchText).FirstOrDefault();
            if (searchTextParameter != null && !String.IsNullOrEmpty(searchTextParameter.ParameterValue))
            {
                results = true;
            }

            return results;
        }

        /// <summary>
        /// Every flag test compares against the exact, case-sensitive string "True". Example: a
        /// stored "true" leaves ShowCatalogNumber false.
        /// </summary>
        private void PopulatePropertiesFromModuleInstanceSettings()
        {
            if (GetSetting("VerticalMatrixDisplayCatalogNumber", "False") == "True")
            {
                ShowCatalogNumber = true;
            }

            if (GetSetting("MatrixDisplayAllProductsAction", "False") == "True")
            {
                ShowAllProductsAction = true;
            }

            FilterRelatedArticlesByArticleTypeIds = GetSetting("VerticalMatrixFilterRelatedContentByArticleTypes", String.Empty);

            // The else-if chain enables only the first matching mode. Example: with both full-text
            // and Elasticsearch set to "True", only EnableFullTextSearch is set, which also turns
            // RenderVendorCompressedMatrix off.
            if (GetSetting("MatrixEnableFullTextSearch", "False") == "True")
            {
                EnableFullTextSearch = true;
            }
            else if (GetSetting("MatrixEnableElasticSearch", "False") == "True")
            {
                EnableElasticSearch = true;
            }
            else if (GetSetting("MatrixEnableSqlElasticSearch", "False") == "True")
            {
                EnableSqlElasticSearch = true;
            }

            if (GetSetting("MatrixDisableLocalizationFilter", "False") == "True")
            {
                DisableLocalizationFilter = true;
            }

            if (GetSetting("MatrixDisableColumnBasedMatrixSort", "False") == "True")
            {
                DisableColumnBasedMatrixSort = true;
            }

            if (GetSetting("MatrixDisplayCategoryImage", "False") == "True")
            {
                DisplayCategoryImage = true;
            }

            // A stored empty or whitespace-only value is present, so GetSetting returns it; this
            // check restores the default text.
            String showMoreVersionsText = GetSetting("MatrixShowMoreVersionsText", "Show More Versions");
            if(!string.IsNullOrWhiteSpace(showMoreVersionsText))
            {
                ShowMoreVersionsText = showMoreVersionsText;
            }
            else
            {
                ShowMoreVersionsText = "Show More Versions";
            }


            // These three sort options default to on when the setting is absent, but any stored
            // value other than "True" turns them off.
            if (GetSetting("VerticalMatrixEnableSortByName", "True") == "True")
            {
                EnableSortByName = true;
            }

            if (GetSetting("VerticalMatrixEnableSortByVendor", "True") == "True")
            {
                EnableSortByVendor = true;
            }

            if (GetSetting("VerticalMatrixEnableSortByPrice", "True") == "True")
            {
                EnableSortByPrice = true;
            }

            if (GetSetting("ProductRowLevelClickThroughTrackingEnabled", "False") == "True")
            {
                ProductRowLevelClickThroughTrackingEnabled = true;
            }

            SearchCategoryParagraph = GetSetting("SearchCategoryParagraph", String.Empty);

            // Needs Category, which has to be resolved by now.
            PopulateDisplayRatingSettings();

            int productTitleDisplayLength;
            // The default is Int32.MaxValue written in invariant culture; a stored value that
            // doesn't parse also ends at Int32.MaxValue.
            if(int.TryParse(GetSetting("VerticalMatrixProductTitleDisplayLength", Int32.MaxValue.ToString(CultureInfo.InvariantCulture)), out productTitleDisplayLength))
            {
                ProductTitleDisplayLength = productTitleDisplayLength;
            }
            else
            {
                ProductTitleDisplayLength = Int32.MaxValue;
            }            

            if (GetSetting("VerticalMatrixDisableScriptingContribution", "False") == "True")
            {
                DisableScriptingContribution = true;
            }

            int maxProductsWhenDisablingScriptingContribution;
            if(int.TryParse(GetSetting("VerticalMatrixMaxProductsDisableScriptingContribution", Int32.MaxValue.ToString(CultureInfo.InvariantCulture)), out maxProductsWhenDisablingScriptingContribution))
            {
                MaxProductsWhenDisablingScriptingContribution = maxProductsWhenDisablingScriptingContribution;
            }
            else
            {
                MaxProductsWhenDisablingScriptingContribution = Int32.MaxValue;
            }

            // Fills the CustomBeTheFirstToWriteAReview property declared at the end of the class;
            // whitespace falls back to the fixed text.
            String CustomBeTheFirstToWriteAReviewText = GetSetting("CustomBeTheFirstToWriteAReviewText", "Be The First To Write A Review");
            if (!string.IsNullOrWhiteSpace(CustomBeTheFirstToWriteAReviewText))
            {
                CustomBeTheFirstToWriteAReview = CustomBeTheFirstToWriteAReviewText;
            }
            else
            {
                CustomBeTheFirstToWriteAReview = "Be The First To Write A Review";
            }

            String CustomWriteAReviewText = GetSetting("CustomWriteAReviewText", "Write A Review");
            if (!string.IsNullOrWhiteSpace(CustomWriteAReviewText))
            {
                CustomWriteAReview = CustomWriteAReviewText;
            }
            else
            {
                CustomWriteAReview = "Write A Review";
            }

            // Same exact "True" comparison as the other module flags.
            if (GetSetting("VerticalMatrixLoadNewMatrixMarkup", "False") == "True")
            {
                LoadNewMatrixMarkup = true;
            }
        }

        /// <summary>
        /// Ratings are shown only when the module setting is "True" and the category parameter
        /// parses as a boolean; that parameter's value then decides. Example: module "True" and
        /// category "False" gives false; a missing category parameter leaves DisplayRatings false.
        /// </summary>
        private void PopulateDisplayRatingSettings()
        {
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();

            if (GetSetting("VerticalMatrixDisplayRatings", "False") == "True")
            {
                CategoryParameter ratingOverideParameter = categoryService.GetCategoryParameter(Category.Id, ParameterType.MatrixAllowCategoryOverideDisplayRating);
                bool allowOveride = false;
                if (ratingOverideParameter != null && !String.IsNullOrEmpty(ratingOverideParameter.ParameterValue) && bool.TryParse(ratingOverideParameter.ParameterValue, out allowOveride))
                {
                    DisplayRatings = allowOveride;
                }
            }
        }

        private void PopulateOtherProperties()
        {
            // Copies a configuration switch so both search request builders can pass it on.
            EnableShowInMatrixFilter = Configuration.ConsiderShowInMatrixSetting;
        }

        /// <summary>
        /// Separate from construction and must be called by the owner before the display flags,
        /// action texts, multipliers, FeaturedItemCount or the category descriptors are used. The
        /// int.Parse calls throw on non-integer values such as "80%" or "0.8".
        /// </summary>
        public void PopulatePropertiesFromParameters(DataManager dataManager)
        {
            //get the shared parameter values
            DisplayStatus showMatrixCheckboxParameter = dataManager.GetParameterManager().GetSiteDisplayStatusParameter(ParameterType.SiteDisplayMatrixCheckboxes);

            // there is an opposite way to setting the value.  Here we turn things on based on a "show on" rather than a "hide from"
            ShowCheckBoxes = true;
            if (showMatrixCheckboxParameter.ToString() == DisplayStatus.On.ToString())            
            {
                ShowCheckBoxes = false;
            }

            // Same inverted rule for each display status read below: a status of On hides the
            // element, and any other status leaves it shown.
            DisplayStatus showManufacturerParameter = dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.CategoryDisplayMatrixManufacturer);
            ShowManufacturer = true;
            if (showManufacturerParameter.ToString() == DisplayStatus.On.ToString())
            {
                ShowManufacturer = false;
            }

            DisplayStatus showSpecificationsParameter = dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.CategoryDisplayMatrixDescription);
            ShowSpecifications = true;
            if (showSpecificationsParameter.ToString() == DisplayStatus.On.ToString())
            {
                ShowSpecifications = false;
            }

            DisplayStatus showLinkToItemDetailPageParameter = dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.CategoryDisplayMatrixItemLink);
            ShowLinkToItemDetailPage = true;
            if (showLinkToItemDetailPageParameter.ToString() == DisplayStatus.On.ToString())
            {
                ShowLinkToItemDetailPage = false;
            }           

            BlankSpecificationText = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryMatrixBlankSpecificationText);

            DisplayStatus imageDisplayStatusParameter = dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.CategoryDisplayMatrixImages);
            ShowImages = true;
            if (imageDisplayStatusParameter.ToString() == DisplayStatus.On.ToString())
            {
                ShowImages = false;
            }
            // Only the exact string "True" turns on images for featured items; otherwise the flag
            // keeps its current value.
            string featuredItemsImageDisplayStatusParameter = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryFeaturedItemOverrideImageDisplay);
            if ((!String.IsNullOrEmpty(featuredItemsImageDisplayStatusParameter)) && (featuredItemsImageDisplayStatusParameter.ToString() == "True"))
            {
                ShowImagesForFeatured = true;
            }

            // Only the exact value "Left" moves the checkboxes; anything else, including "left",
            // keeps "Right".
            string checkboxAlignmentParameter = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryMatrixCheckboxAlignment);
            CheckBoxAlignment = "Right";
            if(!String.IsNullOrEmpty(checkboxAlignmentParameter) && checkboxAlignmentParameter == "Left")
            {
                CheckBoxAlignment = "Left";
            }

            String showVendorSpecifications = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryDisplayVendorSpecifications);

            ShowVendorSpecifications = true;
            if (!String.IsNullOrEmpty(showVendorSpecifications))
            {
                // Only the value "0" hides vendor specifications; any other non-empty value or a
                // missing value keeps them shown.
                if (showVendorSpecifications == 0.ToString(CultureInfo.InvariantCulture))
                {
                    ShowVendorSpecifications = false;
                }
            }

            // Medium is used unless a value is present, in which case MediaService maps the text
            // to a size.
            String thumbimageSize = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryThumbImageSize);
            ThumbImageSize = ThumbImagesSize.Medium;
            if (!string.IsNullOrEmpty(thumbimageSize))
            {
                MediaService mediaService = ServiceFactory.CreateService<MediaService>();
                ThumbImageSize = mediaService.GetThumbImageSize(thumbimageSize);
            }

            DisplayStatus showRelatedArticlesParameter = dataManager.GetParameterManager().GetHierarchicalCategoryDisplayStatusParameter(ParameterType.CategoryDisplayMatrixRelatedArticles);
            ShowRelatedArticles = true;
            if (showRelatedArticlesParameter.ToString() == DisplayStatus.On.ToString())
            {
                ShowRelatedArticles = false;
            }

            // Each action text below falls back to a fixed English label when its parameter is
            // empty.
            String primaryActionText = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryPrimaryLeadActionText);
            if (!String.IsNullOrEmpty(primaryActionText))
            {
                PrimaryLeadActionText = primaryActionText;
            }
            else
            {
                PrimaryLeadActionText = "Get Quote";
            }

            string directClickThroughActionText = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryDirectClickThroughActionText);
            if (!String.IsNullOrEmpty(directClickThroughActionText))
            {
                DirectClickThroughActionText = directClickThroughActionText;
            }
            else
            {
                DirectClickThroughActionText = "Request Info";
            }

            // Uses a whitespace check, so a blank site value also gets the default header.
            String featuredProductsHeaderText = dataManager.GetParameterManager().GetSiteParameter(ParameterType.FeaturedProductsHeaderText);
            if (! string.IsNullOrWhiteSpace(featuredProductsHeaderText))
            {
                FeaturedProductsHeaderText = featuredProductsHeaderText;
            }else
            {
                FeaturedProductsHeaderText = "Featured products";
            }


            String selectAllActionText = dataManager.GetParameterManager().GetHierarchicalCategoryParameter(ParameterType.CategoryMatrixSelectedItemsText);
            if (!String.IsNullOrEmpty(selectAllActionText))
            {
                SelectedItemsActionText = selectAllActionText;
            }
            else
            {
                SelectedItemsActionText = "Get Quote";
            }

            String secondaryActionText = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SiteCategoryMatrixSecondaryActionText);

            if (!String.IsNullOrEmpty(secondaryActionText))
            {
                SecondaryLeadActionText = secondaryActionText;
            }
            else
            {
                SecondaryLeadActionText = "Get Quote";
            }

            // Read at category level using Category.Id.
            DirectClickThrough = dataManager.GetParameterManager().GetBooleanParameterValue(ContentType.Category, Category.Id, ParameterType.CategoryMatrixDirectClickThrough);

            String dispMatrixSpecLength = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SiteDisplayMatrixSpecExtent);
            // Stays Int32.MaxValue when the site parameter is missing or not an integer.
            AllSpecificationDisplayLength = int.MaxValue;
            if (!String.IsNullOrEmpty(dispMatrixSpecLength))
            {
                int specificationExtent = 0;
                if (int.TryParse(dispMatrixSpecLength, out specificationExtent))
                {
                    AllSpecificationDisplayLength = specificationExtent;
                }
            }

            String actionsTurndOffText = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SitewideMatrixTurnedOffActionText);
            if (String.IsNullOrEmpty(actionsTurndOffText))
			{
				actionsTurndOffText = "Inquire";
			}
            this.ActionsTurnedOffText = actionsTurndOffText;

            // Only the exact site value "1" turns on the model count.
            if (dataManager.GetParameterManager().GetSiteParameter(ParameterType.SiteMatrixFilterEnabled) == "1")
            {
                ShowModelCount = true;
            }

            var matrixShowProduct = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SiteCategoryMatrixHideProductPrice);

            ShowPrices = true;
            // Prices are hidden only when the site parameter is exactly "True" and the current
            // user is not authenticated.
            if (matrixShowProduct == "True" && !SiteContext.Current.CurrentUser.Authenticated)
            {
                ShowPrices = false;
            }

            // if this is a search catgory we don't fill the unique vendors browse as prescribed by the parameter
            // we look at the search index and see where vendors are popular based off the current search term
            // and computer the unique vendor set to that
            if (Category.IsSearchCategory && String.IsNullOrEmpty(FilterVendorIds))
            {
                //set retrieve unique vendors
                CategoryParameter matrixBrowseDisplayBrandParameter = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.MatrixBrowseDisplayBrandCategory);
                // RetrieveUniqueVendors is set only when the parameter exists and parses as a
                // boolean; otherwise it keeps its prior value.
                if (matrixBrowseDisplayBrandParameter != null)
                {
                    bool matrixBrowseDisplayBrand = false;
                    if (Boolean.TryParse(matrixBrowseDisplayBrandParameter.ParameterValue, out matrixBrowseDisplayBrand))
                    {
                        RetrieveUniqueVendors = matrixBrowseDisplayBrand;
                    }
                }
            }

            //Set relevance percentage
            int percentage = 100;
            // The category value wins, then the site value of the same parameter type, then 100.
            CategoryParameter relevancePercentageParameter = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.CategoryMatrixRelevancePercentage);
            if (relevancePercentageParameter != null && !String.IsNullOrEmpty(relevancePercentageParameter.ParameterValue))
            {
                percentage = int.Parse(relevancePercentageParameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                string relevancePercentageValue = dataManager.GetParameterManager().GetSiteParameter(ParameterType.CategoryMatrixRelevancePercentage);
                if (!String.IsNullOrEmpty(relevancePercentageValue))
                {
                    percentage = int.Parse(relevancePercentageValue, CultureInfo.CurrentCulture);
                }
            }
            // Divides by 100.0 to get a double. Example: 80 gives 0.8 and 150 gives 1.5.
            CompletenessMultiplier = percentage / 100.0;

            //Set Business value multiplier.
            int bvPercentage = 100;
            // Same category-then-site lookup, with the same parameter type at both levels and 100
            // as the fallback.
            CategoryParameter bvPercentageParameter = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.SearchScoringBusinessValueMultiplier);
            if (bvPercentageParameter != null && !String.IsNullOrEmpty(bvPercentageParameter.ParameterValue))
            {
                bvPercentage = int.Parse(bvPercentageParameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                string relevancePercentageValue = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SearchScoringBusinessValueMultiplier);
                if (!String.IsNullOrEmpty(relevancePercentageValue))
                {
                    bvPercentage = int.Parse(relevancePercentageValue, CultureInfo.CurrentCulture);
                }
            }
            BusinessValueMultiplier = bvPercentage / 100.0;            

            //Set Featured items count to display
            int featuredItemCount = 0;
            // Unlike the multipliers, the site fallback here uses a different parameter type from
            // the category one; with neither set, the count stays 0.
            CategoryParameter featuredItemCountParameter = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.CategoryNumberOfFeaturedProducts);
            if (featuredItemCountParameter != null && !String.IsNullOrEmpty(featuredItemCountParameter.ParameterValue))
            {
                featuredItemCount = int.Parse(featuredItemCountParameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                string featuredItemCountParameterValue = dataManager.GetParameterManager().GetSiteParameter(ParameterType.SiteNumberOfFeaturedProducts);
                if (!String.IsNullOrEmpty(featuredItemCountParameterValue))
                {
                    featuredItemCount = int.Parse(featuredItemCountParameterValue, CultureInfo.CurrentCulture);
                }
            }
            FeaturedItemCount = featuredItemCount;

            // Each descriptor is assigned only when its parameter exists, so it can stay null.
            CategoryParameter categoryDescSingular = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.CategoryMatrixDescriptorSingular);
            if(categoryDescSingular != null)
            {
                CategoryDescriptionSingular = categoryDescSingular.ParameterValue;
            }
            CategoryParameter categoryDescPlural = dataManager.GetParameterManager().GetCategoryParameter(ParameterType.CategoryMatrixDescriptorPlural);
            if (categoryDescPlural != null)
            {
                CategoryDescriptionPlural = categoryDescPlural.ParameterValue;
            }
        }

        /// <summary>
        /// Reads the cached parameter lists only. The counts are filled only when the enabled
        /// parameter exists and parses, even when it parses as false; otherwise
        /// VendorCompressionEnabled stays false and the three counts stay 0.
        /// </summary>
        private void PopulateVendorCompressionSettings()
        {
            CategoryParameter vendorCompressionEnabledParameter = 
                (from p in _categoryParameters
                 where p.ParameterType == ParameterType.MatrixVendorComparisonEnabled
                 select p).FirstOrDefault();

            bool vendorCompressionEnabledValue;
            if (vendorCompressionEnabledParameter != null && bool.TryParse(vendorCompressionEnabledParameter.ParameterValue, out vendorCompressionEnabledValue))
            {
                VendorCompressionEnabled = vendorCompressionEnabledValue;

                int vendorCompressionInitialCountValue;
                CategoryParameter vendorCompressionInitialCountParameter =
                    (from p in _categoryParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonMaxLeadingProductsDisplayed
                     select p).FirstOrDefault();

                int vendorCompressionInitialCount = 2;
                // Category value first, then the site value, then 2. Example: no category value
                // and a site value of "3" gives 3.
                if (vendorCompressionInitialCountParameter != null && int.TryParse(vendorCompressionInitialCountParameter.ParameterValue, out vendorCompressionInitialCountValue))
                {
                    vendorCompressionInitialCount = vendorCompressionInitialCountValue;
                }
                else
                {
                    SiteParameter siteVendorCompressionInitialCountParameter =
                    (from p in _siteParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonMaxLeadingProductsDisplayed
                     select p).FirstOrDefault();
                    if (siteVendorCompressionInitialCountParameter != null && int.TryParse(siteVendorCompressionInitialCountParameter.ParameterValue, out vendorCompressionInitialCountValue))
                    {
                        vendorCompressionInitialCount = vendorCompressionInitialCountValue;
                    }
                }
                VendorCompressionInitialCount = vendorCompressionInitialCount;

                int vendorCompressionExpandCountValue;
                CategoryParameter vendorCompressionExpandCountParameter = 
                    (from p in _categoryParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonProductsPerVendorShowMore
                     select p).FirstOrDefault();
                // Same lookup order for the expand count, defaulting to 5.
                int vendorCompressionExpandCount = 5;
                if (vendorCompressionExpandCountParameter != null && int.TryParse(vendorCompressionExpandCountParameter.ParameterValue, out vendorCompressionExpandCountValue))
                {
                    vendorCompressionExpandCount = vendorCompressionExpandCountValue;
                }
                else
                {
                    SiteParameter siteVendorCompressionExpandCountParameter =
                    (from p in _siteParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonProductsPerVendorShowMore
                     select p).FirstOrDefault();
                    if (siteVendorCompressionExpandCountParameter != null && int.TryParse(siteVendorCompressionExpandCountParameter.ParameterValue, out vendorCompressionExpandCountValue))
                    {
                        vendorCompressionExpandCount = vendorCompressionExpandCountValue;
                    }
                }
                VendorCompressionExpandCount = vendorCompressionExpandCount;

                int vendorCompressionPageSizeValue;
                CategoryParameter vendorCompressionPageSizeParameter =
                    (from p in _categoryParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonPageSizeParameter
                     select p).FirstOrDefault();
                // Same lookup order for the page size, defaulting to 10;
                // PopulateNumberOfRecordsPerPage uses it when the vendor compressed matrix is
                // rendered.
                int vendorCompressionPageSize = 10;
                if (vendorCompressionPageSizeParameter != null && int.TryParse(vendorCompressionPageSizeParameter.ParameterValue, out vendorCompressionPageSizeValue))
                {
                    vendorCompressionPageSize = vendorCompressionPageSizeValue;
                }
                else
                {
                    SiteParameter siteVendorCompressionPageSizeParameter =
                    (from p in _siteParameters
                     where p.ParameterType == ParameterType.MatrixVendorComparisonPageSizeParameter
                     select p).FirstOrDefault();
                    if (siteVendorCompressionPageSizeParameter != null && int.TryParse(siteVendorCompressionPageSizeParameter.ParameterValue, out vendorCompressionPageSizeValue))
                    {
                        vendorCompressionPageSize = vendorCompressionPageSizeValue;
                    }
                }
                VendorCompressionPageSize = vendorCompressionPageSize;
            }
        }
        
        /// <summary>
        /// PopulateSearchInformation gets the search information from the populated category settings.
        /// </summary>
        private CategorySearchInformation PopulateSearchInformation()
        {
            CategorySearchAspectContentCollection searchAspectContents = new CategorySearchAspectContentCollection();
            SearchOptionCollection searchOptions = new SearchOptionCollection();

            // Search options and aspect contents are fetched only for search categories; otherwise
            // the empty collections are added.
            if (Category.IsSearchCategory)
            {
                searchOptions = _searchCategoryService.GetSearchOptionsFromIdsList(SearchOptionIds);
                searchAspectContents = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(SearchAspectId);
            }

            // A specification sort sends "Specification" plus the type id and its SearchEnabled
            // flag; any other sort passes SortBy through. Example: SortBy "specificationtype42"
            // sends "Specification" with SortSpecTypeId 42.
            bool sortBySearchEnabledSpec = false;
            string sortBy = "Specification";
            if (SortBySpecificationTypeId > 0)
            {
                sortBySearchEnabledSpec = _productService.GetSpecificationType(SortBySpecificationTypeId).SearchEnabled;
            }
            else {
                sortBy = SortBy;
            }

            CategorySearchInformation categorySearchInformation = new CategorySearchInformation();
            categorySearchInformation.Index = SiteContext.Current.Site.Code;
            categorySearchInformation.SearchText = SearchText;
            // Converts the 1-based StartIndex to a 0-based offset. Example: StartIndex 41 with 40
            // per page gives From 40.
            categorySearchInformation.From = StartIndex - 1;
            categorySearchInformation.Size = NumberOfRecordsPerPage;
            categorySearchInformation.CompletenessMultiplier = CompletenessMultiplier;
            categorySearchInformation.BusinessValueMultiplier = BusinessValueMultiplier;
            categorySearchInformation.Debug = false;
            categorySearchInformation.SortBy = sortBy;
            // SortOrderBy is always "ASC" or "DESC" after the query pass, so this sends "asc" or
            // "desc".
            categorySearchInformation.SortOrder = SortOrderBy.ToLowerInvariant();
            // The user's country is added as a filter unless localization filtering is disabled.
            if (!DisableLocalizationFilter)
            {
                categorySearchInformation.Country = SiteContext.Current.CurrentUser.Country;
            }
            categorySearchInformation.Category = Category;
            categorySearchInformation.SortSpecTypeId = SortBySpecificationTypeId;
            categorySearchInformation.SortBySearchEnabledSpec = sortBySearchEnabledSpec;
            categorySearchInformation.FilterVendorIds = FilterVendorIds;
            categorySearchInformation.EnableShowInMatrixFilter = EnableShowInMatrixFilter;
            categorySearchInformation.AspectContents.AddRange(searchAspectContents);
            categorySearchInformation.SearchOptions.AddRange(searchOptions);

            return categorySearchInformation;
        }

        /// <summary>
        /// PopulateSearchFeaturedProductInformation gets the search information from the populated category settings.
        /// </summary>
        private CategorySearchFeaturedProductInformation PopulateSearchFeaturedProductInformation()
        {
            CategorySearchAspectContentCollection searchAspectContents = new CategorySearchAspectContentCollection();
            SearchOptionCollection searchOptions = new SearchOptionCollection();

            if (Category.IsSearchCategory)
            {
                searchOptions = _searchCategoryService.GetSearchOptionsFromIdsList(SearchOptionIds);
                searchAspectContents = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(SearchAspectId);
            }

            //Set relevance cutoff percentage
            double maxScoreToCutoff = 0;
            double minRelevanceScore = 0;

            var relevanceCutOffParameter = _categoryService.GetCategoryParameter(Category.Id, ParameterType.CategoryMinAcceptableItemRelevanceScore);

            // The cutoff is the given percent of MaxSearchScore. Example: MaxSearchScore 12.5 and
            // a parameter of "40" give 5.0. A missing or unparsable parameter, or a null
            // MaxSearchScore, leaves it at 0.
            if (relevanceCutOffParameter != null && !String.IsNullOrEmpty(relevanceCutOffParameter.ParameterValue) && double.TryParse(relevanceCutOffParameter.ParameterValue, out minRelevanceScore))
            {
                if (MaxSearchScore.HasValue)
                {
                    maxScoreToCutoff = MaxSearchScore.Value * (minRelevanceScore / 100.0);
                }
            }

            CategorySearchFeaturedProductInformation categorySearchInformation = new CategorySearchFeaturedProductInformation();
            categorySearchInformation.Index = SiteContext.Current.Site.Code;
            categorySearchInformation.SearchText = SearchText;
            categorySearchInformation.Size = FeaturedItemCount;
            categorySearchInformation.CompletenessMultiplier = CompletenessMultiplier;
            categorySearchInformation.BusinessValueMultiplier = BusinessValueMultiplier;
            categorySearchInformation.Debug = false;
            categorySearchInformation.MinScore = maxScoreToCutoff;
            if (!DisableLocalizationFilter)
            {
                categorySearchInformation.Country = SiteContext.Current.CurrentUser.Country;
            }
            categorySearchInformation.Category = Category;
            categorySearchInformation.AspectContents.AddRange(searchAspectContents);
            categorySearchInformation.SearchOptions.AddRange(searchOptions);
            categorySearchInformation.FilterVendorIds = FilterVendorIds;            
            categorySearchInformation.EnableShowInMatrixFilter = EnableShowInMatrixFilter;
            // Reading the main property here builds and caches the main request if needed, which
            // fixes its paging and sort at this moment; DisableScripts is copied from that request
            // and is not set in this class.
            categorySearchInformation.DisableScripts = CategorySearchInformation.DisableScripts;
            return categorySearchInformation;
        }

        public void LogPerformanceMessage(string message)
        {
            // Each entry gets a local time stamp with milliseconds and a trailing comma on its own
            // line. Example: "14:03:07.125 - Loaded products, ".
            _performanceMessages.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " - " + message + ", ");
        }

        public string PerformanceMessage
        {
            get
            {
                return _performanceMessages.ToString();
            }
        }

        public void LogEventLoadTime(int time, string logEvent)
        {
            // Entries are appended on one line with no time stamp. Example: LogEventLoadTime(120,
            // "Render") adds "Time : 120, Event : Render; ".
            _eventLoadTimes.Append("Time : " + time.ToString() + ", Event : " + logEvent + "; ");
        }

        public string EventLoadTimes
        {
            get
            {
                return _eventLoadTimes.ToString();
            }
        }

        /// <summary>
        /// Filled from module instance settings; a blank setting falls back to fixed English text.
        /// </summary>
        public string CustomBeTheFirstToWriteAReview { get; set; }
        public string CustomWriteAReview { get; set; }
    }
}
