/*
 * Resolves display-status and text parameters by falling back through product, vendor, category
 * and site levels. At each display-status step, a missing entry or a stored value of "2" passes
 * the lookup to the next level. The site level ends the chain with (DisplayStatus)0 when it has no
 * entry. Parameter sets are loaded once into fields by a constructor, and
 * LoadProductVendorParameters can replace the product and vendor sets later. After the
 * two-argument constructor, that method must run before any product or vendor lookup, because the
 * lookups call FirstOrDefault on those fields.
 */
using System;
using System.Globalization;
using System.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using Parameter = VerticalPlatform.Core.Data.Entities.Parameters.BaseParameter;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace ObmeMex.Modules.Matrix
{
    public class ParameterManager
    {
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private CategoryParameterCollection _categoryParameters;
        private SiteParameterCollection _siteParameters;
        private ProductParameterCollection _productParameters;
        private VendorParameterCollection _vendorParameters;

        /// <summary>
        /// Product and vendor collections stay null here. Product, vendor and content lookups throw
        /// ArgumentNullException until LoadProductVendorParameters is called.
        /// </summary>
        public ParameterManager(SiteParameterCollection siteParameters, CategoryParameterCollection categoryParameters)
        {
            _siteParameters = siteParameters;
            _categoryParameters = categoryParameters;
        }

        /// <summary>
        /// The id strings go to the services unchanged, so their format is whatever
        /// GetProductParameters and GetVendorParameters accept.
        /// </summary>
        public ParameterManager(int siteId, int categoryId, string productIds, string vendorIds)
        {
            _siteParameters = _siteService.GetSiteParameterListBySiteId(siteId);
            _categoryParameters = _categoryService.GetCategoryParametersByCategoryId(categoryId);
            _productParameters = _productService.GetProductParameters(productIds);
            _vendorParameters = _productService.GetVendorParameters(vendorIds);
        }

        public ParameterManager(int siteId, string productIds, string vendorIds)
        {
            _siteParameters = _siteService.GetSiteParameterListBySiteId(siteId);
            // An empty category set makes every category-level lookup fall straight through to the
            // site level.
            _categoryParameters = new CategoryParameterCollection();
            _productParameters = _productService.GetProductParameters(productIds);
            _vendorParameters = _productService.GetVendorParameters(vendorIds);
        }

        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string. A number with no matching member
        /// still converts, to an undefined value. Null throws ArgumentNullException, and other text
        /// throws ArgumentException.
        /// </summary>
        private DisplayStatus GetDisplayStatus(string parameterValue)
        {
            return (DisplayStatus)Enum.Parse(typeof(DisplayStatus), parameterValue);
        }

        public DisplayStatus GetHierarchicalVendorDisplayStatusParameter(int vendorId, ParameterType parameterType)
        {
            DisplayStatus parameterValue = 0;
            var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);

            // A stored "2" is handled like no entry. For example, if vendor 7 has "2" and the
            // category has no entry, the result comes from the site parameters.
            if (vendorParameter == null || (vendorParameter != null && vendorParameter.ParameterValue == 2.ToString(CultureInfo.InvariantCulture)))
            {
                parameterValue = GetHierarchicalCategoryDisplayStatusParameter(parameterType);
            }
            else
            {
                parameterValue = GetDisplayStatus(vendorParameter.ParameterValue);
            }
            return parameterValue;
        }

        /// <summary>
        /// Fullest chain: product, then vendor, then category, then site. Example: product 5 has no
        /// entry and vendor 9 has "1", so the result is GetDisplayStatus("1").
        /// </summary>
        public DisplayStatus GetHierarchicalProductDisplayStatusParameter(int productId, int vendorId, ParameterType parameterType)
        {
            DisplayStatus parameterValue = 0;
            var productParameter = _productParameters.FirstOrDefault(p => p.ProductId == productId && p.ParameterType == parameterType);
            if (productParameter == null || (productParameter != null && productParameter.ParameterValue == 2.ToString(CultureInfo.InvariantCulture)))
            {
                parameterValue = GetHierarchicalVendorDisplayStatusParameter(vendorId, parameterType);
            }
            else
            {
                parameterValue = GetDisplayStatus(productParameter.ParameterValue);
            }
            return parameterValue;
        }

        public DisplayStatus GetHierarchicalCategoryDisplayStatusParameter(ParameterType parameterType)
        {
            DisplayStatus parameterValue = 0;
            // The match is on parameter type only, not CategoryId, so the first entry of that type
            // wins. The collection is expected to hold one category's parameters.
            var categoryParameter = _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);
            if (categoryParameter == null || (categoryParameter != null && categoryParameter.ParameterValue == 2.ToString(CultureInfo.InvariantCulture)))
            {
                parameterValue = GetSiteDisplayStatusParameter(parameterType);

            }
            else
            {
                parameterValue = GetDisplayStatus(categoryParameter.ParameterValue);
            }
            return parameterValue;
        }

        /// <summary>
        /// Unlike GetHierarchicalVendorDisplayStatusParameter, this skips the category level and
        /// falls from vendor straight to site.
        /// </summary>
        public DisplayStatus GetVendorDisplayStatusParameter(int vendorId, ParameterType parameterType)
        {
            DisplayStatus parameterValue = 0;
            var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);
            if (vendorParameter == null || (vendorParameter != null && vendorParameter.ParameterValue == 2.ToString(CultureInfo.InvariantCulture)))
            {
                parameterValue = GetSiteDisplayStatusParameter(parameterType);

            }
            else
            {
                parameterValue = GetDisplayStatus(vendorParameter.ParameterValue);
            }
            return parameterValue;
        }

        /// <summary>
        /// There is no fallback: a stored "2" is parsed as is, and defaultStatus is returned only
        /// when no entry exists.
        /// </summary>
        public DisplayStatus GetVendorDisplayStatusParameter(int vendorId, ParameterType parameterType, DisplayStatus defaultStatus)
        {
            DisplayStatus parameterValue = defaultStatus;
            var vendorParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType);
            if (vendorParameter != null)
            {
                parameterValue = GetDisplayStatus(vendorParameter.ParameterValue);

            }

            return parameterValue;
        }

        public DisplayStatus GetSiteDisplayStatusParameter(ParameterType parameterType)
        {
            DisplayStatus parameterValue = 0;
            var siteParameter = _siteParameters.FirstOrDefault(p => p.ParameterType == parameterType);
            // This is the end of every display-status chain; without a site entry the result is
            // (DisplayStatus)0.
            if (siteParameter != null)
            {
                parameterValue = GetDisplayStatus(siteParameter.ParameterValue);
            }
            return parameterValue;
        }


        public string GetSiteParameter(ParameterType parameterType)
        {
            string parameterValue = string.Empty;
            var siteParameter = _siteParameters.FirstOrDefault(p => p.ParameterType == parameterType);
            if (siteParameter != null)
            {
                // The stored value is returned as it is, null included. string.Empty is returned
                // only when no entry exists.
                parameterValue = siteParameter.ParameterValue;
            }
            return parameterValue;
        }

        public string GetHierarchicalCategoryParameter(ParameterType parameterType)
        {
            string parameterValue = string.Empty;
            var categoryParameter = _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);
            // The deferral rule differs from the display-status methods: a null or empty value
            // falls back to the site, and "2" does not.
            if (categoryParameter == null || string.IsNullOrEmpty(categoryParameter.ParameterValue))
            {
                parameterValue = GetSiteParameter(parameterType);
            }
            else
            {
                parameterValue = categoryParameter.ParameterValue;
            }
            return parameterValue;
        }

        /// <summary>
        /// Returns null when no entry matches, with no site fallback.
        /// </summary>
        public CategoryParameter GetCategoryParameter(ParameterType parameterType)
        {
            CategoryParameter categoryParameter = _categoryParameters.FirstOrDefault(p => p.ParameterType == parameterType);
            return categoryParameter;
        }


        /// <summary>
        /// Matches on exact content id and type, with no fallback to other levels. It returns true
        /// only when the stored value parses to DisplayStatus.Display. A ContentType other than the
        /// three handled leaves contentParameter null and returns false.
        /// </summary>
        public bool GetBooleanParameterValue(ContentType contentType, int contentId, ParameterType parameterType)
        {
            bool parameterValue = false;
            Parameter contentParameter = null;
            switch (contentType)
            {
                case ContentType.Category:
                    contentParameter = _categoryParameters.FirstOrDefault(p => p.CategoryId == contentId && p.ParameterType == parameterType);
                    break;

                case ContentType.Product:
                    contentParameter = _productParameters.FirstOrDefault(p => p.ProductId == contentId && p.ParameterType == parameterType);
                    break;

                case ContentType.Vendor:
                    contentParameter = _vendorParameters.FirstOrDefault(p => p.VendorId == contentId && p.ParameterType == parameterType);
                    break;
            }


            // Short-circuiting keeps Enum.Parse from seeing null or empty values. Any other
            // unparseable text still throws.
            if (contentParameter != null && !(string.IsNullOrEmpty(contentParameter.ParameterValue))
                                                    && GetDisplayStatus(contentParameter.ParameterValue) == DisplayStatus.Display)
            {
                parameterValue = true;
            }

            return parameterValue;

        }

        /// <summary>
        /// Replaces only the product and vendor sets; the site and category sets loaded earlier are
        /// kept.
        /// </summary>
        public void LoadProductVendorParameters(string productIds, string vendorIds)
        {
            _productParameters = _productService.GetProductParameters(productIds);
            _vendorParameters = _productService.GetVendorParameters(vendorIds);
        }
    }
}
