/*
 * Turns a breadcrumb cookie value into an ItemCollection of typed breadcrumb items, and builds
 * single items from categories, products, vendors and search option segments. Parse splits the
 * value into items and properties. AddItemToCollection then passes each item to a per-type adder
 * by its leading content type number. The adder looks the id up through CategoryService or
 * ProductService, fills in display text and a UrlProvider URL, and appends to the one collection
 * the instance holds. Repeated Parse calls on one Parser therefore accumulate items.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using VerticalPlatform.Core.Common;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Pages;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;

namespace ObmeMex.BreadCrumb
{
    /// <summary>
    /// Parses the breadcrumb cookie.
    /// </summary>
    public class Parser
    {
        #region Members

        /// <summary>
        /// Read once in the constructor, so every URL from this instance targets the site that was
        /// current when it was created.
        /// </summary>
        private int _siteId;
        /// <summary>
        /// Never cleared; Items and Parse both hand out this same instance.
        /// </summary>
        private ItemCollection _items = new ItemCollection();
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        ProductService _productService = ServiceFactory.CreateService<ProductService>();

        #endregion Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Parser"/> class.
        /// </summary>
        public Parser()
        {
            // Needs SiteContext.Current and its Site to be set, so a Parser can only be built
            // where a current site exists.
            _siteId = SiteContext.Current.Site.Id;
        }
        #endregion Constructor

        #region Methods

        #region Parse

        public ItemCollection Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Accepts only a positive integer: "42" gives 42, while "0", "-3", "abc", null or empty
        /// give null, because a failed TryParse leaves id at 0.
        /// </summary>
        public static Nullable<int> GetId(string itemProperty)
        {
            Nullable<int> retVal = null;

            if (string.IsNullOrEmpty(itemProperty) == false)
            {
                int id = 0;
                int.TryParse(itemProperty, out id);
                if (id > 0)
                {
                    retVal = id;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the specified breadcrumb cookie value.
        /// </summary>
        /// <param name="breadcrumbCookieValue">The breadcrumb cookie value.</param>
        /// <returns></returns>
        public ItemCollection Parse(string breadcrumbCookieValue)
        {
            if (string.IsNullOrEmpty(breadcrumbCookieValue) == false)
            {
                // Items are separated by '!' and properties by '^'. For example, "c^42^7!p^15"
                // holds two items, where c and p are the numbers of ContentType.Category and
                // ContentType.Product.
                string[] items = breadcrumbCookieValue.Split(Tokens.ItemSeparator);
                foreach (string itemStr in items)
                {
                    string[] itemProperties = itemStr.Split(Tokens.ItemPropertySeparator);

                    int contentType = 0;
                    // An empty segment or a non-integer first property is skipped. Any integer is
                    // cast to ContentType, and numbers other than Category, Product and Page fall
                    // to the default branch and are ignored.
                    if (int.TryParse(itemProperties[0], out contentType))
                    {
                        AddItemToCollection((ContentType)contentType, itemProperties);
                    }
                }
            }

            return Items;
        }

        /// <summary>
        /// Adds the item to collection.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="itemProperties">The item properties.</param>
        private void AddItemToCollection(ContentType contentType, string[] itemProperties)
        {
            switch (contentType)
            {
                case ContentType.Category:
                    {
                        AddCategoryItemToCollection(itemProperties);
                        break;
                    }
                case ContentType.Product:
                    {
                        AddProductItemToCollection(itemProperties);
                        break;
                    }
                case ContentType.Page:
                    {
                        AddPageItemToCollection(itemProperties);
                        break;
                    }
                default:
                    {                         
                        break;
                    }
            }
        }

        /// <summary>
        /// Splits "?a=1&amp;b" into a→"1" and b→"" and returns null for null or empty input. For
        /// "a=x=y" only "x" is kept. StringDictionary lowercases keys and Add throws on a repeated
        /// key, so "a=1&amp;A=2" raises ArgumentException. A bare "?" becomes one empty name.
        /// </summary>
        private StringDictionary GetQueryStringParameters(string queryString)
        {
            StringDictionary navigationParameters = null;

            if (string.IsNullOrEmpty(queryString) == false)
            {
                navigationParameters = new StringDictionary();

                if (queryString.StartsWith("?", StringComparison.InvariantCultureIgnoreCase))
                {
                    queryString = queryString.Substring(1, queryString.Length - 1);
                }

                string[] navigationParameterList = queryString.Split('&');

                foreach (string navigationParameter in navigationParameterList)
                {
                    string[] parameters = navigationParameter.Split('=');

                    if (parameters.Length == 1)
                        navigationParameters.Add(parameters[0], String.Empty);
                    else if (parameters.Length > 1)
                        navigationParameters.Add(parameters[0], parameters[1]);
                }
            }

            return navigationParameters;
        }

        /// <summary>
        /// Expects at least three properties with a positive id at index 1, otherwise the indexer
        /// or .Value throws. An empty index 2 gives a null parent. The optional index 3 is
        /// URL-decoded through HttpContext.Current before parsing. The item is added only if the
        /// category exists.
        /// </summary>
        private void AddCategoryItemToCollection(string[] itemProperties)
        {
            CategoryItem categoryItem = new CategoryItem();
            categoryItem.ItemId = GetId(itemProperties[1]).Value;
            categoryItem.ParentCategoryId = GetId(itemProperties[2]);

            StringDictionary navigationParameters = null;
            if (itemProperties.Length > 3 && string.IsNullOrEmpty(itemProperties[3]) == false)
            {
                navigationParameters = GetQueryStringParameters(System.Web.HttpContext.Current.Server.UrlDecode(itemProperties[3]));
            }

            Category category = _categoryService.GetById(categoryItem.ItemId);
            if (category != null)
            {
                categoryItem.DisplayText = category.Name;
                categoryItem.NavigationUrl = UrlProvider.GenerateNavigateUrl(ContentType.Category, category.Id, navigationParameters, _siteId);

                Items.Add(categoryItem);
            }
        }

        /// <summary>
        /// An unparsable or non-positive id, or a product that no longer exists, just skips the
        /// item; only index 1 must be present.
        /// </summary>
        private void AddProductItemToCollection(string[] itemProperties)
        {
            ProductItem productItem = new ProductItem();
            var productId = GetId(itemProperties[1]);
            if (productId != null)
            {
                productItem.ItemId = productId.Value;

                var product = _productService.GetProduct(productItem.ItemId);
                if (product != null)
                {
                    productItem.DisplayText = product.Name;
                    productItem.NavigationUrl = UrlProvider.GenerateNavigateUrl(ContentType.Product, product.Id, _siteId);

                    Items.Add(productItem);
                }

            }
        }

        /// <summary>
        /// Adds only the id, with no lookup, display text or URL; a non-positive id makes .Value
        /// throw.
        /// </summary>
        private void AddPageItemToCollection(string[] itemProperties)
        {
            PageItem pageItem = new PageItem();
            pageItem.ItemId = GetId(itemProperties[1]).Value;

            Items.Add(pageItem);
        }

        /// <summary>
        /// Reduces the parent to its id, or null when there is none, and defers to the
        /// Category/Nullable&lt;int&gt; overload. A literal null second argument matches two
        /// overloads and needs a cast.
        /// </summary>
        public CategoryItem GetCategoryItem(Category category, Category parentCategory, string queryString)
        {
            Nullable<int> parentCategoryId = null;
            if (parentCategory != null)
            {
                parentCategoryId = parentCategory.Id;
            }

            return GetCategoryItem(category, parentCategoryId, queryString);
        }

        /// <summary>
        /// The loaded category is dereferenced by the overload it defers to, so the id must name an
        /// existing category.
        /// </summary>
        public CategoryItem GetCategoryItem(int categoryId, Nullable<int> parentCategoryId, string queryString)
        {
            Category category = _categoryService.GetById(categoryId);

            return GetCategoryItem(category, parentCategoryId, queryString);
        }

        /// <summary>
        /// Stores the query string raw in QueryString and parses it without URL decoding. category
        /// must not be null, and repeated parameter names throw.
        /// </summary>
        public CategoryItem GetCategoryItem(Category category, Nullable<int> parentCategoryId, string queryString)
        {
            // Create CategoryItem
            CategoryItem categoryItem = new CategoryItem
            {
                ItemId = category.Id,
                ParentCategoryId = parentCategoryId,
                DisplayText = category.Name,
                QueryString = queryString
            };

            StringDictionary navigationParameters = null;
            if (string.IsNullOrEmpty(queryString) == false)
            {
                navigationParameters = GetQueryStringParameters(queryString);
            }

            categoryItem.NavigationUrl = UrlProvider.GenerateNavigateUrl(ContentType.Category, category.Id, navigationParameters, _siteId);

            return categoryItem;
        }

        /// <summary>
        /// Built straight from the given product with no service lookup, and its URL takes no query
        /// parameters.
        /// </summary>
        public ProductItem GetProductItem(Product product)
        {
            // Create ProductItem
            ProductItem productItem = new ProductItem
            {
                ItemId = product.Id,
                DisplayText = product.Name,
                NavigationUrl = UrlProvider.GenerateNavigateUrl(ContentType.Product, product.Id, _siteId)
            };

            return productItem;
        }

        public VendorItem GetVendorItem(Vendor vendor)
        {
            var vendorItem = new VendorItem
            {
                ItemId = vendor.Id,
                DisplayText = vendor.Name,
                NavigationUrl = UrlProvider.GenerateNavigateUrl(ContentType.Vendor, vendor.Id, _siteId)
            };

            return vendorItem;
        }

        /// <summary>
        /// Uses the segment key as ItemId and keeps the segment's ready-made NavigationUrl instead
        /// of generating one.
        /// </summary>
        public SearchOptionItem GetSearchOptionItem(VerticalPlatform.Core.Web.Dto.GuidedBrowser.SearchOptionSegmentInformation segmentInformation)
        {
            var vendorItem = new SearchOptionItem
            {
                ItemId = segmentInformation.OptionSegmentKey,
                DisplayText = segmentInformation.Title,
                NavigationUrl = segmentInformation.NavigationUrl
            };

            return vendorItem;
        }

        #endregion Parse

        #endregion Methods
    }

    /// <summary>
    /// ProductItem
    /// </summary>
    public class ProductItem : Item
    {
        /// <summary>
        /// Each item subclass sets ItemType in its constructor so that entries in one collection
        /// can be told apart.
        /// </summary>
        public ProductItem()
        {
            ItemType = ContentType.Product;
        }
    }

    public class VendorItem : Item
    {
        public VendorItem()
        {
            ItemType = ContentType.Vendor;
        }
    }

    public class SearchOptionItem : Item
    {
        public SearchOptionItem()
        {
            ItemType = ContentType.SearchOption;
        }
    }
}
