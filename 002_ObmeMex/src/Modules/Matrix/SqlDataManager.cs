/*
 * Loads one page of matrix products through the product, content and action services and builds a
 * ProductModel for each, caching the result for the life of the instance. GetProducts runs
 * PopulateProducts on its first call only. That run fills the product page, the total count,
 * comma-separated product and vendor id strings, related articles, specifications, the
 * ActionManager, compression groups, search options and, optionally, ratings. It times each step
 * and logs each time through Settings. PageProductCount reads the cached collection, so
 * GetProducts must run before it.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Diagnostics;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.SqlClient;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Extensions.Services;
using VerticalPlatform.Core.Configuration;
using MelraDex.Web;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core;


namespace ObmeMex.Modules.Matrix
{
    public class SqlDataManager : DataManager
    {
        private ProductModelCollection _productModels = null;
        private ParameterManager _parameterManager = null;
        private string _productIds;
        private string _vendorIds;
        /// <summary>
        /// The TotalCount reported with the loaded page; TotalProductCount and SearchedProductCount
        /// both return it.
        /// </summary>
        private int _totalProductCount = 0;
        private bool _relatedArticlesExist;

        /// <summary>
        /// Ids 5, 9 and 12 give "5,9,12". An empty collection gives an empty string, because the
        /// trailing comma is only removed when something was appended.
        /// </summary>
        private static string GetProductIdString(ProductCollection products)
        {
            StringBuilder productIds = new StringBuilder();
            foreach (Product product in products)
            {
                productIds.Append(product.Id);
                productIds.Append(",");
            }
            if (productIds.Length > 0)
                productIds.Remove(productIds.Length - 1, 1);

            return productIds.ToString();
        }

        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();

        public SqlDataManager(MatrixSettings matrixSettings)
            : base(matrixSettings)
        {

        }

        

        /// <summary>
        /// The null check makes loading happen once; later calls return the cached collection,
        /// which PopulateProducts replaces with the built models.
        /// </summary>
        public override ProductModelCollection GetProducts()
        {
            if (_productModels == null)
            {
                _productModels = new ProductModelCollection();
                PopulateProducts();
            }
            return _productModels;
        }

        public override ParameterManager GetParameterManager()
        {
            // Built from the site and category parameters in Settings; only a manager that already
            // exists when products load also receives product and vendor parameters.
            if (_parameterManager == null)
                _parameterManager = new ParameterManager(this.Settings.SiteParameters, this.Settings.CategoryParameters);

            return _parameterManager;
        }

        public override int TotalProductCount
        {
            get { return _totalProductCount; }
        }

        public override int SearchedProductCount
        {
            get { return _totalProductCount; }
        }

        public override int? TotalProductCountWhenVendorCompressed
        {
            get { return null; }
        }

        public override int PageProductCount
        {
            get { return _productModels.Count; }
        }

        public override bool RelatedArticlesExist
        {
            get { return _relatedArticlesExist; }
        }

        private void PopulateProducts()
        {

            ProductCollection productList;

            Stopwatch sw = Stopwatch.StartNew();

            // Full-text search is used only when it is enabled and search text is present;
            // otherwise the category listing runs with the same paging, sorting and vendor
            // filters.
            if (this.Settings.EnableFullTextSearch && !string.IsNullOrEmpty(this.Settings.SearchText))
            {
                sw.Restart();
                productList = ProductService.GetSearchedProducts(SiteContext.Current.Site.Id, this.Settings.SearchText, this.Settings.Category.Id, this.Settings.VendorId, this.Settings.StartIndex, this.Settings.EndIndex, this.Settings.SortBy, SiteContext.Current.CurrentUser.Location, this.Settings.FilterVendorIds, this.Settings.SortBySpecificationTypeId, this.Settings.SortOrderBy);
                sw.Stop();
                this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager FulltextSearch");
            }
            else
            {
                
                sw.Restart();
                productList = ProductService.GetProducts(this.Settings.Category.Id, this.Settings.VendorId, this.Settings.StartIndex, this.Settings.EndIndex, this.Settings.SortBy, SiteContext.Current.CurrentUser.Location, this.Settings.FilterVendorIds, this.Settings.SortBySpecificationTypeId, this.Settings.SortOrderBy);
                sw.Stop();
                this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Get Products");
            }

            // Stores the reported total, while PageProductCount counts only the models actually
            // built for this page.
            _totalProductCount = productList.TotalCount.Value;
            _productIds = GetProductIdString(productList);

            sw.Restart();
            ProductVendorsInformationCollection productVendorsInformationList = ProductService.GetProductVendorsInformation(_productIds, SiteContext.Current.CurrentUser.Location);
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Get Vendor Information");

            _vendorIds = MatrixHelper.GetVendorIdString(productVendorsInformationList);

            // Only a ParameterManager created before this point gets the product and vendor
            // parameters; one created later by GetParameterManager does not.
            if (_parameterManager != null)
                _parameterManager.LoadProductVendorParameters(_productIds, _vendorIds);


            // Stays null when related articles are turned off and is passed on as null to
            // GetProductModelCollection.
            ProductArticleInformationCollection productArticleInformationList = null;

            if (this.Settings.ShowRelatedArticles == true)
            {
                sw.Restart();
                productArticleInformationList = GetProductArticleInformationList(_productIds, Settings.FilterRelatedArticlesByArticleTypeIds);
                sw.Stop();
                this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Articles");

                if (productArticleInformationList.Count > 0)
                    _relatedArticlesExist = true;
            }

            sw.Restart();
            SpecificationCollection specificationList = ProductService.GetSpecifications(_productIds, GetDisplaySpecificationTypeIds());
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Specifications");

            sw.Restart();
            _productModels = GetProductModelCollection(productList, productVendorsInformationList, specificationList, productArticleInformationList,false, true);
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Models");

            // Manufacturer ids are gathered separately from all vendor ids because the
            // ActionManager is built for manufacturers only; ProductModel.PopulateProductActions
            // uses it whenever it is set.
            string manufacturerIds = GetManufacturerIdString(productVendorsInformationList);

            sw.Restart();
            this.ActionManager = new ActionManager(_productIds, manufacturerIds, base.Settings.Category.Id);
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Actions");

            sw.Restart(); 
            // Compression groups are looked up for the page's products within the current category
            // and user location.
            this.CompressionGroups = ProductService.GetProductCompressionGroupsForCategory(_productIds,base.Settings.Category.Id, SiteContext.Current.CurrentUser.Location);
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Compression Groups");

            sw.Restart();
            // Search options are loaded for the page's products, limited to the ordered search
            // groups whose ids are joined into a comma-separated string.
            PopulateSearchOptionsForProducts(_productIds, StringHelper.GetCommaSeparatedString<int>(this.OrderedSearchGroupCollection.Select(sg => sg.Id)));
            sw.Stop();
            this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Search Options");

            // Ratings are appended to ContentRatings only when DisplayRatings is true.
            if (this.Settings.DisplayRatings == true)
            {
                sw.Restart();
                ContentRatings.AddRange(_contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, _productIds));
                sw.Stop();
                this.Settings.LogEventLoadTime((int)sw.ElapsedMilliseconds, "SqlDataManager Product Ratings");
            }
        }
    }
}
