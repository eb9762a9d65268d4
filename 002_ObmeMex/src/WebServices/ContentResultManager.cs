using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.Daos;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Elastic.Core;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;

namespace ObmeMex.WebServices
{
    /// <summary>
    /// Builds the content picker lists: product, vendor or category matches for one site, each
    /// turned into an id and a plain-text display name.
    /// </summary>
    public static class ContentResultManager
    {
        /// <summary>
        /// Gets the number of items per page to be returned by the ContentPicker SP (based on the value in the web.config).
        /// </summary>
        public static int PageSize
        {
            // The setting is read again on every access, so each search uses the current
            // web.config value. A missing or non-numeric value such as "ten" gives 10, and "25"
            // gives 25. Zero or negative numbers parse and are returned unchanged.
            get
            {
                int pageSize;
                // if the PageSize configuration weren't set or if it failed trying to convert it to an integer...
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["ContentPickerPageSize"]) || 
                        !int.TryParse(ConfigurationManager.AppSettings["ContentPickerPageSize"], out pageSize))
                {
                    // default to a PageSize of 10.
                    return 10;
                }
                return pageSize;
            }
        }

        /// <summary>
        /// Gets a new ContentResult based on the SiteId, ContentTypeId, and SearchText passed in.
        /// </summary>
        /// <param name="siteId">The SiteId (for filtering the content being sought).</param>
        /// <param name="contentTypeId">The ContentTypeId (for filtering the content being sought).</param>
        /// <param name="searchText">The SearchText (for filtering the content being sought).</param>
        /// <returns>A new ContentResult based on the SiteId, ContentTypeId, and SearchText passed in.</returns>
        public static ContentResult GetContentResult(int siteId, int contentTypeId, string searchText)
        {
            // This stays null for any contentTypeId other than Product, Vendor or ProductCategory.
            // Casting an undefined number to the enum does not throw, so callers must expect a
            // null result.
            ContentResult contentResult = null;
            // Based on the ContentTypeId passed in, get the ContentResult based on the result of calling the appropriate method
            switch ((ContentType)contentTypeId)
            {
                case ContentType.Product:
                    // Product names read "Name (CatalogNumber)" when a catalog number exists, e.g.
                    // "Valve (V-12)". Tags are stripped before entities are decoded, so an encoded
                    // "&lt;b&gt;" ends up as literal "<b>" text in the name.
                    contentResult = GetProductResult(siteId, searchText);
                    break;
                case ContentType.Vendor:
                    // Vendor names follow the same rules as products, with InternalName in the
                    // parentheses, and PageSize is passed to the query.
                    contentResult = GetVendorResult(siteId, searchText);
                    break;
                case ContentType.ProductCategory:
                    // Category searches pass no PageSize, so the number of matches is not limited
                    // by that setting here.
                    contentResult = GetCategoryResult(siteId, searchText);
                    break;
            }
            return contentResult;
        }

        /// <summary>
        /// Gets a product ContentResult based on the SiteId ad SearchText passed in.
        /// </summary>
        /// <param name="siteId">The SiteId (for filtering the product being sought).</param>
        /// <param name="searchText">The SearchText (for filtering the product being sought).</param>
        /// <returns>A product ContentResult based on the SiteId ad SearchText passed in.</returns>
        private static ContentResult GetProductResult(int siteId, string searchText)
        {
            // Get the list of all products that match the search string, case insensitive.
            var productList = ServiceFactory.CreateService<ProductService>().GetProductsBySiteIdLikeProductName(siteId, searchText, true, null, PageSize);
            // Create an IEnumerable, out of the product list, of IdNamePair entities.  
            // Note that the Product's ID is the Key and the Product's Name, plus CatalogNumber if it's not blank, is the value.
            var idNamePairs = productList.Select(product => new IdNamePair
            {
                Id = product.Id,
                Name = System.Net.WebUtility.HtmlDecode(StringHelper.RemoveHtmlTags(!string.IsNullOrEmpty(product.CatalogNumber) ? string.Format("{0} ({1})", product.Name, product.CatalogNumber) : product.Name))
            });

            // Return the ContentResult based on the array created from that IEnumerable.
            return new ContentResult { Items = idNamePairs.ToArray() };
        }

        /// <summary>
        /// Gets a vendor ContentResult based on the SiteId ad SearchText passed in.
        /// </summary>
        /// <param name="siteId">The SiteId (for filtering the vendor being sought).</param>
        /// <param name="searchText">The SearchText (for filtering the vendor being sought).</param>
        /// <returns>A vendor ContentResult based on the SiteId ad SearchText passed in.</returns>
        private static ContentResult GetVendorResult(int siteId, string searchText)
        {
            // Get the list of all vendor that match the search string, case insensitive.
            var vendorList = ServiceFactory.CreateService<ProductService>().GetVendorsBySiteIdLikeVendorName(siteId, searchText, true, PageSize);
            // Create an IEnumerable, out of the vendor list, of IdNamePair entities.  
            // Note that the Vendor's ID is the Key and the Vendor's Name, plus InternalName if it's not blank, is the value.
            var idNamePairs = vendorList.Select(vendor => new IdNamePair
            {
                Id = vendor.Id,
                Name = System.Net.WebUtility.HtmlDecode(StringHelper.RemoveHtmlTags(!string.IsNullOrEmpty(vendor.InternalName) ? string.Format("{0} ({1})", vendor.Name, vendor.InternalName) : vendor.Name))
            });

            // Return the ContentResult based on the array created from that IEnumerable.
            return new ContentResult { Items = idNamePairs.ToArray() };
        }

        /// <summary>
        /// Gets a category ContentResult based on the SiteId ad SearchText passed in.
        /// </summary>
        /// <param name="siteId">The SiteId (for filtering the category being sought).</param>
        /// <param name="searchText">The SearchText (for filtering the category being sought).</param>
        /// <returns>A category ContentResult based on the SiteId ad SearchText passed in.</returns>
        private static ContentResult GetCategoryResult(int siteId, string searchText)
        {
            // Get the list of all categories that match the search string, case insensitive.
            var categoryList = ServiceFactory.CreateService<CategoryService>().GetCategoriesBySiteIdLikeCategoryName(siteId, searchText, true);
            // Create an IEnumerable, out of the category list, of IdNamePair entities.  
            // Note that the Category's ID is the Key and the Category's Name is the value.
            var idNamePairs = categoryList.Select(category => new IdNamePair
            {
                Id = category.Id,
                Name = System.Net.WebUtility.HtmlDecode(StringHelper.RemoveHtmlTags(category.Name))
            });

            // Return the ContentResult based on the array created from that IEnumerable.
            return new ContentResult { Items = idNamePairs.ToArray() };
        }
    }
}
