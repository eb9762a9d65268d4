/*
 * Supplies matrix product data for one request, loading everything lazily on the first GetProducts
 * call. It takes products from one of three sources, then loads vendor information, optional
 * related articles, specifications, product models, lead actions, ratings and search options. The
 * comma-separated product and vendor id strings built during that load are stored in fields and
 * later feed GetParameterManager. ProductId, ProductCompressionGroupId, MatrixTypeId and Settings
 * must be set before GetProducts, and GetProducts should run before GetParameterManager. Three of
 * the product count properties throw NotSupportedException, and the vendor-compressed count is
 * always null.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;
using ObmeMex.Helpers;
using ObmeMex.Modules.UI.Controls;
using ObmeMex.Modules.UI.Controls.Comparison;
using ObmeMex.Modules.UI.Controls.Tip;

namespace ObmeMex.Modules.Matrix
{
	/// <summary>
	/// For notes on requirements see DataManager.
	/// </summary>
	public class AjaxDataManager : DataManager
	{
	    /// <summary>
	    /// Null until the first GetProducts call, then cached for the lifetime of this instance.
	    /// </summary>
	    private ProductModelCollection _productModels;
	    private ParameterManager _parameterManager;
// ReSharper disable InconsistentNaming
	    private string _productIds;
// ReSharper restore InconsistentNaming
	    private string _vendorIds;
	    /// <summary>
	    /// Becomes true only when related articles are enabled and at least one article is found.
	    /// </summary>
	    private bool _relatedArticlesExist;

        public int ProductCompressionGroupId { get; set; }
        public int ProductId { get; set; }
        public int MatrixTypeId { get; set; }

	    private ContentService _contentService = ServiceFactory.CreateService<ContentService>();

        public AjaxDataManager(MatrixSettings matrixSettings)
            : base(matrixSettings)
        {

        }

        public override ProductModelCollection GetProducts()
        {
            if (_productModels == null)
            {
                // Assigned before PopulateProducts runs, which replaces it at the end. If
                // population throws, later calls return this empty collection and do not retry.
                _productModels = new ProductModelCollection();
                PopulateProducts();
            }

            return _productModels;
        }

        public override ParameterManager GetParameterManager()
        {
            if (_parameterManager == null)
            {
                // Built once from the id strings present at the first call. If it is called before
                // GetProducts, the ids are null and that result stays cached.
                _parameterManager = new ParameterManager(SiteContext.Current.Site.Id, Settings.Category.Id, _productIds, _vendorIds);
            }

            return _parameterManager;
        }

	    public override int TotalProductCount
	    {
	        get { throw new NotSupportedException(); }
	    }

	    public override int SearchedProductCount
	    {
	        get { throw new NotSupportedException(); }
	    }

	    public override int? TotalProductCountWhenVendorCompressed
	    {
	        get { return null; }
	    }

	    public override int PageProductCount
	    {
	        get { throw new NotSupportedException(); }
	    }

        public override bool RelatedArticlesExist
        {
            get { return _relatedArticlesExist; }
        }

        private void PopulateProducts()
        {
            ProductCollection products = null;

            // Products come from the vendor-compressed Elasticsearch search, from the child
            // products of the compression group when no explicit child ids are set, or from the
            // explicit child id list.
            if (Settings.RetrieveVendorCompressedExpandedProducts)
            {
                CategoryProductResultDocument searchResult = ServiceFactory.CreateService<ElasticsearchService>().SearchSqlBasedCategoryProducts(Settings.CategorySearchInformation);
                StringBuilder sb = new StringBuilder();

                foreach (CategoryProductHitDocument categoryProduct in searchResult.Hits.Hits)
                {
                    // Each id is appended with a trailing comma, which is trimmed below. For
                    // example, hits 5 and 9 give "5,9," and then "5,9". No hits leave an empty
                    // string.
                    sb.Append(categoryProduct.Fields.ContentId.ToString(CultureInfo.InvariantCulture) + ",");
                }

                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                products = ProductService.GetProducts(sb.ToString());
            }
            else if (string.IsNullOrWhiteSpace(Settings.ChildProductIds))
            {
                products = ProductService.GetChildProductsForCompressionGroupCategory(ProductId, ProductCompressionGroupId, Settings.Category.Id, SiteContext.Current.CurrentUser.Location);
            }
            else
            {
                products = ProductService.GetProducts(Settings.ChildProductIds);
            }

            //Need the product ids for lead actions.
            _productIds = StringHelper.GetCommaSeparatedString(products, p => p.Id);

            // Set some information on the products
            ProductVendorsInformationCollection productVendors = ProductService.GetProductVendorsInformation(_productIds, SiteContext.Current.CurrentUser.Location);

            if (Settings.RetrieveVendorCompressedExpandedProducts)
            {
                // Vendor ids are only filled in vendor-compressed mode. Otherwise _vendorIds stays
                // null when it reaches ParameterManager.
                _vendorIds = MatrixHelper.GetVendorIdString(productVendors);
            }

            ProductArticleInformationCollection productArticles = null;

            if (Settings.ShowRelatedArticles)
            {
                productArticles = GetProductArticleInformationList(_productIds, Settings.FilterRelatedArticlesByArticleTypeIds);

                if (productArticles.Count > 0)
                {
                    _relatedArticlesExist = true;
                }
            }

            SpecificationCollection specifications = new SpecificationCollection();

            // With MatrixTypeId 2 in child-product mode, only specifications not present on the
            // parent ProductId are shown. Every other case loads specifications for all listed
            // products.
            if (MatrixTypeId == 2)
            {
                if (Settings.RetrieveVendorCompressedExpandedProducts) //vendor compressed
                {
                    specifications = ProductService.GetSpecifications(_productIds, GetDisplaySpecificationTypeIds());
                }
                else //childproducts
                {
                    specifications = ProductService.GetSpecificationsNotInParent(ProductId, GetDisplaySpecificationTypeIds());
                }
            }
            else //standard matrix type
            {
                specifications = ProductService.GetSpecifications(_productIds, GetDisplaySpecificationTypeIds());
            }

            _productModels = GetProductModelCollection(products, productVendors, specifications, productArticles, false, false);

            //Actions
            string manufacturerIds = GetManufacturerIdString(productVendors);

            // Created only after _productIds is known, because ActionManager issues its lead
            // action queries from these ids in its constructor.
            ActionManager = new ActionManager(_productIds, manufacturerIds, Settings.Category.Id);

            if (Settings.DisplayRatings)
            {
                // Ratings are appended to ContentRatings rather than replacing it.
                ContentRatings.AddRange(_contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, _productIds));
            }

            // Search options take the product ids and the ids of OrderedSearchGroupCollection,
            // both as comma-separated strings.
            PopulateSearchOptionsForProducts(_productIds, StringHelper.GetCommaSeparatedString(OrderedSearchGroupCollection.Select(sg => sg.Id)));
        }
    }
}
