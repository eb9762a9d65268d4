/*
 * Supplies the shared data plumbing for a search result matrix. Subclasses provide the products
 * and the counts, while this base class resolves parent vendors, works out which specification
 * types the matrix shows, fetches lead actions, product website URLs and article counts, and
 * assembles ProductModel objects. Parent vendors and the visible specification types are cached
 * per instance, so one instance serves one settings and category combination. The display type
 * list and its length dictionary are filled together on first use, and that fill reads
 * Settings.Category, so settings with a category must be in place by then.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Text;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

#endregion

namespace MelraDex.Web.Api.AntibodySearch.SearchResult
{
    public abstract class DataManager
    {
        private MatrixSettings _settings;
        private SpecificationTypeCollection _displaySpecificationTypes;
        /// <summary>
        /// Cache of parent vendors keyed by parent id, so vendors that share a parent cost one
        /// service call per parent per instance.
        /// </summary>
        private Dictionary<int, Vendor> _parentVendors = new Dictionary<int, Vendor>();
        /// <summary>
        /// Maps each displayed specification type id to its display length; it is only ever filled
        /// alongside _displaySpecificationTypes.
        /// </summary>
        private Dictionary<int, int> _specificationTypeDisplayLengths = new Dictionary<int, int>();

        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();

        protected DataManager()
        {
        }

        protected DataManager(MatrixSettings matrixSettings)
        {
            _settings = matrixSettings;
        }

        protected ProductService ProductService
        {
            get { return _productService; }
        }

        public MatrixSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Returns the vendor itself when it has no parent. Otherwise the cache is checked first
        /// and the product service is called only on a miss, so ten products whose vendors all have
        /// parent 7 trigger a single GetVendor(7).
        /// </summary>
        public virtual Vendor GetParentVendor(Vendor vendor)
        {
            Vendor parentVendor = vendor;
            if (vendor.ParentVendorId.HasValue)
            {
                if (_parentVendors.ContainsKey(vendor.ParentVendorId.Value))
                    parentVendor = _parentVendors[vendor.ParentVendorId.Value];
                else
                {
                    parentVendor = _productService.GetVendor(vendor.ParentVendorId.Value);
                    _parentVendors.Add(vendor.ParentVendorId.Value, parentVendor);
                }
            }
            return parentVendor;
        }

        /// <summary>
        /// This property and SpecificationTypeDisplayLength run the same lazy fill, so either one
        /// can be read first.
        /// </summary>
        public virtual SpecificationTypeCollection DisplaySpecificationTypes
        {
            get
            {
                PopulateDisplaySpecificationTypeList();
                return _displaySpecificationTypes;
            }
        }

        private void PopulateDisplaySpecificationTypeList()
        {
            // The null check makes the fill run once per instance, so later changes to
            // Settings.Category are not picked up.
            if (_displaySpecificationTypes == null)
            {
                _displaySpecificationTypes = new SpecificationTypeCollection();
                SpecificationInformationCollection specificationInformations =
                    _productService.GetSpecificationInformation(new[] {Settings.Category.Id});


                foreach (SpecificationInformation specificationInformation in specificationInformations)
                {
                    // A type is shown only if it exists, is visible, and the category marks it for
                    // the matrix. Its display length is recorded under the same condition, so the
                    // two collections stay in step. A type id repeated in the service result would
                    // make Dictionary.Add throw.
                    if (specificationInformation.SpecificationType != null &&
                        specificationInformation.SpecificationType.IsVisible &&
                        specificationInformation.CategorySpecificationType.ShowInMatrix)
                    {
                        _displaySpecificationTypes.Add(specificationInformation.SpecificationType);
                        _specificationTypeDisplayLengths.Add(specificationInformation.SpecificationType.Id,
                            specificationInformation.CategorySpecificationType.SpecDisplayLength);
                    }
                }
            }
        }

        public virtual Dictionary<int, int> SpecificationTypeDisplayLength
        {
            get
            {
                PopulateDisplaySpecificationTypeList();
                return _specificationTypeDisplayLengths;
            }
        }

        public abstract ProductModelCollection GetProducts();

        /// <summary>
        /// Produces a comma-joined id list, e.g. types 5 and 12 give "5,12". The trailing comma is
        /// trimmed, and when no types are visible the result is an empty string.
        /// </summary>
        public virtual string GetDisplaySpecificationTypeIds()
        {
            PopulateDisplaySpecificationTypeList();
            var specIds = new StringBuilder();
            foreach (SpecificationType specificationType in _displaySpecificationTypes)
            {
                specIds.Append(specificationType.Id);
                specIds.Append(",");
            }
            if (specIds.Length > 0)
            {
                specIds.Remove(specIds.Length - 1, 1);
            }
            return specIds.ToString();
        }

        public virtual ActionInformationCollection GetActionInformationList(int productId, int manufacturerId)
        {
            // Lead actions are resolved against four content links at once: the product, the
            // settings' category, the manufacturer and the current site, all for the current
            // user's location.
            var actionContentLinkInfo = new Dictionary<ContentType, int>();
            actionContentLinkInfo.Add(ContentType.Product, productId);
            actionContentLinkInfo.Add(ContentType.Category, Settings.Category.Id);
            actionContentLinkInfo.Add(ContentType.Vendor, manufacturerId);
            actionContentLinkInfo.Add(ContentType.Site, SiteContext.Current.Site.Id);

            return _leadService.GetActionInformationCollection(actionContentLinkInfo,
                SiteContext.Current.CurrentUser.Location);
        }

        public virtual string GetProductWebsiteUrl(int productId, int manufacturerId)
        {
            return _urlService.GetProductWebsiteUrl(productId, manufacturerId, SiteContext.Current.CurrentUser.Location);
        }

        /// <summary>
        /// The article type filter comes from Settings.FilterRelatedArticlesByArticleTypeIds, and
        /// the counts are scoped to the current user's location.
        /// </summary>
        public virtual ProductArticleInformationCollection GetProductArticleInformationList(string productIds,
            string filterArticleTypeIds)
        {
            var articleService = ServiceFactory.CreateService<ArticleService>();
            return articleService.GetProductArticleCountForArticleTypes(productIds,
                Settings.FilterRelatedArticlesByArticleTypeIds, SiteContext.Current.CurrentUser.Location);
        }

        public abstract ParameterManager GetParameterManager();
        public abstract int TotalProductCount { get; }
        public abstract int SearchedProductCount { get; }
        public abstract int PageProductCount { get; }
        public abstract bool RelatedArticlesExist { get; }

        /// <summary>
        /// Builds one ProductModel per product, in input order, by matching the separately fetched
        /// vendor, specification and article lists on product id. Each match is a linear scan over
        /// the whole list, and isAdditional is copied onto every model.
        /// </summary>
        protected ProductModelCollection GetProductModelCollection(ProductCollection products, ProductVendorsInformationCollection productVendorsInformationList,
            SpecificationCollection specifications, ProductArticleInformationCollection productArticleInformationList, 
            bool isAdditional)
        {
            var productModelCollection = new ProductModelCollection();

            foreach (Product product in products)
            {
                var productModel = new ProductModel();
                productModel.Product = product;
                productModel.IsAdditionalProduct = isAdditional;

                // Only the first vendor information entry for a product is used; a product without
                // one keeps an empty vendor list.
                ProductVendorsInformation productVendorInformation = productVendorsInformationList.FirstOrDefault(p => p.ProductId == product.Id);
                if(productVendorInformation != null)
                    productModel.ProductVendorInformationList.AddRange(productVendorInformation.VendorInformation);

                // Specifications of other content types are excluded even when their ContentId
                // equals the product id.
                productModel.SpecificationList.AddRange(
                    specifications.Where(
                        s => s.ContentType == ContentType.Product && s.ContentId == product.Id));

                // Articles are attached only when the settings enable related articles; otherwise
                // productArticleInformationList is not read.
                if(Settings.ShowRelatedArticles)
                    productModel.ProductArticleInformationList.AddRange(productArticleInformationList.Where(a => a.ProductId == product.Id));
                productModelCollection.Add(productModel);
            }
            return productModelCollection;
        }
    }
}
