/*
 * Builds one page of the product matrix from Elasticsearch hit documents. GetProducts runs
 * PopulateProducts once: it asks the search service for regular hits and, when a maximum search
 * score is known, for featured hits. Each hit becomes a ProductModel with its articles,
 * specifications, vendors and a location-filtered price. It works in one of two modes: plain
 * paging capped at NumberOfRecordsPerPage, or a vendor-compressed mode that pages over
 * manufacturers and keeps a few products per manufacturer. The search helpers fill the per-vendor
 * dictionaries and id strings that AddProductToModel and the later loaders read, so the searches
 * must run before any model is built. The class also writes results back into Settings and
 * SiteContext.Current, including MaxSearchScore, UniqueVendors, review ids and the search panel
 * vendor ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Results are cached in fields after the first GetProducts call, so changes made to Settings
    /// afterwards have no effect on the same instance.
    /// </summary>
    public class ElasticsearchNewDataManager : DataManager
    {
        private const string AscendingKey = "ASC";
        /// <summary>
        /// Passed as the size argument to SearchCompressedVendors. The vendor buckets it returns
        /// are then paged in memory with info.From and info.Size.
        /// </summary>
        private const int UniqueVendorSize = 100000;

        /// <summary>
        /// Comma-separated content ids of every product put on the page. PopulateProducts builds it
        /// from the search hits, and MergeContentIds later extends it with missing products. The
        /// parameter manager, ActionManager, compression groups, search options and ratings all
        /// read it.
        /// </summary>
        private string _productIds = string.Empty;
        /// <summary>
        /// Filled only from the Hit aggregation in non-compressed mode. It stays empty in
        /// vendor-compressed mode and is passed to both missing-product queries.
        /// </summary>
        private string _relevantProductIds = string.Empty;
        /// <summary>
        /// An empty value here means "not yet loaded". If the category parameter is absent, the
        /// lookup is therefore repeated on every access.
        /// </summary>
        private string _defaultSearchText = string.Empty;
        /// <summary>
        /// Same lazy-load rule as _defaultSearchText: an empty collection triggers another lookup.
        /// </summary>
        private SearchOptionCollection _defaultSearchOptions = new SearchOptionCollection();
        private CategorySearchAspectContentCollection _defaultSearchAspectContentCollection = new CategorySearchAspectContentCollection();
        /// <summary>
        /// Stays null until GetProducts runs. PageProductCount dereferences it, so that property
        /// needs GetProducts to have been called first.
        /// </summary>
        private ProductModelCollection _productModels;
        private ParameterManager _parameterManager;
        /// <summary>
        /// Comma-separated distinct vendor ids collected while building models.
        /// PopulateProductModelCollection extends it with the vendors of missing products.
        /// </summary>
        private string _vendorIds;
        /// <summary>
        /// Starts as the hit total and then grows by the missing-product count.
        /// _searchedProductCount keeps the raw hit total.
        /// </summary>
        private int _totalProductCount;
        private int _searchedProductCount;
        /// <summary>
        /// Stays null unless the vendor-compressed search returns at least one vendor bucket.
        /// Otherwise it holds the sum of those buckets' product counts.
        /// </summary>
        private int? _totalProductCountWhenVendorCompressed;
        /// <summary>
        /// Maps a vendor id to the product count of its aggregation bucket. It is filled only in
        /// vendor-compressed mode and read by AddProductToModel for ProductCountFromVendor.
        /// </summary>
        private Dictionary<int, int> _productsCountForVendor = new Dictionary<int, int>();
        /// <summary>
        /// Maps a manufacturer id to the content ids placed on the page for it, from both featured
        /// and compressed hits. Non-featured models get it as RenderedProductsForVendor.
        /// </summary>
        private Dictionary<int, List<int>> _productsListForVendor = new Dictionary<int, List<int>>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        /// <summary>
        /// Becomes true once any added product has an article type with a positive count while
        /// ShowRelatedArticles is on. It never resets within an instance.
        /// </summary>
        private bool _relatedArticlesExist;

        public ElasticsearchNewDataManager(MatrixSettings matrixSettings) : base(matrixSettings)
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

        /// <summary>
        /// Counts every model on the page: featured, search-derived and missing products.
        /// </summary>
        public override int PageProductCount
        {
            get { return _productModels.Count; }
        }

        public override int? TotalProductCountWhenVendorCompressed
        {
            get { return _totalProductCountWhenVendorCompressed; }
        }

        public override bool RelatedArticlesExist
        {
            get { return _relatedArticlesExist; }
        }

        /// <summary>
        /// True only when the CloseMatchOnly parameter value is exactly "True". An ordinal,
        /// case-sensitive comparison means "true" does not count. When it is true,
        /// LoadDefaultCategorySearchParameters adds no default search criteria.
        /// </summary>
        private bool ShowAllProducts
        {
            get
            {
                CategoryParameter parameter = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CloseMatchOnly);
                return (parameter != null && parameter.ParameterValue == "True");
            }
        }

        /// <summary>
        /// Lazily reads the SearchText category parameter. An empty or missing value leaves the
        /// cache empty, so later reads look it up again.
        /// </summary>
        private string DefaultSearchText
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultSearchText))
                {
                    CategoryParameter parameter = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.SearchText);
                    if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue))
                    {
                        _defaultSearchText = parameter.ParameterValue;
                    }
                }
                return _defaultSearchText;
            }
        }

        /// <summary>
        /// Lazily resolves the SearchOptionIdList parameter through _searchCategoryService. If the
        /// service returns an empty collection, the next access queries again.
        /// </summary>
        private SearchOptionCollection DefaultSearchOptions
        {
            get
            {
                if (!_defaultSearchOptions.Any())
                {
                    CategoryParameter parameter = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.SearchOptionIdList);
                    if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue))
                    {
                        _defaultSearchOptions = _searchCategoryService.GetSearchOptions(parameter.ParameterValue);
                    }
                }
                return _defaultSearchOptions;
            }
        }

        /// <summary>
        /// The DefaultSearchAspectId parameter must parse as an int; a non-numeric value leaves the
        /// collection empty. Results are appended to the existing collection rather than replacing
        /// it.
        /// </summary>
        private CategorySearchAspectContentCollection DefaultSearchAspectContentCollection
        {
            get
            {
                if (!_defaultSearchAspectContentCollection.Any())
                {
                    CategoryParameter parameter = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.DefaultSearchAspectId);
                    int searchAspectId;
                    if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue) && int.TryParse(parameter.ParameterValue, out searchAspectId))
                    {
                        _defaultSearchAspectContentCollection.AddRange(_searchCategoryService.GetSearchAspectContentsBySearchAspectId(searchAspectId));
                    }
                }
                return _defaultSearchAspectContentCollection;
            }
        }

        /// <summary>
        /// Collects distinct vendor ids across all products in first-seen order. For example,
        /// products with vendors [5,7] and [7,9] give 5, 7, 9.
        /// </summary>
        private static string GetVendorIdString(ProductVendorsInformationCollection productVendorsInformationList)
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
            return StringHelper.GetCommaSeparatedString<int>(vendorIdList.AsEnumerable<int>(), x => x);
        }

        /// <summary>
        /// Appends to baseContentIds each id from contentIds that the base list lacks. Candidates
        /// are trimmed for the comparison but appended untrimmed. Example: base "1,2" and ids "2,3"
        /// yield "1,2,3".
        /// </summary>
        private static string MergeContentIds(string baseContentIds, string contentIds)
        {
            string tmpContentIds = baseContentIds;
            string[] searchContentIdArray = contentIds.Split(',');
            string[] baseContentIdArray = baseContentIds.Split(',');
            foreach (string searchContentId in searchContentIdArray)
            {
                if (!baseContentIdArray.Contains(searchContentId.Trim()))
                {
                    tmpContentIds = tmpContentIds + "," + searchContentId;
                }
            }
            return tmpContentIds;
        }

        /// <summary>
        /// Builds the page on the first call only; later calls return the same collection even if
        /// Settings has changed.
        /// </summary>
        public override ProductModelCollection GetProducts()
        {
            if (_productModels == null)
            {
                _productModels = new ProductModelCollection();
                Settings.LogPerformanceMessage("Begin ElasticSearchNewDataManager.PopulateProducts method");
                PopulateProducts();
                Settings.LogPerformanceMessage("End ElasticSearchNewDataManager.PopulateProducts method");
            }
            return _productModels;
        }

        /// <summary>
        /// If this is called before GetProducts, PopulateProducts later loads product and vendor
        /// parameters into it. If called afterwards, the manager is created without that load.
        /// </summary>
        public override ParameterManager GetParameterManager()
        {
            if (_parameterManager == null)
            {
                _parameterManager = new ParameterManager(Settings.SiteParameters, Settings.CategoryParameters);
            }
            return _parameterManager;
        }

        /// <summary>
        /// Copies the hit's fields onto a new Product and returns its id. AddProductToModel uses
        /// that id to own the article and specification records it creates next.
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

        /// <summary>
        /// Creates one ProductArticleInformation per article type on the hit, including types with
        /// a zero count.
        /// </summary>
        private static void PopulateArticles(ProductModel productModel, ProductArticleDocument articleDocument, int productId)
        {
            ProductArticleInformation productArticleInformation = new ProductArticleInformation();
            productArticleInformation.ProductId = productId;
            productArticleInformation.ArticleCount = articleDocument.Count;
            productArticleInformation.ArticleTypeId = articleDocument.Id;
            productArticleInformation.ArticleTypeName = articleDocument.Name;
            productModel.ProductArticleInformationList.Add(productArticleInformation);
        }

        /// <summary>
        /// IsSeller is always the opposite of the Manufacturer flag, and both Enabled flags are
        /// forced to true. The document's ContentId serves as both ProductVendor.VendorId and
        /// Vendor.Id.
        /// </summary>
        private void PopulateVendor(ProductVendorInformation productVendorInformation, ProductVendorDocument vendorDocument, int siteId)
        {
            productVendorInformation.ProductVendor = new ProductVendor();
            productVendorInformation.ProductVendor.IsManufacturer = vendorDocument.Manufacturer;
            productVendorInformation.ProductVendor.IsSeller = !vendorDocument.Manufacturer;
            productVendorInformation.ProductVendor.LeadEnabled = vendorDocument.LeadEnabled;
            productVendorInformation.ProductVendor.ShowGetQuote = vendorDocument.ShowGetQuote;
            productVendorInformation.ProductVendor.Enabled = true;
            productVendorInformation.ProductVendor.VendorId = vendorDocument.ContentId;
            productVendorInformation.Vendor = new Vendor();
            productVendorInformation.Vendor.SiteId = siteId;
            productVendorInformation.Vendor.Enabled = true;
            productVendorInformation.Vendor.ParentVendorId = vendorDocument.ParentVendorId;
            productVendorInformation.Vendor.KeyWords = vendorDocument.Keywords;
            productVendorInformation.Vendor.Name = vendorDocument.Name;
            productVendorInformation.Vendor.Id = vendorDocument.ContentId;
            productVendorInformation.Vendor.HasImage = vendorDocument.HasImage;
            productVendorInformation.Vendor.Rank = vendorDocument.Rank;
        }

        /// <summary>
        /// Adds the vendor id to the shared vendorIdList at most once, which feeds _vendorIds. A
        /// price is attached only when the document carries prices.
        /// </summary>
        private void PopulateVendorInformation(ProductModel productModel, ProductVendorDocument vendorDocument, int siteId, List<int> vendorIdList)
        {
            ProductVendorInformation productVendorInformation = new ProductVendorInformation();
            PopulateVendor(productVendorInformation, vendorDocument, siteId);
            if (!vendorIdList.Contains(vendorDocument.ContentId))
            {
                vendorIdList.Add(vendorDocument.ContentId);
            }
            if (vendorDocument.Prices.Count > 0)
            {
                PopulateVendorPrice(productVendorInformation, vendorDocument);
            }
            productModel.ProductVendorInformationList.Add(productVendorInformation);
        }

        /// <summary>
        /// Keeps only the prices whose four country bitmasks overlap the current user's location in
        /// at least one word. Example: with user CountryFlag1 = 6 (binary 110), a price with Flag1
        /// = 4 matches, while one with Flag1 = 8 and other flags 0 is dropped. If nothing matches,
        /// no price information is added.
        /// </summary>
        private static void PopulateVendorPrice(ProductVendorInformation productVendorInformation, ProductVendorDocument vendorDocument)
        {
            GeoLocation location = SiteContext.Current.CurrentUser.Location;
            ProductVendorPriceCollection distinctPrices = new ProductVendorPriceCollection();
            foreach (PriceDocument productVendorPrice in vendorDocument.Prices)
            {
                if ((productVendorPrice.Flag1 & location.CountryFlag1) > 0 || (productVendorPrice.Flag2 & location.CountryFlag2) > 0 ||
                    (productVendorPrice.Flag3 & location.CountryFlag3) > 0 || (productVendorPrice.Flag4 & location.CountryFlag4) > 0)
                {
                    ProductVendorPrice price = new ProductVendorPrice();
                    price.Price = productVendorPrice.Price;
                    price.CurrencyId = productVendorPrice.Currency;
                    price.CountryFlag1 = productVendorPrice.Flag1;
                    price.CountryFlag2 = productVendorPrice.Flag2;
                    price.CountryFlag3 = productVendorPrice.Flag3;
                    price.CountryFlag4 = productVendorPrice.Flag4;
                    distinctPrices.Add(price);
                }
            }
            // Among matching prices, the one with the smallest flags wins, compared word by word.
            // Example: flags (2,0,0,0) beat (4,0,0,0), and a tie on Flag1 falls to Flag2. Only
            // Price and CurrencyId are copied into the result.
            var firstProductVendorPrice = distinctPrices.OrderBy(a => a.CountryFlag1).ThenBy(b => b.CountryFlag2).ThenBy(c => c.CountryFlag3).ThenBy(d => d.CountryFlag4).FirstOrDefault();
            if (firstProductVendorPrice != null)
            {
                ProductVendorPriceInformation productVendorPriceInformation = new ProductVendorPriceInformation();
                productVendorPriceInformation.Price = new ProductVendorPrice();
                productVendorPriceInformation.Price.Price = firstProductVendorPrice.Price;
                productVendorPriceInformation.Price.CurrencyId = firstProductVendorPrice.CurrencyId;
                productVendorInformation.PriceInformations.Add(productVendorPriceInformation);
            }
        }

        /// <summary>
        /// A null Enabled on the document is treated as enabled.
        /// </summary>
        private static void PopulateSpecification(ProductModel productModel, SpecificationDocument specificationDocument, int productId)
        {
            Specification specification = new Specification();
            specification.ContentId = productId;
            specification.ContentType = ContentType.Product;
            specification.Enabled = (specificationDocument.Enabled != null) ? (bool)specificationDocument.Enabled : true;
            specification.DisplayOptions = specificationDocument.DisplayOptions;
            specification.Id = specificationDocument.SpecificationId;
            specification.SpecificationTypeId = specificationDocument.SpecTypeId;
            specification.SpecificationValue = specificationDocument.Value;
            productModel.SpecificationList.Add(specification);
        }

        /// <summary>
        /// Order matters here. Searches run first and fill the per-vendor maps. Featured hits go in
        /// before regular hits so duplicates are skipped. Missing products are merged before the id
        /// strings reach the parameter, action, compression, search-option and rating loaders.
        /// </summary>
        private void PopulateProducts()
        {
            _productModels = new ProductModelCollection();

            List<int> vendorIdList = new List<int>();
            List<CategoryProductHitDocument> featuredProductsResultList = new List<CategoryProductHitDocument>();

            // Must run before GetSearchResults because it sets DisableScripts on the same
            // CategorySearchInformation that the search uses.
            DisableScriptingContribution();
            CategoryProductHitsDocument productHits = GetSearchResults();
            // GetSearchResults sets MaxSearchScore on the first page under relevancy sort.
            // Featured products are fetched whenever a value is present, including one already set
            // in Settings.
            if (Settings.MaxSearchScore != null)
            {
                featuredProductsResultList = GetFeaturedSearchResults();
            }

            // Shared across both loops. It removes duplicates between featured and regular hits
            // and, outside compressed mode, counts toward the page cap.
            List<int> addedContentIdList = new List<int>();
            // Featured hits are capped at NumberOfRecordsPerPage. Example: with 25 per page and 30
            // featured hits, only the first 25 distinct ones are added, and the regular loop below
            // then adds nothing in non-compressed mode.
            foreach (CategoryProductHitDocument productResultDocument in featuredProductsResultList)
            {
                if (!addedContentIdList.Contains(productResultDocument.Fields.ContentId) &&
                    addedContentIdList.Count < Settings.NumberOfRecordsPerPage)
                {
                    addedContentIdList.Add(productResultDocument.Fields.ContentId);
                    AddProductToModel(productResultDocument, vendorIdList, true);
                    if (!_productsListForVendor.ContainsKey(productResultDocument.Fields.ManufacturerId))
                    {
                        _productsListForVendor.Add(productResultDocument.Fields.ManufacturerId, new List<int>());
                    }
                    _productsListForVendor[productResultDocument.Fields.ManufacturerId].Add(productResultDocument.Fields.ContentId);
                }
            }

            // Rebuilds the hit list so that each manufacturer has at most
            // VendorCompressionInitialCount hits, skipping ids already added as featured. Example:
            // with a cap of 3 and five hits from manufacturer 8, the first three are kept. The cap
            // counts only hits kept in this pass, not featured ones.
            if (Settings.RenderVendorCompressedMatrix)
            {
                CategoryProductHitsDocument productUniqueVendorHits = new CategoryProductHitsDocument();
                productUniqueVendorHits.Hits = new List<CategoryProductHitDocument>();
                // Total and MaxScore are carried over so that the counts set below still reflect
                // the vendor-compressed search.
                productUniqueVendorHits.MaxScore = productHits.MaxScore;
                productUniqueVendorHits.Total = productHits.Total;

                foreach (CategoryProductHitDocument productResultDocument in productHits.Hits)
                {
                    int countOfProductsInSameVendor = productUniqueVendorHits.Hits.Count(x => x.Fields.ManufacturerId == productResultDocument.Fields.ManufacturerId);
                    if (!addedContentIdList.Contains(productResultDocument.Fields.ContentId) && countOfProductsInSameVendor < Settings.VendorCompressionInitialCount)
                    {
                        productUniqueVendorHits.Hits.Add(productResultDocument);
                        if (!_productsListForVendor.ContainsKey(productResultDocument.Fields.ManufacturerId))
                        {
                            _productsListForVendor.Add(productResultDocument.Fields.ManufacturerId, new List<int>());
                        }
                        _productsListForVendor[productResultDocument.Fields.ManufacturerId].Add(productResultDocument.Fields.ContentId);
                    }
                }
                productHits = productUniqueVendorHits;
            }

            // In compressed mode, paging has already happened over vendors, so every remaining hit
            // is added. Otherwise the page stops at NumberOfRecordsPerPage, featured products
            // included.
            foreach (CategoryProductHitDocument productResultDocument in productHits.Hits)
            {
                if (!addedContentIdList.Contains(productResultDocument.Fields.ContentId))
                {
                    if (Settings.RenderVendorCompressedMatrix)
                    {
                        addedContentIdList.Add(productResultDocument.Fields.ContentId);
                        AddProductToModel(productResultDocument, vendorIdList, false);
                    }
                    else
                    {
                        if (addedContentIdList.Count < Settings.NumberOfRecordsPerPage)
                        {
                            addedContentIdList.Add(productResultDocument.Fields.ContentId);
                            AddProductToModel(productResultDocument, vendorIdList, false);
                        }
                    }
                }
            }
            _productIds = StringHelper.GetCommaSeparatedString<int>(addedContentIdList);
            // In vendor-compressed mode this Total is the number of vendor buckets set in
            // GetVendorCompressedSearchResults, not a product count.
            _totalProductCount = productHits.Total;
            _searchedProductCount = productHits.Total;
            _vendorIds = StringHelper.GetCommaSeparatedString<int>(vendorIdList.AsEnumerable<int>());
            // Can extend _productIds, _vendorIds, _productModels and _totalProductCount, so it
            // must come before the consumers below.
            PopulateMissingProducts();

            // Non-null only if GetParameterManager was called before GetProducts.
            if (_parameterManager != null)
            {
                _parameterManager.LoadProductVendorParameters(_productIds, _vendorIds);
            }
            this.ActionManager = new ActionManager(_productIds, _vendorIds, Settings.Category.Id);
            ChangeRankOfFeaturedProducts();
            // Uses the final id list, so missing products are included.
            CompressionGroups = ProductService.GetProductCompressionGroups(_productIds, SiteContext.Current.CurrentUser.Location);
            PopulateSearchOptionsForProducts(_productIds, StringHelper.GetCommaSeparatedString<int>(OrderedSearchGroupCollection.Select(sg => sg.Id)));
            // Ratings are loaded for all ids on the page in one call.
            if (Settings.DisplayRatings)
            {
                Settings.LogPerformanceMessage("Begin ElasticSearchNewDataManager LoadRatings");
                ContentRatings.AddRange(_contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, _productIds));
                Settings.LogPerformanceMessage("End ElasticSearchNewDataManager LoadRatings");
            }
        }

        /// <summary>
        /// Leaves ranks unchanged. Under relevancy sort it marks non-featured products whose Rank
        /// is 3 or 4 with IsFeaturedProductOutsideCappedFeatured; other sorts mark nothing.
        /// </summary>
        private void ChangeRankOfFeaturedProducts()
        {
            if (Settings.SortBy == "Relevancy")
            {
                foreach (ProductModel product in _productModels)
                {
                    if (!product.IsFeaturedProduct)
                    {
                        if (product.Product.Rank == 3 || product.Product.Rank == 4)
                        {
                            product.IsFeaturedProductOutsideCappedFeatured = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ProductModel from a hit and appends it. It reads _productsCountForVendor and
        /// _productsListForVendor, so those must be filled beforehand; PopulateProducts fills the
        /// list map before calling this in the compressed loop.
        /// </summary>
        private void AddProductToModel(CategoryProductHitDocument productResultDocument, List<int> vendorIdList, bool isFeaturedProduct)
        {
            ProductModel productModel = new ProductModel();
            int productId = PopulateProduct(productModel, productResultDocument.Fields);
            productModel.IsAdditionalProduct = false;
            // Once any product has shown articles, the check is skipped for the rest of the page.
            if (!_relatedArticlesExist)
            {
                if (productResultDocument.Fields.Articles.Where(x => x.Count > 0).Count() > 0 && Settings.ShowRelatedArticles)
                {
                    _relatedArticlesExist = true;
                }
            }
            if (isFeaturedProduct)
            {
                productModel.IsFeaturedProduct = isFeaturedProduct;
            }
            foreach (ProductArticleDocument productArticleDocument in productResultDocument.Fields.Articles)
            {
                PopulateArticles(productModel, productArticleDocument, productId);
            }
            // Search-disabled specifications are added before search-enabled ones, which fixes
            // their order in SpecificationList.
            if (productResultDocument.Fields.Specifications.SearchDisabledSpecs != null)
            {
                foreach (SpecificationDocument specificationDocument in productResultDocument.Fields.Specifications.SearchDisabledSpecs.Values)
                {
                    PopulateSpecification(productModel, specificationDocument, productId);
                }
            }
            if (productResultDocument.Fields.Specifications.SearchEnabledSpecs != null)
            {
                foreach (SpecificationDocument specificationDocument in productResultDocument.Fields.Specifications.SearchEnabledSpecs.Values)
                {
                    PopulateSpecification(productModel, specificationDocument, productId);
                }
            }
            
            foreach (ProductVendorDocument productVendorDocument in productResultDocument.Fields.Vendors)
            {
                PopulateVendorInformation(productModel, productVendorDocument, SiteContext.Current.Site.Id, vendorIdList);
            }
            // The vendor count is looked up by the manufacturer's parent vendor id first, then by
            // its own id. Example: manufacturer 12 with parent 3 gets 40 when counts are {3:40,
            // 12:5}, and 5 when only {12:5} exists. If neither key exists, ProductCountFromVendor
            // is left unset.
            if (productModel.Manufacturer.ParentVendorId.HasValue)
            {
                if (_productsCountForVendor.ContainsKey(productModel.Manufacturer.ParentVendorId.Value))
                {
                    productModel.ProductCountFromVendor = _productsCountForVendor[productModel.Manufacturer.ParentVendorId.Value];
                }
                else if (_productsCountForVendor.ContainsKey(productModel.Manufacturer.Id))
                {
                    productModel.ProductCountFromVendor = _productsCountForVendor[productModel.Manufacturer.Id];
                }
            }
            else if (_productsCountForVendor.ContainsKey(productModel.Manufacturer.Id))
            {
                productModel.ProductCountFromVendor = _productsCountForVendor[productModel.Manufacturer.Id];
            }
            // Featured products never receive RenderedProductsForVendor. Others use the same
            // parent-then-own lookup on the map of placed content ids, which includes the product
            // itself.
            if (!productModel.IsFeaturedProduct)
            {
                if (productModel.Manufacturer.ParentVendorId.HasValue)
                {
                    if (_productsListForVendor.ContainsKey(productModel.Manufacturer.ParentVendorId.Value))
                    {
                        productModel.RenderedProductsForVendor = StringHelper.GetCommaSeparatedString<int>(_productsListForVendor[productModel.Manufacturer.ParentVendorId.Value]);
                    }
                    else if (_productsListForVendor.ContainsKey(productModel.Manufacturer.Id))
                    {
                        productModel.RenderedProductsForVendor = StringHelper.GetCommaSeparatedString<int>(_productsListForVendor[productModel.Manufacturer.Id]);
                    }
                }
                else if (_productsListForVendor.ContainsKey(productModel.Manufacturer.Id))
                {
                    productModel.RenderedProductsForVendor = StringHelper.GetCommaSeparatedString<int>(_productsListForVendor[productModel.Manufacturer.Id]);
                }
            }
            _productModels.Add(productModel);
        }

        /// <summary>
        /// Switches scripts off, counts the matching products, and switches them back on when the
        /// count falls below the threshold. Example: with a threshold of 500, a count of 320
        /// re-enables scripts, while 800 keeps them off. This adds one count query per page.
        /// </summary>
        private void DisableScriptingContribution()
        {
            if (Settings.DisableScriptingContribution)
            {
                Settings.CategorySearchInformation.DisableScripts = true;
                int productCountWhenScriptingIsDisabled = _elasticSearchService.GetFilteredCategoryProductsCount(Settings.CategorySearchInformation);
                if (productCountWhenScriptingIsDisabled < Settings.MaxProductsWhenDisablingScriptingContribution)
                {
                    Settings.CategorySearchInformation.DisableScripts = false;
                }
            }
        }

        /// <summary>
        /// Picks the vendor-compressed or the plain search from the same settings flag that
        /// PopulateProducts checks.
        /// </summary>
        private CategoryProductHitsDocument GetSearchResults()
        {
            CategoryProductHitsDocument productHits = null;
            if (Settings.RenderVendorCompressedMatrix)
            {
                productHits = GetVendorCompressedSearchResults(Settings.CategorySearchInformation);
            }
            else
            {
                productHits = GetProductSearchResults(Settings.CategorySearchInformation);
            }

            // The maximum score is recorded only on the first page (StartIndex 1) under relevancy
            // sort. This is what lets PopulateProducts fetch featured hits.
            if (productHits.MaxScore.HasValue && Settings.StartIndex == 1 && Settings.SortBy == "Relevancy")
            {
                Settings.MaxSearchScore = productHits.MaxScore.Value;
            }
            return productHits;
        }

        /// <summary>
        /// Runs two queries. The first aggregates vendors for the whole result set. Those vendors
        /// are paged in memory, and the second query fetches products only for the vendors on this
        /// page. Example: 23 vendors with From 10 and Size 10 display vendors 11 to 20. The changes
        /// made to info, From reset to 0 included, persist on Settings.CategorySearchInformation.
        /// </summary>
        private CategoryProductHitsDocument GetVendorCompressedSearchResults(CategorySearchInformation info)
        {
            info.IncludeTotalProductData = false;
            info.RetrieveUniqueVendors = false;
            info.Size = Settings.VendorCompressionPageSize;

            LoadDefaultCategorySearchParameters(info);
            CategoryProductResultDocument productResultDocument = _elasticSearchService.SearchCompressedVendors(info, UniqueVendorSize);
            List<AggregationBucketDocument> filteredVendors = productResultDocument.Aggregations.Vendors.Buckets;
            // The review id list is rebuilt from the aggregation's distinct terms on every call.
            SiteContext.Current.ReviewIdList = StringHelper.GetCommaSeparatedString<int>(
                productResultDocument.Aggregations.Reviews.Buckets.Select(reviews => reviews.Term).ToList().Distinct().ToList());

            string compressedVendorIds = StringHelper.GetCommaSeparatedString<AggregationBucketDocument>(filteredVendors, x => x.Term);
            SiteContext.Current.Properties["SearchPanelVendorIds"] = compressedVendorIds;

            // Adds each returned vendor to Settings.UniqueVendors unless one with the same id is
            // already there.
            Dictionary<int, Vendor> compressedVendorList = _productService.GetVendors(compressedVendorIds);
            foreach (Vendor vendor in compressedVendorList.Values)
            {
                if (Settings.UniqueVendors.FirstOrDefault(x => x.Id == vendor.Id) == null)
                {
                    Settings.UniqueVendors.Add(vendor);
                }
            }
            List<int> productVendorList = new List<int>();
            // Each bucket term becomes a key in _productsCountForVendor. The bucket counts are
            // also summed. Example: counts 4, 6 and 2 give _totalProductCountWhenVendorCompressed
            // = 12.
            foreach (AggregationBucketDocument aggregationBucketDocument in filteredVendors)
            {
                productVendorList.Add(aggregationBucketDocument.Term);
                _productsCountForVendor.Add(aggregationBucketDocument.Term, aggregationBucketDocument.Count);
                if (_totalProductCountWhenVendorCompressed != null)
                {
                    _totalProductCountWhenVendorCompressed = _totalProductCountWhenVendorCompressed + aggregationBucketDocument.Count;
                }
                else
                {
                    _totalProductCountWhenVendorCompressed = aggregationBucketDocument.Count;
                }
            }

            // Must be read before info.From and info.Size are overwritten below.
            List<int> productVendorsToDisplay = productVendorList.Skip(info.From).Take(info.Size).ToList();
            CategoryProductHitsDocument productUniqueVendorHits = new CategoryProductHitsDocument();
            productUniqueVendorHits.Hits = new List<CategoryProductHitDocument>();
            // When no vendors fall on this page, an empty hit list is returned with Total and
            // MaxScore left at their defaults.
            if (productVendorsToDisplay.Count > 0)
            {
                info.From = 0;
                // Requests one more than the per-vendor cap. The compression loop in
                // PopulateProducts then keeps at most VendorCompressionInitialCount per
                // manufacturer.
                info.Size = Settings.VendorCompressionInitialCount + 1;
                CategoryProductResultDocument searchResultsOfUniqueVendors = _elasticSearchService.SearchVendorCompressedProducts(info, productVendorsToDisplay);
                productUniqueVendorHits = searchResultsOfUniqueVendors.Hits;
                // Total is replaced with the number of vendors, which makes paging and
                // TotalProductCount count manufacturers in this mode.
                productUniqueVendorHits.Total = productVendorList.Count;
                productUniqueVendorHits.MaxScore = searchResultsOfUniqueVendors.Hits.MaxScore;
            }

            return productUniqueVendorHits;
        }

        /// <summary>
        /// Total-product data is requested only when missing products are displayed, and never when
        /// sorting by a specification type.
        /// </summary>
        private CategoryProductHitsDocument GetProductSearchResults(CategorySearchInformation info)
        {
            bool includeTotalProductData = Settings.DisplayMissingProducts;
            if (Settings.SortBySpecificationTypeId > 0)
            {
                includeTotalProductData = false;
            }
            info.IncludeTotalProductData = includeTotalProductData;
            info.RetrieveUniqueVendors = true;

            LoadDefaultCategorySearchParameters(info);
            CategoryProductResultDocument productResultDocument = _elasticSearchService.SearchFilteredCategoryProducts(info);
            // When the Vendors aggregation exists, the block further down writes the same property
            // anyway, so this write only duplicates it.
            if (Settings.RetrieveUniqueVendors && productResultDocument.Aggregations != null && productResultDocument.Aggregations.Vendors != null)
            {
                string compressedVendorIds = StringHelper.GetCommaSeparatedString<AggregationBucketDocument>(productResultDocument.Aggregations.Vendors.Buckets, x => x.Term);
                SiteContext.Current.Properties["SearchPanelVendorIds"] = compressedVendorIds;
            }
            CategoryProductHitsDocument productHits = productResultDocument.Hits;
            if (productResultDocument.Aggregations != null)
            {
                if (productResultDocument.Aggregations.Hit != null)
                {
                    // These ids are passed to both missing-product queries in
                    // PopulateMissingProducts.
                    _relevantProductIds = StringHelper.GetCommaSeparatedString<AggregationBucketDocument>(productResultDocument.Aggregations.Hit.Terms, x => x.Term);
                }
                if (productResultDocument.Aggregations.Vendors != null)
                {
                    string compressedVendorIds = StringHelper.GetCommaSeparatedString<AggregationBucketDocument>(productResultDocument.Aggregations.Vendors.Buckets, x => x.Term);
                    SiteContext.Current.Properties["SearchPanelVendorIds"] = compressedVendorIds;
                    Dictionary<int, Vendor> compressedVendorList = _productService.GetVendors(compressedVendorIds);
                    foreach (Vendor vendor in compressedVendorList.Values)
                    {
                        if (Settings.UniqueVendors.FirstOrDefault(x => x.Id == vendor.Id) == null)
                        {
                            Settings.UniqueVendors.Add(vendor);
                        }
                    }
                }

                // Duplicate review terms are removed before the list is stored.
                if (productResultDocument.Aggregations.Reviews != null)
                {
                    List<int> reviewIdList = productResultDocument.Aggregations.Reviews.Buckets.Select(reviews => reviews.Term).ToList();
                    SiteContext.Current.ReviewIdList = StringHelper.GetCommaSeparatedString<int>(reviewIdList.Distinct().ToList());
                }
            }
            // Timing and query text are recorded only when a SearchPerformance object has been
            // attached to Settings.
            if (Settings.SearchPerformance != null)
            {
                Settings.SearchPerformance.AllProductsQueryTime = productResultDocument.Took;
                Settings.SearchPerformance.AllProductsRequestTime = productResultDocument.AllProductsRequestTime;
                Settings.SearchPerformance.AllProductsQuery = productResultDocument.AllProductsQuery;
            }
            return productHits;
        }

        /// <summary>
        /// A null result, which happens in compressed mode when no vendor buckets come back,
        /// becomes an empty list, so callers always get a list.
        /// </summary>
        private List<CategoryProductHitDocument> GetFeaturedSearchResults()
        {
            CategoryProductResultDocument productResultDocument = null;
            if (Settings.RenderVendorCompressedMatrix)
            {
                productResultDocument = GetVendorCompressedFeaturedProductSearchResults(Settings.CategorySearchFeaturedProductInformation);
            }
            else
            {
                productResultDocument = GetFeaturedProductSearchResults(Settings.CategorySearchFeaturedProductInformation);
            }

            List<CategoryProductHitDocument> productHitList = new List<CategoryProductHitDocument>();
            if (productResultDocument != null)
            {
                productHitList.AddRange(productResultDocument.Hits.Hits);
            }
            return productHitList;
        }

        /// <summary>
        /// Applies the same default criteria as the main search, so featured hits match the same
        /// query.
        /// </summary>
        private CategoryProductResultDocument GetFeaturedProductSearchResults(CategorySearchFeaturedProductInformation info)
        {
            LoadDefaultCategorySearchParameters(info);
            CategoryProductResultDocument productResultDocument = _elasticSearchService.SearchFeaturedProducts(info);
            if (Settings.SearchPerformance != null)
            {
                Settings.SearchPerformance.FeaturedProductsQueryTime = productResultDocument.Took;
                Settings.SearchPerformance.FeaturedProductsRequestTime = productResultDocument.FeaturedProductsRequestTime;
                Settings.SearchPerformance.FeaturedProductsQuery = productResultDocument.FeaturedProductsQuery;
            }
            return productResultDocument;
        }

        /// <summary>
        /// Takes at most FeaturedItemCount vendor buckets and then requests one featured product
        /// per vendor (Size 1). It returns null when no vendors are found.
        /// </summary>
        private CategoryProductResultDocument GetVendorCompressedFeaturedProductSearchResults(CategorySearchFeaturedProductInformation info)
        {
            LoadDefaultCategorySearchParameters(info);
            List<AggregationBucketDocument> vendorCompressedResultList = _elasticSearchService.SearchFeaturedCompressedVendors(info, Settings.FeaturedItemCount);
            List<int> productVendorList = new List<int>();
            foreach (AggregationBucketDocument aggregationBucketDocument in vendorCompressedResultList)
            {
                productVendorList.Add(aggregationBucketDocument.Term);
            }

            CategoryProductResultDocument productHits = null;
            if (productVendorList.Count > 0)
            {
                info.Size = 1;
                productHits = _elasticSearchService.SearchVendorCompressedFeaturedProducts(info, productVendorList);
            }
            return productHits;
        }

        /// <summary>
        /// Pages on past the end of the search hits through ProductService. Example: 25 per page
        /// with 60 hits. Page 3 (EndIndex 75) gives count 15, start 1, first page. Page 4 (EndIndex
        /// 100) gives count 40 &gt; 25, so start 16 and isFirstPage false. "Relevancy" becomes a
        /// null sort.
        /// </summary>
        private void PopulateMissingProducts()
        {
            if (Settings.DisplayMissingProducts)
            {
                int missingProductStartIndex = 0;
                int missingProductCount = 0;
                bool isFirstPage = true;
                string sortBy = Settings.SortBy;
                if (sortBy == "Relevancy")
                {
                    sortBy = null;
                }
                // When the page lies wholly within the search hits, the count stays 0 and only the
                // total is increased, via the count query in the else branch.
                if (Settings.EndIndex > _totalProductCount)
                {
                    missingProductStartIndex = 1;
                    missingProductCount = Settings.EndIndex - _totalProductCount;

                    if (missingProductCount > Settings.NumberOfRecordsPerPage)
                    {
                        missingProductStartIndex = missingProductCount - Settings.NumberOfRecordsPerPage + 1;
                        isFirstPage = false;
                    }
                }
                if (missingProductCount > 0)
                {
                    ProductCollection missingProducts = ProductService.GetMissingProductsForCategory(Settings.Category.Id, Settings.VendorId,
                        missingProductStartIndex, missingProductCount, sortBy, SiteContext.Current.CurrentUser.Location, Settings.FilterVendorIds, Settings.SortBySpecificationTypeId, _relevantProductIds, Settings.SortOrderBy);
                    if (missingProducts.Count > 0)
                    {
                        PopulateProductModelCollection(missingProducts, isFirstPage);
                    }
                    // The total grows by the TotalCount that the service reports, even when the
                    // returned collection is empty.
                    _totalProductCount = _totalProductCount + missingProducts.TotalCount.Value;
                }
                else
                {
                    _totalProductCount = _totalProductCount + ProductService.GetMissingProductCountForCategory(Settings.Category.Id,
                        SiteContext.Current.CurrentUser.Location, Settings.FilterVendorIds, _relevantProductIds);
                }
            }
        }

        /// <summary>
        /// Merges the missing products' ids and vendor ids into the shared strings and loads their
        /// vendors, optional articles and specifications in batch. The models are appended after
        /// the search-derived ones, with isFirstPage passed through.
        /// </summary>
        private void PopulateProductModelCollection(ProductCollection missingProducts, bool isFirstPage)
        {
            string productIds = StringHelper.GetCommaSeparatedString<Product>(missingProducts, x => x.Id);
            _productIds = MergeContentIds(_productIds, productIds);
            ProductVendorsInformationCollection productVendorsInformationList = ProductService.GetProductVendorsInformation(productIds, SiteContext.Current.CurrentUser.Location);
            string vendorIds = GetVendorIdString(productVendorsInformationList);
            _vendorIds = MergeContentIds(_vendorIds, vendorIds);
            ProductArticleInformationCollection productArticleInformationList = null;
            if (Settings.ShowRelatedArticles)
            {
                productArticleInformationList = GetProductArticleInformationList(productIds, Settings.FilterRelatedArticlesByArticleTypeIds);
            }
            SpecificationCollection productSpecificationList = ProductService.GetSpecifications(productIds, GetDisplaySpecificationTypeIds());
            _productModels.AddRange(GetProductModelCollection(missingProducts, productVendorsInformationList, productSpecificationList, productArticleInformationList, isFirstPage, false));
        }

        /// <summary>
        /// Defaults apply only when the request has no text, search options or aspect contents and
        /// ShowAllProducts is false. Aspect contents are added only if text or options exist after
        /// the defaults. With no default text and no default options, configured aspects are
        /// skipped.
        /// </summary>
        private void LoadDefaultCategorySearchParameters(CategorySearchInformation info)
        {
            if (string.IsNullOrEmpty(info.SearchText) && !info.SearchOptions.Any() && !info.AspectContents.Any() && !ShowAllProducts)
            {
                if (!string.IsNullOrEmpty(DefaultSearchText))
                {
                    info.SearchText = DefaultSearchText;
                }
                if (DefaultSearchOptions.Any())
                {
                    info.SearchOptions.AddRange(DefaultSearchOptions);
                }
                if (!string.IsNullOrEmpty(info.SearchText) || DefaultSearchOptions.Any())
                {
                    if (DefaultSearchAspectContentCollection.Any())
                    {
                        info.AspectContents.AddRange(DefaultSearchAspectContentCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the logic of the overload above for the featured-search info type; keep the two
        /// in step when either changes.
        /// </summary>
        private void LoadDefaultCategorySearchParameters(CategorySearchFeaturedProductInformation info)
        {
            if (string.IsNullOrEmpty(info.SearchText) && !info.SearchOptions.Any() && !info.AspectContents.Any() && !ShowAllProducts)
            {
                if (!string.IsNullOrEmpty(DefaultSearchText))
                {
                    info.SearchText = DefaultSearchText;
                }
                if (DefaultSearchOptions.Any())
                {
                    info.SearchOptions.AddRange(DefaultSearchOptions);
                }
                if (!string.IsNullOrEmpty(info.SearchText) || DefaultSearchOptions.Any())
                {
                    if (DefaultSearchAspectContentCollection.Any())
                    {
                        info.AspectContents.AddRange(DefaultSearchAspectContentCollection);
                    }
                }
            }
        }
    }
}
