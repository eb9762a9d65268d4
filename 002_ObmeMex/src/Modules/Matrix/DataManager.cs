/*
 * Base class for the product sources behind a matrix module. Subclasses load products and expose
 * counts and a parameter manager; this class supplies the shared lookups. It lazily builds the
 * visible specification types, their display lengths, CSS column widths and name-ordered search
 * groups, all in one pass. It caches parent vendors, and it assembles ProductModel objects from
 * flat service results by matching product ids. Some state, such as compression groups and
 * per-product search options, is filled in by subclasses through protected members and then read
 * back by the renderers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.ParameterManagement.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Helpers.Filter;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Helpers.WindowsConfiguration;

namespace ObmeMex.Modules.Matrix
{
    public abstract class DataManager
    {
        private MatrixSettings _settings;

        /// <summary>
        /// Caches parent vendors by id for the life of this manager, so each parent is fetched from
        /// the product service once.
        /// </summary>
        private Dictionary<int, Vendor> _parentVendors = new Dictionary<int, Vendor>();

        private SpecificationTypeCollection _displaySpecificationTypes;

        /// <summary>
        /// Display length of each visible specification type, keyed by specification type id;
        /// filled alongside the display type list.
        /// </summary>
        private Dictionary<int, int> _specificationTypeDisplayLengths = new Dictionary<int, int>();

        /// <summary>
        /// Column widths keyed "st_{specTypeId}" for specifications and "sg_{searchGroupId}" for
        /// search groups; the prefixes keep the two id ranges from colliding.
        /// </summary>
        private Dictionary<string, double> _cssColumnWidth = new Dictionary<string, double>();

        private ActionManager _actionManager;

        /// <summary>
        /// Compression groups keyed by product id; they stay null until a subclass assigns
        /// CompressionGroups.
        /// </summary>
        private Dictionary<int, ProductCompressionGroupInformationCollection> _productCompressionGroups;

        /// <summary>
        /// Is used to communicate to classes of type UrlService
        /// </summary>
        protected UrlService _urlService = ServiceFactory.CreateService<UrlService>();

        /// <summary>
        /// Is used to communicate to classes of type LeadService
        /// </summary>
        protected LeadService _leadService = ServiceFactory.CreateService<LeadService>();

        /// <summary>
        /// Is used to communicate to classes of type ElasticsearchService.
        /// </summary>
        protected ElasticsearchService _elasticSearchService = ServiceFactory.CreateService<ElasticsearchService>();

        /// <summary>
        /// Defines an instance for the SearchCategoryService.
        /// </summary>
        protected SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

        /// <summary>
        /// Defines the product service instance for the data provider.
        /// </summary>
        protected VerticalPlatform.Core.Services.ProductService _productService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ProductService>();

        /// <summary>
        /// Defines an instance of the search service for the data manager.
        /// </summary>
        protected SearchService _searchService = ServiceFactory.CreateService<SearchService>();

        /// <summary>
        /// Ratings lookup used by GetProductContentRating; it starts empty, so lookups return null
        /// until something adds ratings.
        /// </summary>
        private ContentRatingCollection _contentRatings = new ContentRatingCollection();

        /// <summary>
        /// Search options keyed by product id; PopulateSearchOptionsForProducts replaces the whole
        /// dictionary.
        /// </summary>
        private Dictionary<int, SearchOptionCollection> _productSearchOptionsList = new Dictionary<int, SearchOptionCollection>();

        /// <summary>
        /// Search groups with a column width for this category, sorted by name; filled once by the
        /// lazy population.
        /// </summary>
        private SearchGroupCollection _orderedSearchGroupCollection = new SearchGroupCollection();

        /// <summary>
        /// Gets the total product count for Vendor Compression.
        /// </summary>
        /// <returns>
        /// <see cref="int?" />
        /// </returns>
        public abstract int? TotalProductCountWhenVendorCompressed { get; }

        protected DataManager()
        {
        }

        /// <summary>
        /// Settings must carry a Category before any display-specification member is read, because
        /// the lazy population uses its id.
        /// </summary>
        protected DataManager(MatrixSettings matrixSettings)
        {
            _settings = matrixSettings;
        }

        public ActionManager ActionManager
        {
            get { return _actionManager; }
            set { _actionManager = value; }
        }

        /// <summary>
        /// Gets the product service instance.
        /// </summary>
        protected VerticalPlatform.Core.Services.ProductService ProductService
        {
            get { return this._productService; }
        }

        public MatrixSettings Settings
        {
            get { return _settings; }
        }

        public abstract ProductModelCollection GetProducts();

        public abstract ParameterManager GetParameterManager();

        /// <summary>
        /// Returns the vendor itself when it has no parent; otherwise it returns the parent from
        /// the cache, fetching and caching it on the first request.
        /// </summary>
        public virtual Vendor GetParentVendor(Vendor vendor)
        {
            Vendor parentVendor = vendor;

            if (vendor.ParentVendorId.HasValue)
            {
                if (_parentVendors.ContainsKey(vendor.ParentVendorId.Value))
                {
                    parentVendor = _parentVendors[vendor.ParentVendorId.Value];
                }
                else
                {
                    parentVendor = _productService.GetVendor(vendor.ParentVendorId.Value);
                    _parentVendors.Add(vendor.ParentVendorId.Value, parentVendor);
                }
            }

            return parentVendor;
        }

        public virtual SpecificationTypeCollection DisplaySpecificationTypes
        {
            get
            {
                PopulateDisplaySpecificationTypeList();

                return _displaySpecificationTypes;
            }
        }

        /// <summary>
        /// One-time population guarded by the null check on _displaySpecificationTypes, so the
        /// three collections and the widths are built together on the first access through any of
        /// the public members.
        /// </summary>
        private void PopulateDisplaySpecificationTypeList()
        {
            if (_displaySpecificationTypes == null)
            {
                _displaySpecificationTypes = new SpecificationTypeCollection();

                // Traverse the collection and retrieve specification types where the Is Visible flag is "1"
                foreach (SpecificationInformation specification in _productService.GetSpecificationInformation(Settings.Category.Id))
                {
                    // A specification is shown only when all five checks pass: the type exists, is
                    // visible and enabled, and its category link is enabled and marked to show in
                    // the matrix.
                    if (specification.SpecificationType != null && specification.SpecificationType.IsVisible && specification.SpecificationType.Enabled && specification.CategorySpecificationType.Enabled && specification.CategorySpecificationType.ShowInMatrix)
                    {
                        // Uses Add, so each visible specification type id must appear once in the
                        // service result; Dictionary.Add throws on a repeated key.
                        _cssColumnWidth.Add(string.Format("st_{0}", specification.SpecificationType.Id), specification.CategorySpecificationType.CssWidth);

                        _displaySpecificationTypes.Add(specification.SpecificationType);

                        _specificationTypeDisplayLengths.Add(specification.SpecificationType.Id, specification.CategorySpecificationType.SpecDisplayLength);
                    }
                }

                CategorySearchGroupCollection categorySearchGroupCollection;
                // Fetches the category's search groups for display option 1; their widths are
                // written with the indexer, so a repeated group id keeps the last width.
                categorySearchGroupCollection = _searchCategoryService.GetCategorySearchGroupsByCategoryIdDisplayOption(Settings.Category.Id.ToString(), 1);

                foreach (CategorySearchGroup categorySearchGroup in categorySearchGroupCollection)
                {
                    _cssColumnWidth[string.Format("sg_{0}", categorySearchGroup.SearchGroupId)] = categorySearchGroup.CssWidth;
                }

                // Distinct ids are joined into one comma-separated string for a single service
                // call, and the groups returned are sorted by name.
                _orderedSearchGroupCollection.AddRange(_searchCategoryService.GetSearchGroups(StringHelper.GetCommaSeparatedString(categorySearchGroupCollection.Select(csg => csg.SearchGroupId).Distinct())).OrderBy(sg => sg.Name));
            }
        }

        public SearchGroupCollection OrderedSearchGroupCollection
        {
            get
            {
                this.PopulateDisplaySpecificationTypeList();
                return this._orderedSearchGroupCollection;
            }
        }

        public Dictionary<int, SearchOptionCollection> ProductSearchOptionsList
        {
            get { return this._productSearchOptionsList; }
        }

        public virtual Dictionary<int, int> SpecificationTypeDisplayLength
        {
            get
            {
                PopulateDisplaySpecificationTypeList();
                return _specificationTypeDisplayLengths;
            }
        }

        /// <summary>
        /// Joins the visible type ids with commas and removes the trailing comma, so types 3 and 7
        /// give "3,7" and no types give an empty string.
        /// </summary>
        public virtual string GetDisplaySpecificationTypeIds()
        {
            PopulateDisplaySpecificationTypeList();

            StringBuilder ids = new StringBuilder();

            foreach (SpecificationType specificationType in _displaySpecificationTypes)
            {
                ids.Append(specificationType.Id);
                ids.Append(",");
            }

            if (ids.Length > 0)
            {
                ids.Remove(ids.Length - 1, 1);
            }

            return ids.ToString();
        }

        /// <summary>
        /// Asks the lead service for the actions that apply to this product at product, category,
        /// vendor and site level for the current user's location.
        /// </summary>
        public virtual ActionInformationCollection GetActionInformationList(int productId, int manufacturerId)
        {
            Dictionary<ContentType, int> contentIdList = new Dictionary<ContentType, int>();
            contentIdList.Add(ContentType.Product, productId);
            contentIdList.Add(ContentType.Category, Settings.Category.Id);
            contentIdList.Add(ContentType.Vendor, manufacturerId);
            contentIdList.Add(ContentType.Site, SiteContext.Current.Site.Id);

            return _leadService.GetActionInformationCollection(contentIdList, SiteContext.Current.CurrentUser.Location, productId);
        }

        /// <summary>
        /// Resolves the manufacturer's product website link for the current user's location; the
        /// renderers call it when direct click-through is on.
        /// </summary>
        public virtual string GetProductWebsiteUrl(int productId, int manufacturerId)
        {
            return _urlService.GetProductWebsiteUrl(productId, manufacturerId, SiteContext.Current.CurrentUser.Location);
        }

        public abstract int TotalProductCount { get; }

        public abstract int SearchedProductCount { get; }

        public abstract int PageProductCount { get; }

        public abstract bool RelatedArticlesExist { get; }

        /// <summary>
        /// Counts articles per product, filtering article types with
        /// Settings.FilterRelatedArticlesByArticleTypeIds and the user's location.
        /// </summary>
        public virtual ProductArticleInformationCollection GetProductArticleInformationList(string productIds, string filterArticleTypeIds)
        {
            VerticalPlatform.Core.Services.ArticleService articleService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ArticleService>();

            return articleService.GetProductArticleCountForArticleTypes(productIds, Settings.FilterRelatedArticlesByArticleTypeIds, SiteContext.Current.CurrentUser.Location);
        }

        /// <summary>
        /// Builds one ProductModel for each product, in input order, by picking its vendor
        /// information, specifications and articles from the flat lists by product id.
        /// </summary>
        protected ProductModelCollection GetProductModelCollection(ProductCollection products, ProductVendorsInformationCollection productVendorsInformationList, SpecificationCollection specifications, ProductArticleInformationCollection productArticleInformationList, bool isAdditional, bool setFeaturedProductStatus = false)
        {
            ProductModelCollection productModelCollection = new ProductModelCollection();

            foreach (Product product in products)
            {
                ProductModel productModel = new ProductModel();
                productModel.Product = product;
                productModel.IsAdditionalProduct = isAdditional;

                // Only when asked does a product get a featured status; Featured and Optional rank
                // both count, and other ranks leave the model's default.
                if (setFeaturedProductStatus)
                {
                    // Determine if the current product is a featured product based on the action rank.
                    productModel.IsFeaturedProduct = product.Rank == (int)ProductRank.Featured || product.Rank == (int)ProductRank.Optional;
                }

                // Only the first vendor-information entry for the product is used; a product
                // without one keeps an empty vendor list.
                ProductVendorsInformation productVendorInformations = productVendorsInformationList.FirstOrDefault(p => p.ProductId == product.Id);
                if (productVendorInformations != null)
                {
                    productModel.ProductVendorInformationList.AddRange(productVendorInformations.VendorInformation);
                }

                // Keeps only product-level specifications, so specifications attached to other
                // content types with the same id are excluded.
                productModel.SpecificationList.AddRange(specifications.Where(s => s.ContentType == ContentType.Product && s.ContentId == product.Id));

                // Articles are attached only when related articles are shown, so the article list
                // may be empty otherwise.
                if (Settings.ShowRelatedArticles)
                {
                    productModel.ProductArticleInformationList.AddRange(productArticleInformationList.Where(a => a.ProductId == product.Id));
                }

                productModelCollection.Add(productModel);
            }

            return productModelCollection;
        }

        /// <summary>
        /// Collects unique manufacturer vendor ids in the order first seen, so manufacturers 5, 9
        /// and 5 give "5,9"; vendors that are not manufacturers are skipped.
        /// </summary>
        public string GetManufacturerIdString(ProductVendorsInformationCollection productVendorsInformationList)
        {
            List<int> manufacturerIds = new List<int>();

            foreach (ProductVendorsInformation productVendorsInformation in productVendorsInformationList)
            {
                foreach (ProductVendorInformation productVendorInformation in productVendorsInformation.VendorInformation)
                {
                    if (productVendorInformation.ProductVendor.IsManufacturer && !manufacturerIds.Contains(productVendorInformation.Vendor.Id))
                    {
                        manufacturerIds.Add(productVendorInformation.Vendor.Id);
                    }
                }
            }

            return StringHelper.GetCommaSeparatedString(manufacturerIds, x => x);
        }

        /// <summary>
        /// Returns null when no groups are loaded or the product has none, so callers must check
        /// for null.
        /// </summary>
        public ProductCompressionGroupInformationCollection GetProductCompressionGroups(int productId)
        {
            ProductCompressionGroupInformationCollection productCompressionGroups = null;

            if (CompressionGroups != null && CompressionGroups.ContainsKey(productId))
            {
                productCompressionGroups = CompressionGroups[productId];
            }

            return productCompressionGroups;
        }

        protected Dictionary<int, ProductCompressionGroupInformationCollection> CompressionGroups
        {
            get { return _productCompressionGroups; }
            set { _productCompressionGroups = value; }
        }

        protected ContentRatingCollection ContentRatings
        {
            get { return _contentRatings; }
        }

        public virtual Dictionary<string, double> CssColumnWidth
        {
            get
            {
                PopulateDisplaySpecificationTypeList();
                return _cssColumnWidth;
            }
        }

        /// <summary>
        /// Populate the SearchOptionCollection
        /// </summary>
        protected void PopulateSearchOptionsForProducts(string productIds, string searchGroupIds)
        {
            this._productSearchOptionsList = this._productService.GetProductSearchOptionsByProductIdListSearchGroupIdList(productIds, searchGroupIds);
        }


        /// <summary>
        /// Returns the first rating whose content id matches, or null when the product has no
        /// rating.
        /// </summary>
        public ContentRating GetProductContentRating(int productId)
        {
            return ContentRatings.FirstOrDefault(rating => rating.ContentId == productId);
        }

    }
}
