/*
 * Lists the product categories related to the vendor in the vendor query string as links under a
 * Related Product Categories heading. OnLoad validates the vendor: it throws for a missing,
 * non-numeric or unknown id and raises a 404 for a disabled vendor. It then reads two module
 * settings that decide whether the module may render and where categories come from: either the
 * vendor's leaf categories or a stored vendor parameter of id and sort-order pairs.
 * LoadVendorParameters fills _productCategories up to the configured maximum. RenderCategoryDetail
 * writes those categories, ordered by sort value, into the categoryContent literal. IsEmpty
 * becomes true when rendering is refused, the maximum is zero, or no category was collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.VendorDetail
{
    public class VendorProductCategory : ModuleBase
    {
        #region Constants

        /// <summary>
        /// These are the positions within each id,sort pair of the stored parameter: the category
        /// id comes first and the sort order second.
        /// </summary>
        private const int SortOrderIndex = 1;
        private const int CategoryIdIndex = 0;

        #endregion Constants

        #region Data

        /// <summary>
        /// Read from VendorProductCategoryMaxCount. The default of zero keeps the module empty.
        /// </summary>
        private int _maxCategoriesToDisplay;
        private bool _displayAllProductCategories;
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        /// <summary>
        /// Maps each collected category to its sort order. Every value is 0 when all leaf
        /// categories are shown.
        /// </summary>
        private Dictionary<Category, int> _productCategories = new Dictionary<Category, int>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private Vendor _vendor;
        private bool _isEmpty;
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();

        protected HtmlGenericControl vendorProductCategory;
        protected Literal categoryContent;
        #endregion Data

        #region Properties

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string vendorQueryString = Request.QueryString["vendor"];
            int vendorId;
            if (!string.IsNullOrEmpty(vendorQueryString))
            {
                // A non-numeric vendor value stops the request with a ModuleException rather than
                // leaving the module empty.
                if (!int.TryParse(vendorQueryString, out vendorId))
                {
                    throw new ModuleException("Invalid vendor id");
                }
            }
            else
            {
                throw new ModuleException("Vendor id not specified");
            }
            _vendor = _productService.GetVendor(vendorId);
            if (_vendor == null)
            {
                throw new ModuleException("Vendor is not available.");
            }
            if (!_vendor.Enabled)
            {
                // A disabled vendor turns the whole request into a 404, not just an empty module.
                throw new HttpException(404, "Page not found", 404);
            }

            // This must run before CanRenderModule, which branches on
            // _displayAllProductCategories.
            LoadModuleSettings();

            if (CanRenderModule() && _maxCategoriesToDisplay > 0)
            {
                LoadVendorParameters();
                RenderCategoryDetail();
            }
            else
            {
                _isEmpty = true;
            }
            // Called on every path that does not throw, whether or not the module rendered.
            UpdateDependentModules();
        }

        private void LoadModuleSettings()
        {
            // int.Parse throws on a non-numeric setting. A negative value fails the
            // greater-than-zero test in OnLoad, just like zero.
            _maxCategoriesToDisplay = int.Parse(GetSetting("VendorProductCategoryMaxCount", "0"), CultureInfo.InvariantCulture);
            // The comparison is exact and case-sensitive, so only the text True enables the mode;
            // true or TRUE leave it off.
            _displayAllProductCategories = (GetSetting("DisplayAllProductCategories", "False") == "True");
        }

        private void RenderCategoryDetail()
        {
            // Reached only after CanRenderModule allowed rendering and the maximum is positive. An
            // empty collection here still marks the module empty, and the literal is left
            // untouched.
            if (_productCategories.Any<KeyValuePair<Category, int>>())
            {
                System.IO.StringWriter stringWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorProductCategory module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                htmlWriter.Write("Related Product Categories");
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // This class is still pending when RenderCategorySection runs, so it goes onto the
                // next tag opened there, the ul, which also receives column1.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "categories module");
                RenderCategorySection(htmlWriter);

                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
                categoryContent.Text = stringWriter.ToString();
            }
            else
            {
                _isEmpty = true;
            }
        }

        private void RenderCategorySection(HtmlTextWriter writer)
        {
            // Passed to GenerateNavigateUrl for each category that has no URL id of its own.
            System.Collections.Specialized.StringDictionary querystring = new System.Collections.Specialized.StringDictionary();
            querystring.Add("vendor", _vendor.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "column1");

            // Print out the categories that we found
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            // Categories are sorted ascending by stored sort order. OrderBy is stable, so in
            // all-leaf mode, where every value is 0, the service's order is kept.
            foreach (KeyValuePair<Category, int> category in _productCategories.OrderBy(i => i.Value))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                // A category with a URL id uses that stored URL and may open in a new window. If
                // no URL record is found, the anchor is written without an href.
                if (category.Key.UrlId.HasValue)
                {
                    Url url = _urlService.GetUrlByUrlId(category.Key.UrlId.Value);
                    if (url != null)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, url.UrlText);

                        if (url.NewWindow)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                        }
                    }
                }
                else
                {
                    // Only categories without a URL id get a generated category link.
                    string navigateUrl = GenerateNavigateUrl(ContentType.Category, category.Key.Id, querystring);
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, navigateUrl);
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Title, category.Key.Name);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(category.Key.Name);
                writer.RenderEndTag();

                writer.RenderEndTag(); // li
            }
            writer.RenderEndTag(); // ul
        }

        // Load the product which the vendor is a part of.
        private void LoadVendorParameters()
        {
            // Both branches stop once Count reaches _maxCategoriesToDisplay, which OnLoad
            // guarantees is positive here.
            if (_displayAllProductCategories)
            {
                foreach (Category category in _categoryService.GetLeafCategories(_vendor.Id))
                {
                    _productCategories.Add(category, 0);

                    if (_productCategories.Count == _maxCategoriesToDisplay)
                    {
                        return;
                    }
                }
            }
            else
            {
                VendorParameter vendorParameter = _productService.GetVendorParameter(_vendor.Id, ParameterType.VendorProductCategoryData);

                if (vendorParameter != null && !string.IsNullOrEmpty(vendorParameter.ParameterValue))
                {
                    // Example: "12,2|7,1" yields category 12 with sort 2 and category 7 with sort
                    // 1, and rendering then lists 7 before 12.
                    string[] categories = vendorParameter.ParameterValue.Split('|');

                    foreach (string categoryValue in categories)
                    {
                        int categoryId, sortOrder;

                        // A pair whose id or sort fails to parse is skipped and does not count
                        // toward the maximum.
                        if (int.TryParse(categoryValue.Split(',')[CategoryIdIndex], out categoryId) &&
                            int.TryParse(categoryValue.Split(',')[SortOrderIndex], out sortOrder))
                        {
                            Category category = _categoryService.GetCategory(categoryId);

                            // Disabled or hidden categories are dropped, but the maximum check
                            // below still runs for that pair.
                            if (category != null && category.Enabled && category.Hidden == false)
                            {
                                _productCategories.Add(category, sortOrder);
                            }
                            if (_productCategories.Count == _maxCategoriesToDisplay)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Compute if we can render this module or not
        private bool CanRenderModule()
        {
            // The display setting consulted depends on the mode: VendorProductCategory when all
            // leaf categories are shown, ProductCategory for the stored list. Both are checked
            // against the current page name.
            bool renderPage = false;
            if (_displayAllProductCategories)
            {
                renderPage = _productService.ShouldRenderVendorProfileModule(
                        _vendor.Id,
                        VerticalPlatform.Core.Data.Entities.VendorProfileDisplaySettings.VendorProductCategory,
                        MelraDex.Web.SiteContext.Current.CurrentPage.Name);
            }
            else
            {
                renderPage = _productService.ShouldRenderVendorProfileModule(
                        _vendor.Id,
                        VerticalPlatform.Core.Data.Entities.VendorProfileDisplaySettings.ProductCategory,
                        MelraDex.Web.SiteContext.Current.CurrentPage.Name);
            }

            return renderPage;
        }

        #endregion Event Handlers
    }
}
