/*
 * Turns an Elasticsearch category search into the page of product models, counts and vendor lists
 * the category matrix reads, and fills the page lazily on the first GetProducts call.
 * PopulateProducts runs the main search and, on a first relevancy page, a featured-product search.
 * It then turns the hits into ProductModel entries with their articles, specifications and
 * vendors, capped and de-duplicated by product id. With vendor compression the search first
 * aggregates vendors, pages over vendors instead of products, and then asks only for the products
 * of that page's vendors. Products the search did not return can be appended from the product
 * service when the page reaches past the search results, and the total grows to match.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Data.Entities.Parameters;
using Newtonsoft.Json;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Elastic.Core;
using System.Collections.Generic;
using System;
using VerticalPlatform.Core.Services.Request;
using System.Linq;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using System.Globalization;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult
{
    public class ElasticsearchDataManager : DataManager
    {
        /// <summary>
        /// Used when no sort order is set; whichever order is chosen is upper-cased before it goes
        /// into the request.
        /// </summary>
        const string AscendingKey = "ASC";
        /// <summary>
        /// ISO code of the country looked up for the localization filter in both search requests,
        /// unless Settings.DisableLocalizationFilter is set.
        /// </summary>
        const string DefaultCountryIsoCode = "US";
        /// <summary>
        /// Upper bound on the number of vendor buckets asked for in the compressed vendor
        /// aggregation; all vendor paging is then done in memory over these buckets.
        /// </summary>
        const int UniqueVendorSize = 100000;
        /// <summary>
        /// Built once by GetProducts and null until then, which PageProductCount depends on.
        /// </summary>
        ProductModelCollection _productModels;
        private ParameterManager _parameterManager;
        /// <summary>
        /// Comma-separated ids of the products on this page; empty until the search hits are turned
        /// into models, then extended with any missing products.
        /// </summary>
        string _productIds = string.Empty;
        /// <summary>
        /// Comma-separated vendor ids gathered alongside _productIds; null until PopulateProducts
        /// sets it.
        /// </summary>
        string _vendorIds;
        /// <summary>
        /// Product ids from the search's Hit aggregation, passed to the missing-product queries;
        /// stays empty when the result has no such aggregation.
        /// </summary>
        string _relevantProductIds = string.Empty;
        /// <summary>
        /// Search total plus any missing-product count, whereas _searchedProductCount keeps the
        /// search total alone.
        /// </summary>
        int _totalProductCount;
        int _searchedProductCount;
        bool _relatedArticlesExist;
        ElasticsearchService _elasticSearchService = ServiceFactory.CreateService<ElasticsearchService>();
        SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        ProductService _productService = ServiceFactory.CreateService<ProductService>();
        CountryDao _countryDao = new CountryDao();
        /// <summary>
        /// Vendor ids for the current page in compressed mode, built in GetSearchResults and reused
        /// by the featured search so both queries cover the same vendors.
        /// </summary>
        List<int> _pagedVendors;
        /// <summary>
        /// Every vendor bucket from the compressed aggregation with its name and product count;
        /// stays empty when compression is off.
        /// </summary>
        List<VendorDoc> _vendors = new List<VendorDoc>();

        public ElasticsearchDataManager(MatrixSettings matrixSettings) : base(matrixSettings)
        {
        }

        public override int TotalProductCount
        {
            get { return _totalProductCount; }
        }

        public override int SearchedProductCount
        {
            get { return _searchedProductCount; }
        }

        public override int PageProductCount
        {
            // Reads the collection GetProducts builds, so GetProducts has to run first.
            get { return _productModels.Count; }
        }

        public List<VendorDoc> Vendors
        {
            get { return _vendors; }
        }

        public override bool RelatedArticlesExist
        {
            get { return _relatedArticlesExist; }
        }

        public override ProductModelCollection GetProducts()
        {
            // Only the first call searches; later calls return the same collection without
            // searching again.
            if (_productModels == null)
            {
                _productModels = new ProductModelCollection();
                PopulateProducts();
            }

            return _productModels;
        }

        public override ParameterManager GetParameterManager()
        {
            if (_parameterManager == null)
            {
                // The manager captures _productIds and _vendorIds as they are at its first call,
                // often before PopulateProducts has set them; PopulateProducts later hands it the
                // final ids through LoadProductVendorParameters.
                _parameterManager = new ParameterManager(SiteContext.Current.Site.Id, Settings.Category.Id, _productIds, _vendorIds);
            }

            return _parameterManager;
        }

        /// <summary>
        /// Collects the vendor ids from every product's vendor list, keeping each id once in
        /// first-seen order, and joins them with commas; vendors 4,7 on one product and 7,9 on
        /// another give "4,7,9".
        /// </summary>
        private static String GetVendorIdString(ProductVendorsInformationCollection productVendorsInformationList)
        {
            List<int> vendorIdList = new List<int>();
            foreach (ProductVendorsInformation productVendorsInformation in productVendorsInformationList)
            {
                foreach (ProductVendorInformation productVendorInformation in productVendorsInformation.VendorInformation)
                {
                    if (!vendorIdList.Contains(productVendorInformation.Vendor.Id))
                    {
                        vendorIdList.Add(productVendorInformation.Vendor.Id);
                    }
                }
            }
            return vendorIdList.AsEnumerable().GetCommaSeparatedString(x => x);
        }

        /// <summary>
        /// Appends each id from contentIds that is not already in baseContentIds and keeps the base
        /// order, so base "1,2" and new "2,3" give "1,2,3". Candidates are trimmed only for the
        /// comparison and are appended as they were.
        /// </summary>
        private static string MergeContentIds(string baseContentIds, string contentIds)
        {
            string mergedContentIds = baseContentIds;
            string[] contentIdCollection = contentIds.Split(',');
            string[] baseContentIdCollection = baseContentIds.Split(',');
            foreach (string contentId in contentIdCollection)
            {
                if (!baseContentIdCollection.Contains(contentId.Trim()))
                {
                    mergedContentIds = mergedContentIds + "," + contentId;
                }
            }

            return mergedContentIds;
        }

        /// <summary>
        /// Copies the indexed product fields into a new Product on the model and returns its id,
        /// which the article and specification helpers stamp on their records.
        /// </summary>
        private static int PopulateProduct(ProductModel productModel, CategoryProductFieldsDocument productDocument)
        {
            productModel.Product = new Product();
            productModel.Product.CatalogNumber = productDocument.Catalog;
            productModel.Product.Id = productDocument.ContentId;
            productModel.Product.Name = productDocument.Name;
            productModel.Product.Rank = productDocument.Rank;
            productModel.Product.SearchRank = productDocument.SearchRank;
            productModel.Product.HasImage = productDocument.HasImage;
            return productModel.Product.Id;
        }

        private static void PopulateArticles(
            ProductModel productModel,
            ProductArticleDocument articleDocument,
            int productId)
        {
            var articleInformation = new ProductArticleInformation();
            articleInformation.ProductId = productId;
            articleInformation.ArticleCount = articleDocument.Count;
            articleInformation.ArticleTypeId = articleDocument.Id;
            articleInformation.ArticleTypeName = articleDocument.Name;
            productModel.ProductArticleInformationList.Add(articleInformation);
        }

        private static void PopulateVendor(
            ProductVendorInformation productVendorInformation,
            ProductVendorDocument vendorDocument,
            int siteId)
        {
            productVendorInformation.ProductVendor = new ProductVendor();
            productVendorInformation.ProductVendor.IsManufacturer = vendorDocument.Manufacturer;
            // The vendor document only carries the manufacturer flag, so the seller flag is taken
            // as its inverse.
            productVendorInformation.ProductVendor.IsSeller = !vendorDocument.Manufacturer;
            productVendorInformation.ProductVendor.VendorId = vendorDocument.ContentId;
            productVendorInformation.ProductVendor.LeadEnabled = vendorDocument.LeadEnabled;
            productVendorInformation.ProductVendor.ShowGetQuote = vendorDocument.ShowGetQuote;
            // Both the product-vendor record and the vendor are marked enabled whatever the
            // document holds.
            productVendorInformation.ProductVendor.Enabled = true;
            productVendorInformation.Vendor = new Vendor();
            productVendorInformation.Vendor.KeyWords = vendorDocument.Keywords;
            productVendorInformation.Vendor.Name = vendorDocument.Name;
            productVendorInformation.Vendor.SiteId = siteId;
            productVendorInformation.Vendor.Enabled = true;
            productVendorInformation.Vendor.Id = vendorDocument.ContentId;
        }

        private static void PopulateVendorInformation(
            ProductModel productModel,
            ProductVendorDocument vendorDocument,
            int siteId,
            List<int> vendorIdList)
        {
            var productVendorInformation = new ProductVendorInformation();
            PopulateVendor(productVendorInformation, vendorDocument, siteId);
            // vendorIdList is shared across all products on the page, so each vendor id goes in
            // once even when several products share that vendor; the product's own vendor list
            // still gets every entry.
            if (!vendorIdList.Contains(vendorDocument.ContentId))
            {
                vendorIdList.Add(vendorDocument.ContentId);
            }
            productModel.ProductVendorInformationList.Add(productVendorInformation);
        }

        private static void PopulateSpecification(
            ProductModel productModel,
            SpecificationDocument specificationDocument,
            int productId)
        {
            var specification = new Specification();
            specification.ContentId = productId;
            specification.ContentType = ContentType.Product;
            // A missing Enabled value in the document counts as enabled.
            specification.Enabled = specificationDocument.Enabled ?? true;
            specification.DisplayOptions = specificationDocument.DisplayOptions;
            specification.Id = specificationDocument.SpecificationId;
            specification.SpecificationTypeId = specificationDocument.SpecTypeId;
            specification.SpecificationValue = specificationDocument.Value;

            productModel.SpecificationList.Add(specification);
        }

        private void PopulateProducts()
        {
            // Replaces the collection GetProducts just created, so a new page starts empty.
            _productModels = new ProductModelCollection();
            var vendorIdList = new List<int>();
            var productIdList = new List<int>();
            var productCountToDisplay = 0;
            var featuredProducts = new List<CategoryProductHitDocument>();

            // With vendor compression the page size counts vendors, not products, so the product
            // cap is the per-page count squared: 10 records per page allows up to 100 products.
            if (Settings.VendorCompressionEnabled)
            {
                productCountToDisplay = Settings.NumberOfRecordsPerPage * Settings.NumberOfRecordsPerPage;
            }
            else
            {
                productCountToDisplay = Settings.NumberOfRecordsPerPage;
            }

            var products = GetSearchResults();
    
            // Featured products are fetched only for the first page of a relevancy-sorted search
            // that returned a max score, because that score sets their threshold.
            if (products.MaxScore != null && Settings.StartIndex == 1 && Settings.SortBy == "Relevancy")
            {
                featuredProducts = GetFeaturedSearchResults((double)products.MaxScore);
            }

            // Products of featured vendors go in first, then the full hit list; the id check in
            // GenerateProductModel stops the second pass from adding them again.
            if (Settings.VendorCompressionEnabled && Settings.FeaturedVendors != null && Settings.FeaturedVendors.Count > 0)
            {
                GenerateProductModel(products.Hits.Where(x => x.Fields.Vendors.Exists(vendor => Settings.FeaturedVendors.Contains(vendor.ContentId))).ToList(), productIdList, vendorIdList, productCountToDisplay, false);
                GenerateProductModel(products.Hits, productIdList, vendorIdList, productCountToDisplay, false);
            }
            else if (Settings.VendorCompressionEnabled)
            {
                GenerateProductModel(products.Hits, productIdList, vendorIdList, productCountToDisplay, false);
            }
            else
            {
                // Featured products lead the page and are flagged as featured; the regular hits
                // then fill the remaining slots, skipping any id already listed.
                GenerateProductModel(featuredProducts, productIdList, vendorIdList, productCountToDisplay, true);
                GenerateProductModel(products.Hits, productIdList, vendorIdList, productCountToDisplay, false);
            }

            _productIds = productIdList.GetCommaSeparatedString<int>();
            // Both counts start as the search total; PopulateMissingProducts may then add to
            // _totalProductCount only.
            _totalProductCount = products.Total;
            _searchedProductCount = products.Total;
            _vendorIds = vendorIdList.GetCommaSeparatedString<int>();
            // Has to run after _productIds and _vendorIds are set, because it merges the ids of
            // any added products into them.
            PopulateMissingProducts();
            // The search has already created the manager through DisplayMissingProducts, so this
            // refreshes it with the final product and vendor ids, missing products included.
            if (_parameterManager != null)
            {
                _parameterManager.LoadProductVendorParameters(_productIds, _vendorIds);
            }
        }

        /// <summary>
        /// Adds each document whose product id is new while fewer than productCountToDisplay
        /// products are listed. Because productIdList is shared across passes, the order of the
        /// passes decides which copy of a duplicate is kept and which products fit under the cap.
        /// </summary>
        private void GenerateProductModel(List<CategoryProductHitDocument> documentsList, List<int> productIdList, List<int> vendorIdList, int productCountToDisplay, bool isFeaturedProduct)
        {
            foreach (var productResultDocument in documentsList)
            {
                if (!productIdList.Contains(productResultDocument.Fields.ContentId) && productIdList.Count < productCountToDisplay)
                {
                    productIdList.Add(productResultDocument.Fields.ContentId);
                    AddProductToModel(productResultDocument, vendorIdList, isFeaturedProduct);
                }
            }
        }

        /// <summary>
        /// Builds one ProductModel from a hit, with product fields, article counts, disabled then
        /// enabled specifications, and vendors, and appends it to _productModels.
        /// </summary>
        private void AddProductToModel(CategoryProductHitDocument productResultDocument, List<int> vendorIdList, bool isFeaturedProduct)
        {
            var productModel = new ProductModel();
            int productId = PopulateProduct(productModel, productResultDocument.Fields);
            productModel.IsAdditionalProduct = false;

            // Once the flag is true it is not revisited. When a product has an article type with a
            // positive count, the flag takes the value of isFeaturedProduct, so only a featured
            // product with articles sets it to true.
            if (!_relatedArticlesExist)
            {
                if (productResultDocument.Fields.Articles.Where(x => x.Count > 0).Count() > 0)
                {
                    _relatedArticlesExist = isFeaturedProduct;
                }
            }

            if (isFeaturedProduct)
            {
                productModel.IsFeaturedProduct = isFeaturedProduct;
            }

            foreach (var articleDocument in productResultDocument.Fields.Articles)
            {
                PopulateArticles(productModel, articleDocument, productId);
            }

            // Either specification map may be absent from the index document; a null map just adds
            // no specifications.
            if (productResultDocument.Fields.Specifications.SearchDisabledSpecs != null)
            {
                foreach (var specificationDocument in productResultDocument.Fields.Specifications.SearchDisabledSpecs.Values)
                {
                    PopulateSpecification(productModel, specificationDocument, productId);
                }
            }

            if (productResultDocument.Fields.Specifications.SearchEnabledSpecs != null)
            {
                foreach (var specificationDocument in productResultDocument.Fields.Specifications.SearchEnabledSpecs.Values)
                {
                    PopulateSpecification(productModel, specificationDocument, productId);
                }
            }

            foreach (var vendorDocument in productResultDocument.Fields.Vendors)
            {
                PopulateVendorInformation(productModel, vendorDocument, SiteContext.Current.Site.Id, vendorIdList);
            }

            _productModels.Add(productModel);
        }

        private CategoryProductHitsDocument GetSearchResults()
        {
            CategoryProductResultDocument result = new CategoryProductResultDocument();
            CategoryProductHitsDocument hits = new CategoryProductHitsDocument();
            hits.Hits = new List<CategoryProductHitDocument>();
            CategorySearchAspectContentCollection aspectContents = new CategorySearchAspectContentCollection();
            SearchOptionCollection searchOptions = new SearchOptionCollection();

            // Search options and aspect contents apply only to search categories; other categories
            // send empty collections.
            if (Settings.Category.IsSearchCategory)
            {
                searchOptions = GetSearchOptions(Settings.SearchOptionIds);
                aspectContents = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(Settings.SearchAspectId);
            }

            var sortBySearchEnabledTypeSpec = false;
            // This call also creates the parameter manager through GetParameterManager, which the
            // multiplier helpers used in the request below read directly.
            var includeTotalProductData = DisplayMissingProducts();
            var sortBy = "Specification";

            // Sorting by a specification type sends "Specification" as the sort key, records
            // whether that spec type is search-enabled and turns off total product data; otherwise
            // the configured sort is used as it is.
            if (Settings.SortBySpecificationTypeId > 0)
            {
                sortBySearchEnabledTypeSpec = _productService.GetSpecificationType(Settings.SortBySpecificationTypeId).SearchEnabled;
                includeTotalProductData = false;
            }
            else
            {
                sortBy = Settings.SortBy;
            }

            // From is zero-based while Settings.StartIndex is one-based, so StartIndex 11 becomes
            // From 10.
            var searchRequest = new CategorySearchInformation()
            {
                Index = SiteContext.Current.Site.Code,
                SearchText = Settings.SearchText,
                From = Settings.StartIndex - 1,
                Size = Settings.NumberOfRecordsPerPage,
                CompletenessMultiplier = GetCompletenessMultiplier(),
                BusinessValueMultiplier = GetBusinessValueMultiplier(),
                SortBy = sortBy,
                SortOrder = (string.IsNullOrEmpty(Settings.SortOrderBy) ? AscendingKey : Settings.SortOrderBy).ToUpperInvariant(),
                Country = Settings.DisableLocalizationFilter ? null : _countryDao.GetCountryByIsoCode(DefaultCountryIsoCode),
                Category = Settings.Category,
                SortSpecTypeId = Settings.SortBySpecificationTypeId,
                SortBySearchEnabledSpec = sortBySearchEnabledTypeSpec,
                IncludeTotalProductData = includeTotalProductData,
                FilterVendorIds = Settings.FilterVendorIds,
                EnableShowInMatrixFilter = false
            };
            searchRequest.AspectContents.AddRange(aspectContents);
            searchRequest.SearchOptions.AddRange(searchOptions);

            // In compressed mode paging is done over vendors: all vendor buckets are fetched, the
            // page's vendors are chosen in memory, and only their products are searched.
            if (Settings.VendorCompressionEnabled) {
                _pagedVendors = new List<int>();
                var vendorRecords = _elasticSearchService.SearchCompressedVendors(searchRequest, UniqueVendorSize).Aggregations.Vendors.Buckets;
                var vendorString = vendorRecords.GetCommaSeparatedString<AggregationBucketDocument>(x => x.Term);
                // Names for all bucket vendors are looked up in one call; a vendor absent from
                // that lookup gets a null name.
                var vendorCollection = _productService.GetVendorsByIds(vendorString);
                var vendorIds = new List<int>();
                // The total reported for the page is the sum of the per-vendor bucket counts, not
                // the product query's own total.
                int totalCount = 0;

                foreach (var vendor in vendorRecords)
                {
                    vendorIds.Add(vendor.Term);
                    totalCount = totalCount + vendor.Count;

                    VendorDoc vendorDoc = new VendorDoc
                    {
                        Id = vendor.Term,
                        Name = vendorCollection.Where(x => x.Id == vendor.Term).Select(x => x.Name).FirstOrDefault(),
                        VendorProductCount = vendor.Count
                    };

                    _vendors.Add(vendorDoc);
                }

                if (Settings.FeaturedVendors != null && Settings.FeaturedVendors.Count > 0)
                {

                    // On page one the featured vendors come first and other vendors fill the rest,
                    // so with 10 per page and 2 featured vendors, 8 others are taken from From 0.
                    // At StartIndex 11, 10 - 2 = 8 other vendors are skipped and the next 10 are
                    // taken.
                    if (Settings.StartIndex == 1)
                    {
                        _pagedVendors.AddRange(Settings.FeaturedVendors);
                        _pagedVendors.AddRange(vendorIds.Where(x => !Settings.FeaturedVendors.Contains(x)).Skip(searchRequest.From).Take(searchRequest.Size - Settings.FeaturedVendors.Count).ToList());
                    }
                    else
                    {
                        // Later pages go on after the others that page one showed beside the featured vendors.
                        _pagedVendors.AddRange(vendorIds.Where(x => !Settings.FeaturedVendors.Contains(x)).Skip(searchRequest.From - Settings.FeaturedVendors.Count).Take(searchRequest.Size).ToList());
                    }
                }
                else
                {
                    // Without featured vendors the vendor list is paged directly by From and Size.
                    _pagedVendors.AddRange(vendorIds.Skip(searchRequest.From).Take(searchRequest.Size).ToList());
                }

                // When no vendor falls on this page, no product query is made and the empty hit
                // list set up above is returned.
                if (_pagedVendors.Count > 0)
                {
                    // From goes back to zero because the vendor list is already paged; the product
                    // query only has to cover the chosen vendors.
                    searchRequest.From = 0;
                    result = _elasticSearchService.SearchVendorCompressedProducts(searchRequest, _pagedVendors);
                    hits = result.Hits;
                    hits.Total = totalCount;
                    hits.MaxScore = result.Hits.MaxScore;
                }

            }
            else
            {
                result = _elasticSearchService.SearchFilteredCategoryProducts(searchRequest);
                hits = result.Hits;
            }

            // Only the Hit aggregation's terms are kept, as ids for the missing-product queries;
            // without that aggregation _relevantProductIds keeps its earlier value.
            if (result.Aggregations != null && result.Aggregations.Hit != null)
            {
                _relevantProductIds = result.Aggregations.Hit.Terms.GetCommaSeparatedString<AggregationBucketDocument>(x => x.Term);
            }

            return hits;
        }

        /// <summary>
        /// Runs a second search for featured products that score at least a share of the main
        /// search's top score, with the result count taken from parameters. In compressed mode the
        /// search is limited to the vendors paged by GetSearchResults, which must run first.
        /// </summary>
        private List<CategoryProductHitDocument> GetFeaturedSearchResults(double searchRelevanceScore)
        {
            List<CategoryProductHitDocument> featuredProducts;
            var aspectContents = new CategorySearchAspectContentCollection();
            var searchOptions = new SearchOptionCollection();

            if (Settings.Category.IsSearchCategory)
            {
                searchOptions = GetSearchOptions(Settings.SearchOptionIds);
                aspectContents = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(Settings.SearchAspectId);
            }


            // With a max score of 8.0 and a limit parameter of 75 the minimum score is 6.0; with
            // no usable parameter it is 0.
            double minScore = FeaturedRelevanceyScoreLimit(searchRelevanceScore);
            int itemCount = FeaturedItemCount();
            var searchInformation = new CategorySearchFeaturedProductInformation()
            {
                Index = SiteContext.Current.Site.Code,
                SearchText = Settings.SearchText,
                Size = itemCount,
                CompletenessMultiplier = GetCompletenessMultiplier(),
                BusinessValueMultiplier = GetBusinessValueMultiplier(),
                MinScore = minScore,
                Country = Settings.DisableLocalizationFilter ? null : _countryDao.GetCountryByIsoCode(DefaultCountryIsoCode),
                Category = Settings.Category,
                FilterVendorIds = Settings.FilterVendorIds,
                EnableShowInMatrixFilter = false
            };
            searchInformation.AspectContents.AddRange(aspectContents);
            searchInformation.SearchOptions.AddRange(searchOptions);


            if (Settings.VendorCompressionEnabled)
            {
                featuredProducts = _elasticSearchService.SearchVendorCompressedFeaturedProducts(searchInformation, _pagedVendors).Hits.Hits;
            } 
            else
            {
                featuredProducts = _elasticSearchService.SearchFeaturedProducts(searchInformation).Hits.Hits;
            }

            return featuredProducts;
        }

        /// <summary>
        /// Parses a comma-separated id list, skipping entries that are not integers and ids with no
        /// matching option; null or empty input gives an empty collection.
        /// </summary>
        private SearchOptionCollection GetSearchOptions(string searchOptionIds)
        {
            var searchOptionCollection = new SearchOptionCollection();
            if (!string.IsNullOrEmpty(searchOptionIds))
            {
                string[] searchOptionIdCollection = searchOptionIds.Split(',');
                foreach (string searchOptionId in searchOptionIdCollection)
                {
                    int optionId = 0;
                    if (int.TryParse(searchOptionId, out optionId))
                    {
                        var searchOption = _searchCategoryService.GetSearchOption(optionId);
                        if (searchOption != null)
                        {
                            searchOptionCollection.Add(searchOption);
                        }
                    }
                }
            }

            return searchOptionCollection;
        }

        private void PopulateMissingProducts()
        {
            // Missing products are added only for categories that are not search categories and
            // only when the category allows them.
            if (DisplayMissingProducts() && !Settings.Category.IsSearchCategory)
            {
                var offset = 0;
                var count = 0;
                var isFirstPage = true;
                var sortBy = Settings.SortBy;
                if (sortBy == "Relevancy") sortBy = null;
                // When the page reaches past the search results, count is how many page slots lie
                // beyond them and offset is where this page starts in the missing-product list.
                // With 25 results, 10 per page and EndIndex 30, count is 5 and offset is 1,
                // filling the last five slots of the first page that has any.
                if (Settings.EndIndex > _totalProductCount)
                {
                    offset = 1;
                    count = Settings.EndIndex - _totalProductCount;

                    // A page lying wholly past the results starts further in: EndIndex 40 gives
                    // count 15 and offset 15 - 10 + 1 = 6, and the page is not the first to hold
                    // missing products.
                    if (count > Settings.NumberOfRecordsPerPage)
                    {
                        offset = count - Settings.NumberOfRecordsPerPage + 1;
                        isFirstPage = false;
                    }
                }

                if (count > 0)
                {
                    var missingProducts = ProductService.GetMissingProductsForCategory(Settings.Category.Id, Settings.VendorId, offset, count, sortBy, SiteContext.Current.CurrentUser.Location, Settings.FilterVendorIds, Settings.SortBySpecificationTypeId, _relevantProductIds, Settings.SortOrderBy);

                    if (missingProducts.Count > 0)
                    {
                        PopulateProductModelCollection(missingProducts, isFirstPage);
                    }

                    // The total gains the full missing-product count the service reports, not just
                    // the products placed on this page.
                    _totalProductCount = _totalProductCount + missingProducts.TotalCount.Value;
                }
                else
                {
                    // When the page lies within the search results only the count is fetched, so
                    // the total still includes the missing products on later pages.
                    _totalProductCount = _totalProductCount + ProductService.GetMissingProductCountForCategory(Settings.Category.Id, SiteContext.Current.CurrentUser.Location, Settings.FilterVendorIds, _relevantProductIds);
                }
            }
        }

        /// <summary>
        /// Loads vendors, optional related articles and specifications for the missing products in
        /// bulk and merges their ids into _productIds and _vendorIds. It then appends the models
        /// built by the base GetProductModelCollection after the search hits.
        /// </summary>
        private void PopulateProductModelCollection(ProductCollection missingProducts, bool isFirstPage)
        {
            var productIds = missingProducts.GetCommaSeparatedString(x => x.Id);
            _productIds = MergeContentIds(_productIds, productIds);

            var productVendorsInformationCollection = ProductService.GetProductVendorsInformation(productIds, SiteContext.Current.CurrentUser.Location);
            var vendorIds = GetVendorIdString(productVendorsInformationCollection);
            _vendorIds = MergeContentIds(_vendorIds, vendorIds);

            ProductArticleInformationCollection productArticleInformationCollection = null;
            if (Settings.ShowRelatedArticles)
            {
                productArticleInformationCollection = GetProductArticleInformationList(productIds, Settings.FilterRelatedArticlesByArticleTypeIds);
            }
            var specificationCollection = ProductService.GetSpecifications(productIds, GetDisplaySpecificationTypeIds());
            _productModels.AddRange(GetProductModelCollection(missingProducts, productVendorsInformationCollection, specificationCollection, productArticleInformationCollection, isFirstPage));
        }

        /// <summary>
        /// Returns the given top score scaled by the category's limit percentage, or 0 when the
        /// parameter is missing or not a number; it reads _parameterManager directly, so the
        /// manager must already exist.
        /// </summary>
        private double FeaturedRelevanceyScoreLimit(double searchRelevanceScore)
        {
            double limitScore = 0;
            double returnScore = 0;
            double outVal;
            var parameter = _parameterManager.GetCategoryParameter(ParameterType.FeaturedRelevanceyScoreLimit);
            if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue) && double.TryParse(parameter.ParameterValue, out outVal))
            {
                limitScore = outVal;
                returnScore = (searchRelevanceScore * (limitScore / 100));
            }

            return returnScore;
        }

        /// <summary>
        /// Takes the featured count from the category parameter, falls back to the site parameter,
        /// and returns 0 when neither is set; a value that is not an integer makes int.Parse throw.
        /// </summary>
        private int FeaturedItemCount()
        {
            int count = 0;
            var parameter = _parameterManager.GetCategoryParameter(ParameterType.FeaturedItemCount);
            if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue))
            {
                count = int.Parse(parameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                var siteParameter = _parameterManager.GetSiteParameter(ParameterType.SiteFeaturedItemCount);
                if (!string.IsNullOrEmpty(siteParameter))
                {
                    count = int.Parse(siteParameter, CultureInfo.CurrentCulture);
                }
            }

            return count;
        }

        /// <summary>
        /// Reads a percentage from the category parameter, else from the site parameter, else uses
        /// 100, and returns it as a factor: 150 gives 1.5 and the default gives 1.0.
        /// </summary>
        private double GetCompletenessMultiplier()
        {
            int multiplier = 100;
            var parameter = _parameterManager.GetCategoryParameter(ParameterType.ElasticCompletenessMultiplier);
            if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue))
            {
                multiplier = int.Parse(parameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                var siteParameter = _parameterManager.GetSiteParameter(ParameterType.ElasticCompletenessMultiplier);
                if (!string.IsNullOrEmpty(siteParameter))
                {
                    multiplier = int.Parse(siteParameter, CultureInfo.CurrentCulture);
                }
            }

            return multiplier / 100.00;
        }

        /// <summary>
        /// Uses the same lookup and scaling as GetCompletenessMultiplier, but for the business
        /// value parameter, so 80 gives 0.8.
        /// </summary>
        private double GetBusinessValueMultiplier()
        {
            int multiplier = 100;
            var parameter = _parameterManager.GetCategoryParameter(ParameterType.ElasticBVMultiplier);
            if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue))
            {
                multiplier = int.Parse(parameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            else
            {
                var siteParameter = _parameterManager.GetSiteParameter(ParameterType.ElasticBVMultiplier);
                if (!string.IsNullOrEmpty(siteParameter))
                {
                    multiplier = int.Parse(siteParameter, CultureInfo.CurrentCulture);
                }
            }

            return multiplier / 100.00;
        }

        /// <summary>
        /// Missing products are shown unless the category parameter says otherwise; bool.Parse
        /// accepts only true or false in any letter case and throws on anything else. During a
        /// search this is the call that creates the parameter manager.
        /// </summary>
        private bool DisplayMissingProducts()
        {
            var enableMissingProducts = false;
            var parameter = GetParameterManager().GetCategoryParameter(ParameterType.EnableMissingProductDisplay);
            if (parameter != null)
            {
                enableMissingProducts = bool.Parse(parameter.ParameterValue);
            }
            else
            {
                enableMissingProducts = true;
            }

            return enableMissingProducts;
        }
    }
}
