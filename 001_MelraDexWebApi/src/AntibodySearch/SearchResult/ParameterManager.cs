/*
 * Loads the site, category, product and vendor parameter collections once through the services,
 * then answers every lookup from memory. The display-status getters walk from the most specific
 * level toward the site, moving up when a row is missing or holds Inherit, and end at Off.
 * ProductModel.PopulateActionParameters queries it per product and vendor, so the manager must
 * hold rows for those ids. LoadProductVendorParameters swaps in new product and vendor sets while
 * keeping the site and category ones.
 */
using System;
using System.Globalization;
using System.Linq;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class ParameterManager {
		private CategoryParameterCollection _categoryParameters;
		private SiteParameterCollection _siteParameters;
		private ProductParameterCollection _productParameters;
		private VendorParameterCollection _vendorParameters;

		/// <summary>
		/// Field initializers run before either constructor body, so these services already exist
		/// when the constructors call them.
		/// </summary>
		private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
	    private ProductService _productService = ServiceFactory.CreateService<ProductService>();
	    private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

	    public ParameterManager(int siteId, int categoryId, string productIds, string vendorIds) {
	        _siteParameters = _siteService.GetSiteParameterListBySiteId(siteId);
	        _categoryParameters = _categoryService.GetCategoryParametersByCategoryId(categoryId);
	        _productParameters= _productService.GetProductParameters(productIds);
	        _vendorParameters = _productService.GetVendorParameters(vendorIds);
        }

	    /// <summary>
	    /// With no category, the category collection is empty, so category lookups find nothing and
	    /// the hierarchical category getters fall through to the site.
	    /// </summary>
	    public ParameterManager(int siteId, string productIds, string vendorIds) {
	        _siteParameters = _siteService.GetSiteParameterListBySiteId(siteId);
	        _categoryParameters = new CategoryParameterCollection();
	        _productParameters = _productService.GetProductParameters(productIds);
	        _vendorParameters = _productService.GetVendorParameters(vendorIds);
	    }

	    /// <summary>
	    /// Enum.Parse accepts a member name or a numeric string and throws on null, empty or
	    /// unrecognised text.
	    /// </summary>
	    private static DisplayStatus GetDisplayStatus(string parameterValue) {
            return (DisplayStatus)Enum.Parse(typeof(DisplayStatus), parameterValue);
	    }
        
	    /// <summary>
	    /// Resolves vendor, then category, then site. A missing vendor row, or one holding Inherit,
	    /// defers to GetHierarchicalCategoryDisplayStatusParameter.
	    /// </summary>
	    public DisplayStatus GetHierarchicalVendorDisplayStatusParameter(int vendorId, ParameterType parameterType) {
            var result = DisplayStatus.Off;
	        var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);

	        // The inherit test compares text, so only the integer form of Inherit, written in
	        // invariant culture, defers; any other value is parsed.
	        if (vendorParameter == null || (vendorParameter != null && vendorParameter.ParameterValue == ((int) DisplayStatus.Inherit).ToString(CultureInfo.InvariantCulture))) {
	            result = GetHierarchicalCategoryDisplayStatusParameter(parameterType);
	        } else {
	            result = GetDisplayStatus(vendorParameter.ParameterValue);
            }
            return result;
	    }

	    /// <summary>
	    /// Top of the product, vendor, category, site chain. Example: no product row, a vendor row
	    /// holding Inherit, no category row and a site row holding On gives On; with no site row
	    /// either, the result stays Off.
	    /// </summary>
	    public DisplayStatus GetHierarchicalProductDisplayStatusParameter(int productId, int vendorId, ParameterType parameterType) {
	        var result = DisplayStatus.Off;
	        var productParameter = _productParameters.FirstOrDefault(p => p.ProductId == productId && p.ParameterType == parameterType);

	        if (productParameter == null || (productParameter != null && productParameter.ParameterValue == ((int) DisplayStatus.Inherit).ToString(CultureInfo.InvariantCulture))) {
                result = GetHierarchicalVendorDisplayStatusParameter(vendorId, parameterType);
            } else {
                result = GetDisplayStatus(productParameter.ParameterValue);
	        }
	        return result;
	    }

	    /// <summary>
	    /// Category rows are matched by type alone, because the collection was loaded for a single
	    /// category id; the first match wins.
	    /// </summary>
	    public DisplayStatus GetHierarchicalCategoryDisplayStatusParameter(ParameterType parameterType) {
	        var result = DisplayStatus.Off;
	        var categoryParameter = _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);

            if (categoryParameter == null || (categoryParameter != null && categoryParameter.ParameterValue == ((int)DisplayStatus.Inherit).ToString(CultureInfo.InvariantCulture))) {
	            result = GetSiteDisplayStatusParameter(parameterType);
	        } else {
	            result = GetDisplayStatus(categoryParameter.ParameterValue);
	        }
            return result;
	    }

        /// <summary>
        /// Unlike the hierarchical vendor lookup, a missing or Inherit vendor row skips the
        /// category level and goes straight to the site.
        /// </summary>
        public DisplayStatus GetVendorDisplayStatusParameter(int vendorId, ParameterType parameterType) {
	        var result = DisplayStatus.Off;
	        var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);

            if (vendorParameter == null || (vendorParameter != null && vendorParameter.ParameterValue == ((int)DisplayStatus.Inherit).ToString(CultureInfo.InvariantCulture))) {
                result = GetSiteDisplayStatusParameter(parameterType);
            }
            else {
                result = GetDisplayStatus(vendorParameter.ParameterValue);
            }
            return result;
        }

        /// <summary>
        /// Returns defaultStatus only when no vendor row exists. A present row is parsed as it is,
        /// so a stored Inherit comes back as Inherit with no site fallback.
        /// </summary>
        public DisplayStatus GetVendorDisplayStatusParameter(int vendorId, ParameterType parameterType, DisplayStatus defaultStatus) {
            var result = defaultStatus;
            var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);

            if (vendorParameter != null) {
                result = GetDisplayStatus(vendorParameter.ParameterValue);
            }
            return result;
        }

	    /// <summary>
	    /// Bottom of every display-status chain; with no site row the result is Off.
	    /// </summary>
	    public DisplayStatus GetSiteDisplayStatusParameter(ParameterType parameterType) {
	        var result = DisplayStatus.Off;
	        var siteParameter = _siteParameters.FirstOrDefault(p => p.ParameterType == parameterType);

	        if (siteParameter != null) {
                result = GetDisplayStatus(siteParameter.ParameterValue);
	        }
	        return result;
	    }

	    /// <summary>
	    /// A missing site row gives string.Empty, not null.
	    /// </summary>
	    public string GetSiteParameter(ParameterType parameterType) {
	        var result = string.Empty;
	        var siteParameter = _siteParameters.FirstOrDefault(p => p.ParameterType == parameterType);

	        if (siteParameter != null) {
	            result = siteParameter.ParameterValue;
	        }
	        return result;
	    }

	    /// <summary>
	    /// Falls back to the site when the category row is missing or its value is null or empty,
	    /// so an empty category value never overrides the site.
	    /// </summary>
	    public string GetHierarchicalCategoryParameter(ParameterType parameterType) {
	        var result = string.Empty;
	        var categoryParameter = _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);

	        if (categoryParameter == null || string.IsNullOrEmpty(categoryParameter.ParameterValue)) {
	            result = GetSiteParameter(parameterType);
	        }
	        else {
	            result = categoryParameter.ParameterValue;
	        }
	        return result;
	    }

	    public BaseParameter GetCategoryParameter(ParameterType parameterType) {
	        return _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);
	    }

	    /// <summary>
	    /// Rows are matched on both content id and type, and any other content type leaves
	    /// parameter null and returns false. The result is true only when the value parses to On,
	    /// so Off and Inherit both give false.
	    /// </summary>
	    public bool GetBooleanParameterValue(ContentType contentType, int contentId, ParameterType parameterType) {
            var result = false;
	        BaseParameter parameter = null;

	        switch (contentType) {
                case ContentType.Category:
	                parameter = _categoryParameters.FirstOrDefault(p => p.CategoryId == contentId && p.ParameterType == parameterType);
	                break;
                case ContentType.Product:
	                parameter = _productParameters.FirstOrDefault(p => p.ProductId == contentId && p.ParameterType == parameterType);
	                break;
                case ContentType.Vendor:
	                parameter = _vendorParameters.FirstOrDefault(p => p.VendorId == contentId && p.ParameterType == parameterType);
	                break;
	        }

	        if (parameter != null && !string.IsNullOrEmpty(parameter.ParameterValue) && GetDisplayStatus(parameter.ParameterValue) == DisplayStatus.On) {
	            result = true;
	        }
	        return result;
	    }

	    /// <summary>
	    /// Only the product and vendor sets are replaced; the site and category rows from
	    /// construction are kept.
	    /// </summary>
	    public void LoadProductVendorParameters(string productIds, string vendorIds) {
	        _productParameters = _productService.GetProductParameters(productIds);
	        _vendorParameters = _productService.GetVendorParameters(vendorIds);
	    }
	}
}
