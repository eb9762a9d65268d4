/*
 * Builds one page of category matrix products by querying an Elasticsearch index for ranked
 * product ids, then loading product, vendor, specification and article data for those ids from
 * ProductService. GetProducts triggers PopulateProducts once. PopulateProducts runs the main
 * search and, when the conditions allow, a featured search whose hits are taken out of the main
 * hits and put first in the id list, then turns each product into a ProductModel. When the
 * category allows it, PopulateMissingProducts tops up the page and the total count with products
 * the index did not return. The comma-separated id strings in _productIds and _vendorIds are
 * shared state that later steps read after the missing products have been merged in. Scoring
 * multipliers, the featured limit and the missing-products switch come from category parameters,
 * falling back to site parameters.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Matrix data manager that pages products through the Elasticsearch category search; the page
    /// is built lazily on the first GetProducts call and cached in _productModels for the life of
    /// the instance.
    /// </summary>
    public class ElasticsearchSqlDataManager : DataManager
    {
        private const string AscendingKey = "ASC";

        /// <summary>
        /// Models for the current page; null until GetProducts runs, so PageProductCount must not
        /// be read before that.
        /// </summary>
        private ProductModelCollection _productModels;
        private ParameterManager _parameterManager;
        /// <summary>
        /// Comma-separated content ids of featured products followed by search hits, later extended
        /// with missing products by MergeContentIds; it feeds every per-id service call in
        /// PopulateProducts.
        /// </summary>
        private string _productIds = string.Empty;
        /// <summary>
        /// Distinct vendor ids of the page's products as a comma-separated string, extended the
        /// same way as _productIds.
        /// </summary>
        private string _vendorIds;
        /// <summary>
        /// Product ids from the search's Hit aggregation terms, passed to the missing-product
        /// queries; stays empty when the result has no such aggregation.
        /// </summary>
        private string _relevantProductIds = string.Empty;
        /// <summary>
        /// Starts as the search total and grows by the missing-product count, while
        /// _searchedProductCount keeps the search total alone.
        /// </summary>
        private int _totalProductCount;
        private int _searchedProductCount;
        private bool _relatedArticlesExist;

        /// <summary>
        /// Created per instance and used only to load content ratings when DisplayRatings is on.
        /// </summary>
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        public ElasticsearchSqlDataManager(MatrixSettings matrixSettings) : base(matrixSettings) { }

        #region Properties

        public override int TotalProductCount
        {
            get { return _totalProductCount; }
        }

        public override int SearchedProductCount
        {
            get { return _searchedProductCount; }
        }

        public override int? TotalProductCountWhenVendorCompressed
        {
            // This manager does not compute a vendor-compressed count, so the value is always
            // null.
            get { return null; }
        }

        public override int PageProductCount
        {
            // Throws if read before GetProducts has filled _productModels.
            get { return _productModels.Count; }
        }

        public override bool RelatedArticlesExist
        {
            get { return _relatedArticlesExist; }
        }
        #endregion

        #region Public Methods
        public override ProductModelCollection GetProducts()
        {
            // The first call builds and caches the page; later calls return the same collection
            // without searching again.
            if (_productModels == null)
            {
                _productModels = new ProductModelCollection();
                this.PopulateProducts();
            }
            return _productModels;
        }

        public override ParameterManager GetParameterManager()
        {
            // DisplayMissingProducts calls this during GetSearchResults, which is what sets the
            // field before the multiplier and featured helpers read _parameterManager directly.
            if (_parameterManager == null)
                _parameterManager = new ParameterManager(Settings.SiteParameters, Settings.CategoryParameters);

            return _parameterManager;
        }
        #endregion

        #region Private Methods
        private void PopulateProducts()
        {
            _productModels = new ProductModelCollection();

            //Get all the product ids!
            CategoryProductHitsDocument searchResults = GetSearchResults();
            List<int> featuredContentIds = null;
            string featProductIdList = string.Empty;

            // Featured products are fetched only for the first page of a relevancy-sorted search
            // that returned a top score, because their score threshold is a percentage of that
            // score.
            if (searchResults.MaxScore.HasValue
                && Settings.StartIndex == 1
                && Settings.SortBy == "Relevancy")
            {
                //Get the featured results
                featuredContentIds = GetFeaturedSearchResults(searchResults.MaxScore.Value);

                //Remove these products from the search results as we dont display them twich!
                foreach (int cid in featuredContentIds)
                {
                    // Removing the featured id from the hits keeps the product from appearing
                    // twice on the page.
                    searchResults.Hits.RemoveAll(x => x.Fields.ContentId == cid);
                    featProductIdList = featProductIdList + cid + ",";
                }
            }

            // Featured ids already end in a comma, so featured 7 and 9 with remaining hits 3 and 5
            // give "7,9,3,5".
            _productIds = featProductIdList + StringHelper.GetCommaSeparatedString(searchResults.Hits, x => x.Fields.ContentId);

            //We now have the search results without the featured list. We can now do the database calls.
            ProductCollection products = ProductService.GetProducts(_productIds);
            // Vendor data is scoped to the current user's location; its vendor ids are kept in
            // _vendorIds for the parameter load further down.
            ProductVendorsInformationCollection productVendorsInformationList = ProductService.GetProductVendorsInformation(_productIds, SiteContext.Current.CurrentUser.Location);
            _vendorIds = GetVendorIdString(productVendorsInformationList);
            // Specifications are limited to the display specification types and fetched for all
            // page ids in one call.
            SpecificationCollection specifications = ProductService.GetSpecifications(_productIds, GetDisplaySpecificationTypeIds());
            ProductArticleInformationCollection productArticleInformationList = null;

            if (Settings.ShowRelatedArticles)
            {
                // Articles are loaded only when they are shown; the flag records whether any
                // product on the page has at least one.
                productArticleInformationList = GetProductArticleInformationList(_productIds, Settings.FilterRelatedArticlesByArticleTypeIds);
                if (productArticleInformationList.Count > 0)
                    _relatedArticlesExist = true;
            }

            // Featured products are added regardless of page size; other products are added only
            // while fewer than NumberOfRecordsPerPage models exist, and featured models already
            // added count toward that limit.
            foreach (Product p in products)
            {
                if ((featuredContentIds != null) && (featuredContentIds.Contains(p.Id)))
                {
                    //Dont add twice
                    AddProductToModel(p, productVendorsInformationList, specifications, productArticleInformationList, true);
                }
                else
                {
                    //Only add if we're under the number of models!
                    if (_productModels.Count < Settings.NumberOfRecordsPerPage)
                        AddProductToModel(p, productVendorsInformationList, specifications, productArticleInformationList, isFeaturedProduct: false);
                }
            }

            // Both counts start at the index total; only _totalProductCount is later increased by
            // PopulateMissingProducts.
            _totalProductCount = searchResults.Total;
            _searchedProductCount = searchResults.Total;

            //Work out any other items we need to show e.g. if the index does not match the database!
            PopulateMissingProducts();

            // Runs after the missing products are merged, so the vendor parameters cover every id
            // and vendor on the page.
            if (_parameterManager != null)
            {
                _parameterManager.LoadProductVendorParameters(_productIds, _vendorIds);
            }

            string mfrIdList = GetManufacturerIdString(productVendorsInformationList);

            // Built from the merged id list, so the actions also cover the missing products added
            // to the page.
            this.ActionManager = new ActionManager(_productIds, mfrIdList, Settings.Category.Id);

            // Runs after the missing products are added, so their models are checked for rank as
            // well.
            ChangeRankOfFeaturedProducts();

            this.CompressionGroups = ProductService.GetProductCompressionGroups(_productIds, SiteContext.Current.CurrentUser.Location);
            PopulateSearchOptionsForProducts(_productIds, StringHelper.GetCommaSeparatedString(OrderedSearchGroupCollection.Select(sg => sg.Id)));

            // Ratings are requested for the current site using the full merged id list.
            if (Settings.DisplayRatings)
                this.ContentRatings.AddRange(_contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, _productIds));
        }

        /// <summary>
        /// If the sorting is by Relevancy, marks non-featured products of rank 3 or 4 as featured outside the capped featured list.
        /// </summary>
        private void ChangeRankOfFeaturedProducts()
        {
            if (Settings.SortBy == "Relevancy")
            {
                foreach (ProductModel pm in _productModels)
                {
                    if (!pm.IsFeaturedProduct)
                    {
                        // Only ranks 3 and 4 are flagged; models already marked featured by the
                        // featured search are skipped.
                        if (pm.Product.Rank == 3 || pm.Product.Rank == 4)
                        {
                            pm.IsFeaturedProductOutsideCappedFeatured = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ProductModel by filtering the page-wide vendor, specification and article
        /// collections down to this product's id, so each service call runs once per page rather
        /// than once per product.
        /// </summary>
        private void AddProductToModel(Product product, ProductVendorsInformationCollection productVendorsInformationList, SpecificationCollection specifications, ProductArticleInformationCollection productArticleInformationList, bool isFeaturedProduct)
        {
            ProductModel productModel = new ProductModel();

            productModel.Product = product;
            productModel.IsAdditionalProduct = false;
            // IsFeaturedProduct is only ever set to true here; passing false leaves the model's
            // default in place.
            if (isFeaturedProduct)
                productModel.IsFeaturedProduct = isFeaturedProduct;

            if (Settings.ShowRelatedArticles)
            {
                // The article list is non-null whenever ShowRelatedArticles is true, because both
                // callers load it under the same flag.
                productModel.ProductArticleInformationList.AddRange(
                    productArticleInformationList.Where((a) => a.ProductId == product.Id));
            }

            // Only product-type specifications whose ContentId matches this product are kept.
            productModel.SpecificationList.AddRange(specifications.Where((s) => s.ContentType == ContentType.Product && s.ContentId == product.Id));

            // Takes the first vendor entry for the product; without one, the model gets no vendor
            // information.
            ProductVendorsInformation productVendorsInformation = productVendorsInformationList.FirstOrDefault((p) => p.ProductId == product.Id);

            if (productVendorsInformation != null)
                productModel.ProductVendorInformationList.AddRange(productVendorsInformation.VendorInformation);

            _productModels.Add(productModel);
        }

        /// <summary>
        /// Collects vendor ids across all products in first-seen order, skipping repeats, and joins
        /// them into a comma-separated string.
        /// </summary>
        private static string GetVendorIdString(ProductVendorsInformationCollection productVendorsInformationList)
        {
            List<int> vendorIds = new List<int>();

            foreach (ProductVendorsInformation productVendorInformation in productVendorsInformationList)
            {
                foreach (ProductVendorInformation pv in productVendorInformation.VendorInformation)
                {
                    if (!vendorIds.Contains(pv.Vendor.Id))
                        vendorIds.Add(pv.Vendor.Id);
                }
            }
            return StringHelper.GetCommaSeparatedString(vendorIds.AsEnumerable(), x => x);
        }

        /// <summary>
        /// Appends ids from contentIds that are not already in baseContentIds: base "1,2" with new
        /// "2,3" gives "1,2,3", and an empty base with "4,5" gives "4,5". Repeats inside contentIds
        /// itself are kept, because existingIds is not updated inside the loop.
        /// </summary>
        private static string MergeContentIds(string baseContentIds, string contentIds)
        {
            string mergedIds = baseContentIds;
            string[] newIds = contentIds.Split(new char[] { ',' });
            string[] existingIds = baseContentIds.Split(new char[] { ',' });

            foreach (string id in newIds)
            {
                if (!existingIds.Contains(id.Trim()))
                {
                    if (string.IsNullOrEmpty(mergedIds))
                        mergedIds = id;
                    else
                        mergedIds = mergedIds + "," + id;
                }
            }

            return mergedIds;
        }

        /// <summary>
        /// Runs the main paged category search and records the vendor and product-id aggregations
        /// as side effects before returning the hits.
        /// </summary>
        private CategoryProductHitsDocument GetSearchResults()
        {
            //Category aspects
            CategorySearchAspectContentCollection searchAspectList = new CategorySearchAspectContentCollection();
            SearchOptionCollection searchOptionList = new SearchOptionCollection();
            // Search categories add their selected search options and aspect contents as filters.
            if (Settings.Category.IsSearchCategory)
            {
                //this is a navigation parametric search, get the search options!
                searchOptionList = _searchCategoryService.GetSearchOptions(Settings.SearchOptionIds);

                //also get the aspects that are in the aspect list!
                searchAspectList = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(Settings.SearchAspectId);
            }

            //Sorting.
            bool sortBySearchEnabledSp = false;
            // Also creates the parameter manager through GetParameterManager, which the multiplier
            // helpers below read through the field.
            bool displayMissingProducts = DisplayMissingProducts();
            string sortBy = "Specification";

            // A specification sort replaces the requested sort with "Specification", looks up
            // whether that specification type is search enabled and turns off the total-product
            // data request.
            if (Settings.SortBySpecificationTypeId > 0)
            {
                //Get the specification type!
                sortBySearchEnabledSp = _productService.GetSpecificationType(Settings.SortBySpecificationTypeId).SearchEnabled;
                displayMissingProducts = false;
            }
            else
            {
                sortBy = Settings.SortBy;
            }

            var categorySearchInformation = new CategorySearchInformation();
            categorySearchInformation.Index = SiteContext.Current.Site.Code;
            categorySearchInformation.SearchText = Settings.SearchText;
            // Settings use 1-based positions while the search takes a 0-based offset, so
            // StartIndex 21 gives From 20.
            categorySearchInformation.From = Settings.StartIndex - 1;
            categorySearchInformation.Size = Settings.NumberOfRecordsPerPage;
            categorySearchInformation.CompletenessMultiplier = GetCompletenessMultiplier();
            categorySearchInformation.BusinessValueMultiplier = GetBusinessValueMultiplier();
            categorySearchInformation.Debug = false;
            categorySearchInformation.SortBy = sortBy;
            // The sort order is passed lowercased, so "ASC" becomes "asc".
            categorySearchInformation.SortOrder = Settings.SortOrderBy.ToLowerInvariant();
            categorySearchInformation.Country = SiteContext.Current.CurrentUser.Country;
            categorySearchInformation.Category = Settings.Category;
            categorySearchInformation.AspectContents.AddRange(searchAspectList);
            categorySearchInformation.SearchOptions.AddRange(searchOptionList);
            categorySearchInformation.SortSpecTypeId = Settings.SortBySpecificationTypeId;
            categorySearchInformation.SortBySearchEnabledSpec = sortBySearchEnabledSp;

            // Total product data is requested only when missing products may be shown and no
            // specification sort is active.
            categorySearchInformation.IncludeTotalProductData = displayMissingProducts;
            categorySearchInformation.RetrieveUniqueVendors = Settings.RetrieveUniqueVendors;
            categorySearchInformation.FilterVendorIds = Settings.FilterVendorIds;
            categorySearchInformation.EnableShowInMatrixFilter = Settings.EnableShowInMatrixFilter;

            CategoryProductResultDocument resultDocument = _elasticSearchService.SearchSqlBasedCategoryProducts(categorySearchInformation);

            // The unique vendor ids from the aggregation are handed to the search panel through
            // SiteContext.Current.Properties under "SearchPanelVendorIds".
            if (Settings.RetrieveUniqueVendors && resultDocument.Aggregations != null && resultDocument.Aggregations.Vendors != null)
            {
                string vendorIdString = StringHelper.GetCommaSeparatedString(resultDocument.Aggregations.Vendors.Buckets, x => x.Term);
                SiteContext.Current.Properties["SearchPanelVendorIds"] = vendorIdString;
            }

            // PopulateProducts later removes featured ids from this hit list in place.
            CategoryProductHitsDocument searchResults = resultDocument.Hits;
            if (resultDocument.Aggregations != null && resultDocument.Aggregations.Hit != null)
            {
                //Get the product ids for the aggregation - we need this as we dont know which aggregation fields are present!
                _relevantProductIds = StringHelper.GetCommaSeparatedString(resultDocument.Aggregations.Hit.Terms, x => x.Term);
            }

            return searchResults;
        }

        /// <summary>
        /// Runs a second search limited to FeaturedItemCount hits whose score reaches a percentage
        /// of the main search's top score, and returns their content ids in hit order.
        /// </summary>
        private List<int> GetFeaturedSearchResults(double searchRelevanceScore)
        {
            //Category aspects
            CategorySearchAspectContentCollection searchAspectList = new CategorySearchAspectContentCollection();
            SearchOptionCollection searchOptionList = new SearchOptionCollection();
            if (Settings.Category.IsSearchCategory)
            {
                //this is a navigation parametric search, get the search options!
                searchOptionList = _searchCategoryService.GetSearchOptions(Settings.SearchOptionIds);

                //also get the aspects that are in the aspect list!
                searchAspectList = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(Settings.SearchAspectId);
            }

            // With a top score of 8.0 and a Featured_Relevancy_Score parameter of 75, hits need at
            // least 6.0.
            var featuredRelevanceScore = FeaturedRelevanceyScoreLimit(searchRelevanceScore);
            // Zero when neither the category nor the site sets a limit.
            var featuredItemCount = FeaturedItemCount();

            var categoryFeaturedSearchInfo = new CategorySearchFeaturedProductInformation();

            categoryFeaturedSearchInfo.Index = SiteContext.Current.Site.Code;
            categoryFeaturedSearchInfo.SearchText = Settings.SearchText;
            categoryFeaturedSearchInfo.Size = featuredItemCount;
            categoryFeaturedSearchInfo.CompletenessMultiplier = GetCompletenessMultiplier();
            categoryFeaturedSearchInfo.BusinessValueMultiplier = GetBusinessValueMultiplier();
            categoryFeaturedSearchInfo.Debug = false;
            categoryFeaturedSearchInfo.MinScore = featuredRelevanceScore;
            categoryFeaturedSearchInfo.Country = SiteContext.Current.CurrentUser.Country;
            categoryFeaturedSearchInfo.Category = Settings.Category;
            categoryFeaturedSearchInfo.AspectContents.AddRange(searchAspectList);
            categoryFeaturedSearchInfo.SearchOptions.AddRange(searchOptionList);
            categoryFeaturedSearchInfo.FilterVendorIds = Settings.FilterVendorIds;
            categoryFeaturedSearchInfo.EnableShowInMatrixFilter = Settings.EnableShowInMatrixFilter;

            CategoryFeaturedProductResultDocument resultFeaturedDocument = _elasticSearchService.SearchSqlBasedFeaturedProducts(categoryFeaturedSearchInfo);
            List<CategoryProductHitDocument> result = resultFeaturedDocument.Hits.Hits;

            List<int> featuredContentIds = new List<int>();
            foreach (CategoryProductHitDocument hit in result)
                featuredContentIds.Add(hit.Fields.ContentId);

            return featuredContentIds;
        }

        /// <summary>
        /// Adds products from the database that the index did not return, but only for non-search
        /// categories where DisplayMissingProducts allows it.
        /// </summary>
        private void PopulateMissingProducts()
        {
            //Set the information for the total count
            //Always for search categories!
            //as of 03/10/2013 - always include all products in the total count, even if we dont display them!
            //Also display the products even if we dont display them
            if (DisplayMissingProducts() && !Settings.Category.IsSearchCategory)
            {
                int dbStartIndex = 0;
                int dbProductCount = 0;
                bool isFirstPage = true;
                string sortByName = Settings.SortBy;
                // A relevancy sort is passed to the database query as null; other sort names pass
                // through unchanged.
                if (sortByName == "Relevancy")
                    sortByName = null;

                //Work out how many more data we need to get from the database.
                if (Settings.EndIndex > _totalProductCount)
                {
                    //Should just have page size information, page information and the items that match the search terms so far!
                    //We need to procure any items that dont match the search term

                    dbStartIndex = 1;
                    dbProductCount = Settings.EndIndex - _totalProductCount;

                    // When the whole page lies past the search total, the start moves forward:
                    // with total 45, 20 per page and EndIndex 100, dbProductCount is 55,
                    // dbStartIndex is 55 - 20 + 1 = 36, and isFirstPage becomes false.
                    if (dbProductCount > Settings.NumberOfRecordsPerPage)
                    {
                        //All data is already on this page, so need to display from x
                        //but dont include the page as we dont have all the information!
                        dbStartIndex = dbProductCount - Settings.NumberOfRecordsPerPage + 1;
                        isFirstPage = false;
                    }
                }

                // Otherwise only the count of missing products is fetched, so the total still
                // includes them.
                if (dbProductCount > 0)
                {
                    ProductCollection products = ProductService.GetMissingProductsForCategory(
                        Settings.Category.Id, Settings.VendorId, dbStartIndex, dbProductCount,
                        sortByName, SiteContext.Current.CurrentUser.Location, 
                        Settings.FilterVendorIds, Settings.SortBySpecificationTypeId, _relevantProductIds, Settings.SortOrderBy);
                    if (products.Count > 0)
                        PopulateProductModelCollection(products, isFirstPage);

                    // TotalCount is read with .Value, so the returned collection must carry a
                    // total.
                    _totalProductCount += products.TotalCount.Value;
                }
                else
                {
                    //Just get the count
                    _totalProductCount += ProductService.GetMissingProductCountForCategory(
                        Settings.Category.Id,
                        SiteContext.Current.CurrentUser.Location,
                        Settings.FilterVendorIds, _relevantProductIds);
                } 
            }
        }

        /// <summary>
        /// Loads vendor, article and specification data for the missing products and appends their
        /// models after the search results, merging their ids into _productIds and _vendorIds
        /// without repeats.
        /// </summary>
        private void PopulateProductModelCollection(ProductCollection missingProducts, bool isFirstPage)
        {
            string productIds = StringHelper.GetCommaSeparatedString(missingProducts, x => x.Id);
            _productIds = MergeContentIds(_productIds, productIds);

            ProductVendorsInformationCollection productVendorsInformationList = ProductService.GetProductVendorsInformation(productIds, SiteContext.Current.CurrentUser.Location);
            string vendorIds = GetVendorIdString(productVendorsInformationList);
            _vendorIds = MergeContentIds(_vendorIds, vendorIds);

            ProductArticleInformationCollection productArticleInformationList = null;

            if (Settings.ShowRelatedArticles)
            {
                productArticleInformationList = GetProductArticleInformationList(productIds, Settings.FilterRelatedArticlesByArticleTypeIds);
            }

            SpecificationCollection specifications = ProductService.GetSpecifications(productIds, GetDisplaySpecificationTypeIds());

            _productModels.AddRange(GetProductModelCollection(missingProducts, productVendorsInformationList, specifications, productArticleInformationList, isFirstPage, setFeaturedProductStatus: false));
        }

        #region Computed Properties
        private double FeaturedRelevanceyScoreLimit(double searchRelevanceScore)
        {
            double paramValue = 0;
            double returnScore = 0;

            BaseParameter normalProductParam = _parameterManager.GetCategoryParameter(ParameterType.Featured_Relevancy_Score);
            // A missing, empty or non-numeric parameter leaves the minimum score at 0.
            if (normalProductParam != null && !string.IsNullOrEmpty(normalProductParam.ParameterValue) && double.TryParse(normalProductParam.ParameterValue, out paramValue))
                returnScore = searchRelevanceScore * (paramValue / 100);

            return returnScore;
        }

        /// <summary>
        /// The category parameter wins over the site parameter, and with neither set the value is
        /// 100. The percentage is returned as a factor, so "150" gives 1.5, and a non-integer value
        /// makes int.Parse throw.
        /// </summary>
        private double GetCompletenessMultiplier()
        {
            int paramValue = 100;
            BaseParameter normalProductParam = _parameterManager.GetCategoryParameter(ParameterType.CompletenessMultiplier);
            if (normalProductParam != null && !string.IsNullOrEmpty(normalProductParam.ParameterValue))
                paramValue = int.Parse(normalProductParam.ParameterValue, CultureInfo.CurrentCulture);
            else
            {
                string normalProductSpecParam = _parameterManager.GetSiteParameter(ParameterType.CompletenessMultiplier);
                if (!string.IsNullOrEmpty(normalProductSpecParam))
                    paramValue = int.Parse(normalProductSpecParam, CultureInfo.CurrentCulture);
            }

            return (double)paramValue / 100;
        }

        /// <summary>
        /// Uses the same lookup order and scale as GetCompletenessMultiplier, for the business
        /// value weight.
        /// </summary>
        private double GetBusinessValueMultiplier()
        {
            int paramValue = 100;
            BaseParameter normalProductParam = _parameterManager.GetCategoryParameter(ParameterType.BusinessValueMultiplier);
            if (normalProductParam != null && !string.IsNullOrEmpty(normalProductParam.ParameterValue))
                paramValue = int.Parse(normalProductParam.ParameterValue, CultureInfo.CurrentCulture);
            else
            {
                string normalProductSpecParam = _parameterManager.GetSiteParameter(ParameterType.BusinessValueMultiplier);
                if (!string.IsNullOrEmpty(normalProductSpecParam))
                    paramValue = int.Parse(normalProductSpecParam, CultureInfo.CurrentCulture);
            }

            return (double)paramValue / 100;
        }

        /// <summary>
        /// Category Limit_Featured wins, then site Site_Limit_Featured, else 0; values are whole
        /// numbers parsed with the current culture.
        /// </summary>
        private int FeaturedItemCount()
        {
            int paramValue = 0;
            BaseParameter normalProductParam = _parameterManager.GetCategoryParameter(ParameterType.Limit_Featured);
            if (normalProductParam != null && !string.IsNullOrEmpty(normalProductParam.ParameterValue))
                paramValue = int.Parse(normalProductParam.ParameterValue, CultureInfo.CurrentCulture);
            else
            {
                string normalProductSpecParam = _parameterManager.GetSiteParameter(ParameterType.Site_Limit_Featured);
                if (!string.IsNullOrEmpty(normalProductSpecParam))
                    paramValue = int.Parse(normalProductSpecParam, CultureInfo.CurrentCulture);
            }

            return paramValue;
        }

        /// <summary>
        /// Missing products are shown unless the category parameter says otherwise; a set value
        /// must parse as a boolean such as "true" or "False", or bool.Parse throws.
        /// </summary>
        private bool DisplayMissingProducts()
        {
            var displayMissing = false;
            BaseParameter displayMissingProductsParam = GetParameterManager().GetCategoryParameter(ParameterType.DisplayMissingProducts);
            if (displayMissingProductsParam != null)
                displayMissing = bool.Parse(displayMissingProductsParam.ParameterValue);
            else
                displayMissing = true;

            return displayMissing;
        }
        #endregion //Computed Properties

        #endregion //Private Methods
    }
}
