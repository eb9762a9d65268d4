/*
 * Renders a product list grouped by vendor, in either a column-based or a row-based layout chosen
 * by a category parameter. Render splits the products into featured and non-featured sets and
 * builds one MatrixRenderingParameter per product. For the non-featured set, it works out where
 * each vendor group starts and ends by comparing neighbours. RenderProductRow records analytics
 * and action data, then opens the vendor wrapper, writes the product markup and closes the
 * wrapper, each in the style of the active layout. Along the way it adds "View All" and "See More"
 * links and writes a hidden JSON search payload that the expand request reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using Newtonsoft.Json;
using MelraDex.Web;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// This matrix renders the product vendor matrix using a vertical layout.
    /// It groups products by vendor and lets the user expand each vendor
    /// to display all products from that vendor.
    /// </summary>
    internal class VendorCompressedVerticalMatrix : MatrixBase
    {
        /// <summary>
        /// Supplies the category-specific display name and CSS width for each specification column
        /// header.
        /// </summary>
        private VerticalPlatform.Core.Services.CategoryService _categoryService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.CategoryService>();
        /// <summary>
        /// Used by the rating cell to look up a product's manufacturer when the product has no
        /// ratings yet.
        /// </summary>
        private VerticalPlatform.Core.Services.ProductService _productService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<VerticalPlatform.Core.Services.ProductService>();
        /// <summary>
        /// Added to the outer matrix class only when row-level click-through tracking is on.
        /// </summary>
        private const string ProductRowHighlightCss = "productRowHighlight";
        private const string RowBasedCssClass = "rowMatrix";

        /// <summary>
        /// Searched again on every read, and Render and RenderProductRow read it many times. It is
        /// true only when a MatrixRowBasedDisplay parameter exists and its trimmed, lower-cased
        /// value equals "true", so " TRUE " counts. A missing parameter means column-based layout.
        /// </summary>
        private bool IsRowBased
        {
            get
            {
                var renderRowsParam = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.MatrixRowBasedDisplay);
                return ((renderRowsParam != null) && (renderRowsParam.ParameterValue.Trim().ToLower() == bool.TrueString.ToLower()));
            }
        }

        /// <summary>
        /// Parsed the same way as IsRowBased: true only for a CitationEnabled parameter whose
        /// trimmed value is "true" in any case. A missing parameter leaves it false.
        /// </summary>
        private bool IsCitationCountEnabled
        {
            get
            {
                var isCitationCountEnabled = false;
                var citationCountSetting = Settings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CitationEnabled);

                if (citationCountSetting != null)
                {
                    isCitationCountEnabled = ((citationCountSetting.ParameterValue.Trim().ToLower() == bool.TrueString.ToLower()));
                }

                return isCitationCountEnabled;
            }
        }

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="VendorCompressedVerticalMatrix"/> class.
        /// </summary>
        /// <param name="dataManager">Data manager class that contains all the data required to render the matrix.</param>
        /// <param name="matrixSettings">Matrix settings.</param>
        /// <param name="matrixKeys">Matrix keys.</param>
        public VendorCompressedVerticalMatrix(DataManager dataManager, MatrixSettings matrixSettings, MatrixKeys matrixKeys)
            : base(dataManager, matrixSettings, matrixKeys)
        {
        }

        /// <summary>
        /// Vertical Matrix Constructor.  A more testable constructor.
        /// </summary>
        /// <param name="dataManager">Data manager.</param>
        /// <param name="matrixSettings">Matrix settings.</param>
        /// <param name="matrixKeys">Matrix keys.</param>
        /// <param name="clickThroughTrackingCodeBuilder">Click-through tracking builder.</param>
        public VendorCompressedVerticalMatrix(DataManager dataManager, MatrixSettings matrixSettings, MatrixKeys matrixKeys, ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder)
            : base(dataManager, matrixSettings, matrixKeys, clickThroughTrackingCodeBuilder)
        {
        }

        /// <summary>
        /// Emits nothing at all for an empty product set: no wrapper, no hidden search input, and
        /// the compressed-matrix analytics flag stays unset. Rows are numbered continuously across
        /// the featured and non-featured sets, so the first non-featured row's index is one more
        /// than the featured count.
        /// </summary>
        internal override void Render(HtmlTextWriter htmlWriter)
        {
            ProductModelCollection products = DataManager.GetProducts();

            if (products.Any())
            {
                // displayIndex becomes each row's RowIndex and feeds MatrixPosition.
                // vendorGroupPosition is the 1-based rank of a product within its vendor run.
                int displayIndex = 1;
                int vendorGroupPosition = 1;
                // Column layout gives "mainContent productList". Row layout drops mainContent and
                // later adds "rowMatrix", so with tracking on the result is "productList rowMatrix
                // productRowHighlight".
                string matrixCss = "mainContent productList";

                if (IsRowBased)
                {
                    matrixCss = "productList";
                }

                // Counts vendor groups down the page. Each featured product takes its own number,
                // and each non-featured vendor run takes one number shared by all its rows.
                var matrixVendorPosition = 1;
                // Set before any row is rendered, so the analytics state carries this page number
                // while rows are being recorded.
                WebAnalytics.CurrentMatrixPageNumber = Settings.CurrentMatrixPageNumber;

                if (IsRowBased)
                {
                    matrixCss += " " + RowBasedCssClass;
                }

                if (Settings.ProductRowLevelClickThroughTrackingEnabled)
                {
                    matrixCss += " " + ProductRowHighlightCss;
                }

                // The wrapper div opened here stays open through every row and is closed just
                // before the search information is written.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, matrixCss);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
              
                // Only the column layout gets the shared header row. It sits inside the wrapper,
                // before the featured separator.
                if (!IsRowBased)
                {
                    RenderProductTableHeaderRow(htmlWriter);
                }

                var evenRow = false;

                // Featured and non-featured products are split with Where, so each set keeps the
                // order DataManager returned. The non-featured grouping below relies on that order
                // keeping a vendor's products next to each other.
                ProductModelCollection featuredProductCollection = new ProductModelCollection();
                featuredProductCollection.AddRange(products.Where(x => x.IsFeaturedProduct).ToList());

                // The separator needs both at least one featured product and non-blank header
                // text.
                if ((featuredProductCollection.Count > 0) && (!string.IsNullOrWhiteSpace(Settings.FeaturedProductsHeaderText)))
                {
                    RenderFeaturedProductsSeparator(htmlWriter);
                }

                ProductModelCollection nonFeaturedProductCollection = new ProductModelCollection();
                nonFeaturedProductCollection.AddRange(products.Where(x => !x.IsFeaturedProduct).ToList());

                // Each featured product is treated as a vendor group of one. It always gets its
                // own start and end rows, and it flips the alternate shading after every product.
                foreach (ProductModel eachProductModel in featuredProductCollection)
                {
                    MatrixRenderingParameter parameters = new MatrixRenderingParameter();
                    parameters.ProductModel = eachProductModel;
                    parameters.Manufacturer = DataManager.GetParentVendor(eachProductModel.Manufacturer);
                    parameters.RowIndex = displayIndex;
                    parameters.MatrixSettings = Settings;
                    parameters.DataManager = DataManager;

                    parameters.SearchOptionIds = SearchOptionIds;
                    parameters.ModuleInstanceId = ModuleInstanceId;
                    parameters.RenderVendorStartRow = true;
                    parameters.RenderVendorEndRow = true;                  
                    // Fixed at 1 because a featured product never shares a group here.
                    parameters.VendorGroupPosition = 1;
                    parameters.Alternate = evenRow;
                    parameters.MatrixVendorPosition = matrixVendorPosition;
                    // Converts the page-local row index to an absolute position. For example,
                    // StartIndex 21 and RowIndex 3 give MatrixPosition 23.
                    parameters.MatrixPosition = parameters.MatrixSettings.StartIndex + parameters.RowIndex - 1;
                    // The detail URL carries the positions computed above, so MatrixPosition,
                    // VendorGroupPosition and MatrixVendorPosition must be set before this call.
                    parameters.ProductUrl = UrlBuilder.GetProductDetailPageUrl(parameters.MatrixSettings.Category, eachProductModel.Product.Id, null, parameters.MatrixPosition, parameters.SearchOptionIds, parameters.VendorGroupPosition, parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured, parameters.MatrixVendorPosition, parameters.MatrixSettings.SearchText);
                    RenderProductRow(htmlWriter, parameters);

                    evenRow = !evenRow;
                    displayIndex++;
                    matrixVendorPosition++;
                }

                // An index loop is used because grouping needs the previous and next products.
                // Vendor identity is ParentVendorId when present, otherwise the manufacturer's own
                // Id, so child vendors group under their parent.
                for (int i = 0; i < nonFeaturedProductCollection.Count; i++)
                {
                    ProductModel productModel = nonFeaturedProductCollection[i];

                    MatrixRenderingParameter parameters = new MatrixRenderingParameter();
                    parameters.ProductModel = productModel;
                    parameters.Manufacturer = DataManager.GetParentVendor(productModel.Manufacturer);
                    parameters.RowIndex = displayIndex;
                    parameters.MatrixSettings = Settings;
                    parameters.DataManager = DataManager;

                    parameters.SearchOptionIds = SearchOptionIds;
                    parameters.ModuleInstanceId = ModuleInstanceId;
                    parameters.Alternate = evenRow;
                    parameters.MatrixVendorPosition = matrixVendorPosition;
                    // A new group starts on the first row or when the vendor key differs from the
                    // previous row's. For keys A, A, B, rows 0 and 2 start groups with position 1,
                    // and row 1 gets position 2.
                    if (i == 0 || (nonFeaturedProductCollection[i - 1].Manufacturer.ParentVendorId ?? nonFeaturedProductCollection[i - 1].Manufacturer.Id) != (productModel.Manufacturer.ParentVendorId ?? productModel.Manufacturer.Id))
                    {
                        parameters.RenderVendorStartRow = true;
                        vendorGroupPosition = 1;
                    }
                    else
                    {
                        vendorGroupPosition++;
                    }

                    // Must be assigned after the start check above, because that check resets or
                    // increments the counter.
                    parameters.VendorGroupPosition = vendorGroupPosition;
                    parameters.MatrixPosition = parameters.MatrixSettings.StartIndex + parameters.RowIndex - 1;
                    parameters.ProductUrl = UrlBuilder.GetProductDetailPageUrl(parameters.MatrixSettings.Category, productModel.Product.Id, null, parameters.MatrixPosition, parameters.SearchOptionIds, parameters.VendorGroupPosition, parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured, parameters.MatrixVendorPosition, parameters.MatrixSettings.SearchText);

                    // A group ends on the last row or when the next row's vendor key differs. For
                    // keys A, A, B, rows 1 and 2 end groups.
                    if (i == (nonFeaturedProductCollection.Count - 1) || (nonFeaturedProductCollection[i + 1].Manufacturer.ParentVendorId ?? nonFeaturedProductCollection[i + 1].Manufacturer.Id) != (productModel.Manufacturer.ParentVendorId ?? productModel.Manufacturer.Id))
                    {
                        parameters.RenderVendorEndRow = true;
                        // Shading and vendor numbering advance only at a group's end, and only
                        // after this row's Alternate and MatrixVendorPosition were captured. Every
                        // row of one vendor therefore shares the same values, and the next vendor
                        // gets the toggled shading and the next number.
                        evenRow = !evenRow;
                        matrixVendorPosition++;
                    }

                    // Rendered only after both RenderVendorStartRow and RenderVendorEndRow flags
                    // are decided, because RenderProductRow uses them to open and close the vendor
                    // wrapper around this row.
                    RenderProductRow(htmlWriter, parameters);

                    displayIndex++;
                }

                // Closes the matrix wrapper. The hidden search input that follows sits outside it.
                htmlWriter.RenderEndTag();
                // SetWebAnalyticsVariables runs last, after every row has added its entries to
                // WebAnalytics.
                RenderSearchInformation(htmlWriter);
                SetWebAnalyticsVariables();
            }
        }

        /// <summary>
        /// Builds a headerRow div holding two lists. The first has the specification and
        /// search-group column titles; the second has the review, price and trailing blank cells.
        /// </summary>
        private void RenderProductTableHeaderRow(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "headerRow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specsHeader");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            RenderProductTableHeaderRowSpecificationCells(htmlWriter);
            RenderProductTableHeaderRowSearchGroupCells(htmlWriter);

            htmlWriter.RenderEndTag();

            // The second list holds the fixed right-hand columns. The first cell's title depends
            // on which features are on: ratings and citations give "Reviews/Citations", citations
            // alone give "Citations", and ratings alone give "Reviews".
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            //Ratings & Citation
            if (Settings.DisplayRatings || IsCitationCountEnabled)
            {
                var headerName = "Reviews";

                if (IsCitationCountEnabled && Settings.DisplayRatings)
                {
                    headerName = "Reviews/Citations";
                }
                else if (IsCitationCountEnabled)
                {
                    headerName = "Citations";
                }

                RenderHeaderCell(htmlWriter, headerName, "ratings");
            }

            //Price
            RenderHeaderCell(htmlWriter, "Price", "price");

            //Last
            RenderHeaderCell(htmlWriter, "&nbsp;", "last");

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Produces one header cell per DataManager.DisplaySpecificationTypes entry, in that order.
        /// RenderProductSpecificationCells walks the same sequence, so each header lines up with
        /// its value column.
        /// </summary>
        private void RenderProductTableHeaderRowSpecificationCells(HtmlTextWriter htmlWriter)
        {
            //Specs
            foreach (var specType in DataManager.DisplaySpecificationTypes)
            {
                CategorySpecificationType categorySpecificationType = _categoryService.GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(Settings.Category.Id, specType.Id);
                // Prefers the category's DisplayName for this spec type. It falls back to the
                // type's own SpecType text when there is no category mapping or the name is empty.
                string columnHeaderName = ((categorySpecificationType != null) && !(string.IsNullOrEmpty(categorySpecificationType.DisplayName))) ? categorySpecificationType.DisplayName : specType.SpecType;
                string headerCssName = "header-spec-type-" + specType.Id;

                // Passing null when there is no category mapping makes RenderHeaderCell skip the
                // width style.
                RenderHeaderCell(htmlWriter, columnHeaderName, headerCssName, categorySpecificationType != null ? categorySpecificationType.CssWidth : (double?)null);
            }
        }

        /// <summary>
        /// Walks the same OrderedSearchGroupCollection as RenderProductSearchOptionsCells, so each
        /// header matches its option column. Widths are looked up by the "sg_{id}" key the data
        /// cells use.
        /// </summary>
        private void RenderProductTableHeaderRowSearchGroupCells(HtmlTextWriter htmlTextWriter)
        {
            DataManager.OrderedSearchGroupCollection.ToList().ForEach(searchGroup =>
            {
                string cssId = string.Format("sg_{0}", searchGroup.Id);
                double columnWidth = 0;

                if (DataManager.CssColumnWidth.ContainsKey(cssId))
                {
                    columnWidth = DataManager.CssColumnWidth[cssId];
                }

                RenderHeaderCell(htmlTextWriter, searchGroup.Name, string.Format(@"header-search-group-{0}", searchGroup.Id), columnWidth);
            });
        }

        /// <summary>
        /// The class attribute and optional style must be added before RenderBeginTag so they land
        /// on this li. The text is written with Write, which does not HTML-encode, so entity text
        /// such as "&amp;nbsp;" passes through as markup.
        /// </summary>
        private void RenderHeaderCell(HtmlTextWriter htmlWriter, string text, string css, double? columnWidth = null)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, css);

            if (columnWidth != null)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, String.Format("width:{0}%", columnWidth.Value));
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.Write(text);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes the FeaturedProductsHeaderText raw inside an H4 in a "featuredProductBar
        /// esFeatured" div.
        /// </summary>
        private void RenderFeaturedProductsSeparator(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredProductBar esFeatured");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
            htmlWriter.Write(Settings.FeaturedProductsHeaderText);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Records analytics and position data, builds the product's MatrixAction, then writes the
        /// optional vendor opening, the product body and the optional vendor closing. Each part
        /// picks the row-based or column-based variant.
        /// </summary>
        private void RenderProductRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            Product product = parameters.ProductModel.Product;

            // Only Premium or Basic featured products that are not flagged as outside the capped
            // featured set go into the featured analytics collections. Everything else is logged
            // by RowIndex in NonFeaturedProductMatrixPosition.
            if (product.Rank == ProductRank.PremiumFeatured || product.Rank == ProductRank.BasicFeatured)
            {
                if (!parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured)
                {
                    WebAnalytics.Products.Add(product);
                    WebAnalytics.Vendors.Add(product.Id, parameters.ProductModel.Manufacturer);
                    WebAnalytics.MatrixPosition.Add(product.Id, parameters.MatrixPosition);
                    WebAnalytics.VendorGroupPosition.Add(product.Id, parameters.VendorGroupPosition);
                }
                else
                {
                    WebAnalytics.NonFeaturedProductMatrixPosition.Add(product.Id, parameters.RowIndex);
                }
            }
            else
            {
                WebAnalytics.NonFeaturedProductMatrixPosition.Add(product.Id, parameters.RowIndex);
            }
            // Both of these collections take every rendered product, featured or not.
            WebAnalytics.MatrixVendorPosition.Add(product.Id, parameters.MatrixVendorPosition);
            ProductMatrixPosition.Add(product.Id, parameters.MatrixPosition);
            // PopulateActionParameters fills the action first, and the action is stored on
            // parameters before PopulateProductActions runs. The checkbox and compare cells later
            // read parameters.MatrixAction.
            MatrixAction matrixAction = new MatrixAction();
            parameters.ProductModel.PopulateActionParameters(matrixAction, DataManager.GetParameterManager());
            
            parameters.MatrixAction = matrixAction;
            parameters.ProductModel.PopulateProductActions(matrixAction, parameters.MatrixSettings, parameters.DataManager);

            // Sets the product website URL that RenderCompareLink later uses for the "request
            // selected" link when direct click-through is on.
            if (Settings.DirectClickThrough)
            {
                matrixAction.ProductWebsiteUrl = DataManager.GetProductWebsiteUrl(product.Id, parameters.ProductModel.Manufacturer.Id);
            }

            // Opening the vendor wrapper before the product body lets the body nest inside the
            // wrapper. The matching end-row call closes it.
            if (parameters.RenderVendorStartRow)
            {
                if (IsRowBased)
                {
                    RenderVendorStartRow(htmlWriter, parameters);
                }
                else
                {
                    RenderVendorStartRowColumnBased(htmlWriter, parameters);
                }
            }

            if (IsRowBased)
            {
                RenderRowBasedProductDetails(htmlWriter, parameters, false);
            }
            else
            {
                RenderProductDetailsRow(htmlWriter, parameters, false);
            }

            // Closing happens only on a group's last row, so all rows of one vendor share one
            // wrapper.
            if (parameters.RenderVendorEndRow)
            {
                if (IsRowBased)
                {
                    RenderVendorEndRow(htmlWriter, parameters);
                }
                else
                {
                    RenderVendorEndRowColumnBased(htmlWriter, parameters);
                }
            }
        }

        /// <summary>
        /// Renders the product details row.
        /// </summary>
        /// <param name="htmlWriter">The html writer.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="expanded">if set to <c>true</c> [expanded].</param>
        public void RenderProductDetailsRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, bool expanded)
        {
            // Builds a "productRow" div containing the linked product name, an actions list with
            // rating, citations, action buttons and compare checkbox, then the specification list.
            var cssClass = string.Empty;
            cssClass = "productRow";

            // The expanded marker adds a per-vendor class using the same ParentVendorId-or-Id key
            // that Render groups on. For vendor key 42 the class is "productRow vendorExpanded42".
            if (expanded)
            {
                cssClass = cssClass + " " + "vendorExpanded" + (parameters.Manufacturer.ParentVendorId ?? parameters.Manufacturer.Id);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            RenderProductNameDiv(htmlWriter, parameters);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "actionModule");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderProductRatingCell(htmlWriter, parameters);
            // Citations share the rating li, so with both on they appear in the same cell.
            if (IsCitationCountEnabled)
            {
                VerticalMatrix.RenderCitationsCountCell(htmlWriter, parameters);
            }
            htmlWriter.RenderEndTag();
            RenderProductActionCell(htmlWriter, parameters);
            RenderProductCheckBoxCell(htmlWriter, parameters);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            // The specs list is written inside the productRow div, before that div is closed.
            RenderProductSpecsRow(htmlWriter, parameters, expanded);

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the row based product details.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="expanded">if set to <c>true</c> [expanded].</param>
        public void RenderRowBasedProductDetails(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, bool expanded)
        {
            // Row layout nests a review container, a title and spec block, an image and
            // related-content block and a rating and citation block. Action buttons follow, and
            // the compare checkbox goes at the left or the right.
            var cssClass = string.Empty;
            cssClass = "productRow";

            if (expanded)
            {
                cssClass = cssClass + " " + "vendorExpanded" + parameters.Manufacturer.Id;
            }

            // Computed before any markup so the image helper below can read it from parameters.
            parameters.DisplayImage = VerticalMatrix.DisplayProductImage(parameters.ProductModel.Product, parameters.Manufacturer, parameters.MatrixSettings);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The checkbox is written only when CheckBoxAlignment is exactly "Left" or exactly
            // "Right"; any other value omits it.
            if (parameters.MatrixSettings.CheckBoxAlignment == "Left")
            {
                VerticalMatrix.RenderProductCheckBox(htmlWriter, parameters, "compareAction no-display", "Compare Product");
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product-review-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title-productSpec");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            VerticalMatrix.RenderTitle(htmlWriter, parameters, "product-name");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageRelated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            VerticalMatrix.RenderImage(htmlWriter, parameters);
            VerticalMatrix.RenderRelatedContent(htmlWriter, parameters);

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            VerticalMatrix.RenderSpecifications(htmlWriter, parameters, "label_header");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rating-citation-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (parameters.MatrixSettings.DisplayRatings)
            {
                VerticalMatrix.RenderRatingCell(htmlWriter, parameters);
            }
            if (IsCitationCountEnabled)
            {
                VerticalMatrix.RenderCitationsCountCell(htmlWriter, parameters);
            }
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();

            // The actions sit outside the review container but inside the productRow div.
            RenderActions(htmlWriter, parameters, this.ClickThroughTrackingBuilder);

            if (parameters.MatrixSettings.CheckBoxAlignment == "Right")
            {
                VerticalMatrix.RenderProductCheckBox(htmlWriter, parameters, "compareAction no-display", "Compare Product");
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the product specs row.
        /// </summary>
        /// <param name="htmlWriter">The html writer.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="expanded">if set to <c>true</c> [expanded].</param>
        public void RenderProductSpecsRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, bool expanded)
        {
            // Produces a "specsModule" div with one li per specification type, followed by one li
            // per search group, so its columns match the header's first list.
            var cssClass = "specsModule";

            if (expanded)
            {
                cssClass = cssClass + " " + "vendorExpanded" + parameters.Manufacturer.Id;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specs");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            RenderProductSpecificationCells(htmlWriter, parameters);
            RenderProductSearchOptionsCells(htmlWriter, parameters);

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the product name as a link inside an H5, using the featured-aware URL and the
        /// product's SEO tag content as the link title.
        /// </summary>
        private void RenderProductNameDiv(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);

            string url = GetFeaturedProductUrl(parameters, parameters.ProductUrl);
            string productName = parameters.ProductModel.Product.Name;

            // Names longer than ProductTitleDisplayLength are cut with HtmlHelper.TruncateHtml and
            // end in "...". Shorter names are written unchanged.
            if (productName.Length > parameters.MatrixSettings.ProductTitleDisplayLength)
            {
                string ellipsis = "...";
                productName = HtmlHelper.TruncateHtml(parameters.ProductModel.Product.Name, parameters.MatrixSettings.ProductTitleDisplayLength, ellipsis);
            }

            // The SEO content is HTML-decoded before it is passed as the link title.
            string title = ServiceFactory.CreateService<ProductService>().GetProductSeoTagContent(parameters.ProductModel.Product.Id, parameters.MatrixSettings.Category.Id);

            RenderLink(htmlWriter, string.Empty, productName, string.Empty, url, HttpUtility.HtmlDecode(title), string.Empty, false);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes the rating widget, count and write-a-review link when ratings are displayed, and
        /// only a non-breaking space otherwise, so the cell still holds content.
        /// </summary>
        private void RenderProductRatingCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            var writeAReviewLinkText = parameters.MatrixSettings.CustomWriteAReview;
            var writeAReviewLinkCssClass = WriteAReviewCssClass;
            var reviewLink = string.Empty;

            if (parameters.MatrixSettings.DisplayRatings)
            {
                var product = parameters.ProductModel.Product;

                var contentRating = parameters.DataManager.GetProductContentRating(product.Id);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // A missing rating is replaced with a default ContentRating, so the code below
                // takes the zero-count path and the score attribute still has a value.
                if (contentRating == null)
                {
                    contentRating = new ContentRating();
                }

                // Rated products link to the reviews anchor on the detail page. Unrated products
                // link to the review type list, and the manufacturer id is left null when the
                // lookup finds none.
                if (contentRating.RatingCount > 0)
                {
                    reviewLink = UrlBuilder.GetProductDetailPageUrl(product.Id, new StringDictionary()) + "#reviewListModule";
                }
                else
                {
                    var manufacturer = _productService.GetManufacturer(product.Id);
                    int? manufacturerId = null;

                    if (manufacturer != null)
                    {
                        manufacturerId = manufacturer.Id;
                    }

                    reviewLink = UrlBuilder.GetReviewTypeListUrl(product.Id, manufacturerId);
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, reviewLink);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                // The score goes into a custom "ratingScore" attribute with invariant culture, so
                // decimals always use a dot.
                htmlWriter.AddAttribute("ratingScore", contentRating.Rating.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.RenderEndTag();

                // With no ratings, the link text and CSS class switch to the "be the first"
                // variants and no count is shown. Otherwise the count is written, for example
                // "(12)".
                if (contentRating.RatingCount == 0)
                {
                    writeAReviewLinkText = parameters.MatrixSettings.CustomBeTheFirstToWriteAReview;
                    writeAReviewLinkCssClass = FirstReviewCssClass;
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write("(" + contentRating.RatingCount + ")");
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();

                //write a review
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // This link uses parameters.Manufacturer, which Render set to the parent vendor,
                // rather than the per-product lookup used above.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl(product.Id, parameters.Manufacturer.Id));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, writeAReviewLinkCssClass);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, writeAReviewLinkText);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                htmlWriter.Write(writeAReviewLinkText);

                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }
            else
            {
                htmlWriter.Write("&nbsp;");
            }
        }

        /// <summary>
        /// Wraps the shared RenderActions output in its own li in the actions list.
        /// </summary>
        private void RenderProductActionCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderActions(htmlWriter, parameters, ClickThroughTrackingBuilder);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Always writes the li and "productActions" div. The checkbox and compare links are added
        /// only when ShowCheckBoxes is set.
        /// </summary>
        private void RenderProductCheckBoxCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productActions");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (parameters.MatrixSettings.ShowCheckBoxes)
            {
                MatrixAction matrixAction = parameters.MatrixAction;

                // The checkbox is marked active only when lead and primary lead are enabled,
                // actions are not disabled globally or for this product, and at least one action
                // survives FilterActions. In every other case it gets "actionDisabled".
                if ((matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled) && 
                    (!matrixAction.AllActionsDisabled && !matrixAction.AllActionsDisabledForProduct) && 
                    (FilterActions(parameters, parameters.ProductModel.ProductActions).Any()))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action actionDisabled");
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, parameters.ProductModel.Product.Id.ToString(CultureInfo.InvariantCulture));
                // Exposes whether the product is shown as featured as a custom attribute, using
                // bool.ToString, so the value is "True" or "False".
                htmlWriter.AddAttribute("featuredProduct", DisplayedAsFearuredProduct(parameters).ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();

                // Reads the MatrixAction that RenderProductRow stored, including any direct
                // click-through URL.
                RenderCompareLink(htmlWriter, parameters.MatrixAction, parameters.MatrixSettings);
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Walks the same DisplaySpecificationTypes sequence as the header, one li per type. Widths
        /// come from the "st_{id}" key in CssColumnWidth.
        /// </summary>
        private void RenderProductSpecificationCells(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            foreach (SpecificationType specificationType in parameters.DataManager.DisplaySpecificationTypes)
            {
                string cssId = string.Format(@"st_{0}", specificationType.Id);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "spectype" + specificationType.Id.ToString());

                if (parameters.DataManager.CssColumnWidth.ContainsKey(cssId))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, string.Format("width:{0}%", parameters.DataManager.CssColumnWidth[cssId]));
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                Specification specification = parameters.ProductModel.SpecificationList.FirstOrDefault(s => s.SpecificationTypeId == specificationType.Id);

                // A value is shown only if the product has that spec, it is enabled and non-empty,
                // and its DisplayOptions include the Table flag. Otherwise BlankSpecificationText
                // fills the cell.
                if (specification != null && specification.Enabled && !string.IsNullOrEmpty(specification.SpecificationValue) && (specification.DisplayOptions & SpecDisplayOptions.Table) > 0)
                {
                    int displayLength = parameters.DataManager.SpecificationTypeDisplayLength[specification.SpecificationTypeId];

                    // A display length of 0 or less means no limit. For example, length 20 with a
                    // 35-character value is cut to 20 and given "...".
                    if (displayLength > 0 && specification.SpecificationValue.Length > displayLength)
                    {
                        string ellipsis = "...";
                        htmlWriter.Write(VerticalPlatform.Core.Web.UI.HtmlHelper.TruncateHtml(specification.SpecificationValue, displayLength, ellipsis));
                    }
                    else
                    {
                        htmlWriter.Write(specification.SpecificationValue);
                    }
                }
                else
                {
                    htmlWriter.Write(parameters.MatrixSettings.BlankSpecificationText);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// One li per search group, classed "optionGroup{id}". It lists this product's options in
        /// that group, or the blank text when the product has no options there or no entry at all.
        /// </summary>
        private void RenderProductSearchOptionsCells(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            parameters.DataManager.OrderedSearchGroupCollection.ToList().ForEach(searchGroup =>
            {
                List<SearchOption> searchOptions = new List<SearchOption>();
                string cssId = string.Format(@"sg_{0}", searchGroup.Id);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, string.Format(@"optionGroup{0}", searchGroup.Id));
                
                if (parameters.DataManager.CssColumnWidth.ContainsKey(cssId))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, String.Format("width:{0}%", parameters.DataManager.CssColumnWidth[cssId]));
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                if (this.DataManager.ProductSearchOptionsList.ContainsKey(parameters.ProductModel.Product.Id))
                {
                    searchOptions = this.DataManager.ProductSearchOptionsList[parameters.ProductModel.Product.Id].Where(so => so.SearchGroupId == searchGroup.Id).ToList();
                }

                if (searchOptions.Any())
                {
                    // Option names are joined with the GetSpacedCommaSeparatedString extension.
                    htmlWriter.Write(searchOptions.Select(so => so.Name).GetSpacedCommaSeparatedString());
                }
                else
                {
                    htmlWriter.Write(parameters.MatrixSettings.BlankSpecificationText);
                }

                htmlWriter.RenderEndTag();
            });
        }

        /// <summary>
        /// Always writes a "Compare" link and ends with " for selected.". When lead actions are
        /// allowed, it inserts " or " and a request link in between.
        /// </summary>
        private void RenderCompareLink(HtmlTextWriter htmlWriter, MatrixAction matrixAction, MatrixSettings matrixSettings)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderLink(htmlWriter, string.Empty, "Compare", "compare", "#", "Compare this Product to other Selected Products", string.Empty, false);

            if ((matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled) && 
                (!matrixAction.AllActionsDisabled && !matrixAction.AllActionsDisabledForProduct))
            {
                string requestUrl = "#";
                string requestText = string.Empty;

                // Direct click-through uses the product website URL and its own action text only
                // when a URL was actually set. Otherwise the link points to "#" with the primary
                // lead text.
                if (matrixSettings.DirectClickThrough && (!string.IsNullOrEmpty(matrixAction.ProductWebsiteUrl)))
                {
                    requestUrl = matrixAction.ProductWebsiteUrl;
                    requestText = matrixSettings.DirectClickThroughActionText;
                }
                else
                {
                    requestText = matrixSettings.PrimaryLeadActionText;
                }

                // The title is the chosen text plus " for Selected Products".
                string title = requestText + " for Selected Products";

                htmlWriter.Write(" or ");

                RenderLink(htmlWriter, string.Empty, requestText, "requestSelected", requestUrl, title, string.Empty, false);
            }

            htmlWriter.Write(" for selected.");
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Row layout opening: a vendorRow div with the vendor name, then an open product-container
        /// div. Both stay open for the product rows and are closed by RenderVendorEndRow.
        /// </summary>
        private void RenderVendorStartRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            var divClass = "vendorRow module";

            // Only featured groups get "featured", and "alternate" is added only inside that
            // branch.
            if (parameters.ProductModel.IsFeaturedProduct)
            {
                divClass += " featured";

                if (parameters.Alternate)
                {
                    divClass += " alternate";
                }
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, divClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Vendor Title Row
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor-title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H6);
            htmlWriter.Write(parameters.Manufacturer.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        /// <summary>
        /// Column layout opening: a vendorRow div with shading and featured or standard classes,
        /// and a list with the vendor name and View All link. The div stays open until
        /// RenderVendorEndRowColumnBased closes it.
        /// </summary>
        private void RenderVendorStartRowColumnBased(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            var vendorCss = "vendorRow module";

            if (parameters.Alternate)
            {
                vendorCss = vendorCss + " " + "alternate";
            }

            if (parameters.ProductModel.IsFeaturedProduct)
            {
                vendorCss = vendorCss + " " + "featured";
            }
            else
            {
                vendorCss = vendorCss + " " + "standard";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, vendorCss);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H6);
            htmlWriter.Write(parameters.Manufacturer.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderViewAllProductsLink(htmlWriter, parameters);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a "productMoreModule" block with the See More and View All links, then closes the
        /// containers opened by RenderVendorStartRow.
        /// </summary>
        private void RenderVendorEndRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            var divClass = "productMoreModule";

            if (parameters.ProductModel.IsFeaturedProduct)
            {
                // Uses "feature" here, while the start row uses "featured".
                divClass = divClass + " " + "feature";
            }
            else
            {
                divClass = divClass + " " + "standard";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, divClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productMore");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "first");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderVendorCompressedProductsLink(htmlWriter, parameters);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderViewAllProductsLink(htmlWriter, parameters);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Column-layout closing block with the See More and View All links. Its last end tag
        /// closes the vendorRow div left open by RenderVendorStartRowColumnBased.
        /// </summary>
        private void RenderVendorEndRowColumnBased(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            var divClass = "productMoreModule";

            if (!parameters.Alternate)
            {
                divClass = divClass + " " + "alternate";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, divClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productMore");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "first");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderVendorCompressedProductsLink(htmlWriter, parameters);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderViewAllProductsLink(htmlWriter, parameters);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Links to the current page filtered to this vendor through a "vids" query parameter,
        /// labelled with the vendor's product count.
        /// </summary>
        private static void RenderViewAllProductsLink(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            // A vendor with exactly one product gets no View All link.
            if (parameters.ProductModel.ProductCountFromVendor == 1)
            {
                return;
            }

            string linkContent = string.Format(CultureInfo.InvariantCulture, @"View All ({0})", parameters.ProductModel.ProductCountFromVendor);
            string id = string.Format(CultureInfo.InvariantCulture, @"all_vendor_products_{0}", parameters.Manufacturer.Id);
            string url = SiteContext.Current.Url;
            string viewAllUrl = string.Empty;

            // Appends with "&" when the URL already has a query string and "?" otherwise. For
            // example, "/c?p=2" with vendor 42 becomes "/c?p=2&vids=42".
            if (url.Split('?').Length > 1)
            {
                viewAllUrl = url + "&" + "vids" + "=" + parameters.Manufacturer.Id.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                viewAllUrl = url + "?" + "vids" + "=" + parameters.Manufacturer.Id.ToString(CultureInfo.InvariantCulture);
            }

            RenderLink(htmlWriter, id, linkContent, "viewAll", viewAllUrl, linkContent, string.Empty, false);
        }

        /// <summary>
        /// Writes a "See More" link only in compressed mode, when search info exists, when the
        /// vendor has more products than VendorCompressionInitialCount, and for non-featured
        /// products.
        /// </summary>
        private static void RenderVendorCompressedProductsLink(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            if (parameters.MatrixSettings.RenderVendorCompressedMatrix
                && parameters.MatrixSettings.CategorySearchInformation != null
                && (parameters.ProductModel.ProductCountFromVendor > parameters.MatrixSettings.VendorCompressionInitialCount && !parameters.ProductModel.IsFeaturedProduct))
            {
                // Render the button.
                int remain = parameters.ProductModel.ProductCountFromVendor - parameters.ProductModel.RenderedProductsForVendor.Split(',').Length;

                // The remaining count is the vendor's total minus the comma-separated ids already
                // rendered, capped at VendorCompressionExpandCount. For example, 10 total with
                // "3,7,9" rendered leaves 7, and an expand count of 5 reduces that to 5.
                if (remain > parameters.MatrixSettings.VendorCompressionExpandCount)
                {
                    remain = parameters.MatrixSettings.VendorCompressionExpandCount;
                }

                // Writes nothing when every product from the vendor is already on the page.
                if (remain > 0)
                {
                    // The underscore-joined id packs what the expand request needs: product,
                    // vendor, row, module instance, a fixed 3, the rendered id list, the remaining
                    // count and the vendor position. The rendered list keeps its commas inside the
                    // id.
                    string id = string.Concat(
                        "data_",
                        parameters.ProductModel.Product.Id,
                        "_",
                        parameters.Manufacturer.Id,
                        "_",
                        parameters.RowIndex,
                        "_",
                        parameters.ModuleInstanceId,
                        "_",
                        3,
                        "_",
                        parameters.ProductModel.RenderedProductsForVendor,
                        "_",
                        remain,
                        "_",
                        parameters.MatrixVendorPosition);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expandVendorCompressed seeMore");
                    // The href is the AJAX endpoint that returns the extra product HTML, not a
                    // page URL.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetAjaxUrlToRetrieveVendorCompressedProductsHtml());

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    // WriteEncodedText HTML-encodes the label, for example "+ See More (5)".
                    htmlWriter.WriteEncodedText("+ See More (" + remain + ")");
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Writes the search state as JSON in the hidden "hdnSearchInfo" input. It is written only
        /// in compressed mode and after the matrix wrapper is closed.
        /// </summary>
        private void RenderSearchInformation(HtmlTextWriter htmlWriter)
        {
            if (Settings.RenderVendorCompressedMatrix)
            {
                CategorySearchInformation searchInfo = Settings.CategorySearchInformation;

                // Alter some settings in the search info to be the defaults we want the user
                // to request when he asks for a set of products.
                searchInfo.From = 0;
                // Size follows the expand count, so each request asks for the same number of
                // products that the See More label promises.
                searchInfo.Size = Settings.VendorCompressionExpandCount;
                searchInfo.Rank = null;

                // Serialized without indentation so the JSON fits in a single value attribute.
                string json = JsonConvert.SerializeObject(searchInfo, Formatting.None);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnSearchInfo");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, json);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Runs once per render, after all rows have been recorded, to mark the analytics state as
        /// compressed.
        /// </summary>
        private void SetWebAnalyticsVariables()
        {
            WebAnalytics.MatrixCompressed = true;
        }

        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Gets whether or not this matrix manages the display of sorting on the page.
        /// </summary>
        public override bool RenderSorting
        {
            // Always false, so this matrix never renders sorting controls itself.
            get { return false; }
        }

        #endregion Properties
    }
}
