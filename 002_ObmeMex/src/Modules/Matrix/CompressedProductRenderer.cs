/*
 * Renders the HTML fragment for the extra products behind one compressed product or vendor group,
 * for a matrix that is loaded on demand. Each constructor builds a MatrixSettings and an
 * AjaxDataManager for one module instance, loads the products and copies the manager's parameters
 * back into the settings. After that, one of the two public Retrieve methods is called.
 * RetrieveHtml picks the row layout or the column layout from the matrix type.
 * RetrieveVendorCompressedHtml renders vendor-group rows and then a script that merges the
 * click-through tracking code gathered while they were rendered. Every layout passes a
 * MatrixRenderingParameter to the shared static renderers of the vertical matrix classes.
 */
using System;
using System.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using System.Globalization;
using System.IO;
using System.Web.UI;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Extensions;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Core.Web.UI;
using ObmeMex.Modules.ProductSorting.Base;

namespace ObmeMex.Modules.Matrix
{
    public class CompressedProductRenderer
    {
        /// <summary>
        /// Settings shared with the data manager; constructor parameters are copied in after the
        /// manager has loaded.
        /// </summary>
        private MatrixSettings _matrixSettings;

        private AjaxDataManager _dataManager;

        /// <summary>
        /// Selects the layout in RetrieveHtml: 1 is row based, 2 is column based, and any other
        /// value renders nothing.
        /// </summary>
        private int _matrixType;

        /// <summary>
        /// Starting row count; only the column layout advances it, and it uses the count to
        /// alternate row styling.
        /// </summary>
        private int _rowIndex;

        public int RowIndex
        {
            get { return _rowIndex; }
        }

        private int _moduleInstanceId;

        public int ModuleInstanceId
        {
            get { return _moduleInstanceId; }
        }

        /// <summary>
        /// Vendor position passed into product detail URLs; it is set only by the vendor-compressed
        /// constructor and otherwise stays 0.
        /// </summary>
        private int _matrixVendorPosition;

        /// <summary>
        /// Builds a renderer for one product's compression group; childProductIds limits which
        /// products are loaded.
        /// </summary>
        public CompressedProductRenderer(int categoryId, int productId, int groupId, int moduleInstanceId, int matrixType, string childProductIds, int rowIndex = 0)
        {
            _matrixSettings = new MatrixSettings(moduleInstanceId, categoryId, null);
            _matrixSettings.ChildProductIds = childProductIds;

            _dataManager = new AjaxDataManager(_matrixSettings);
            _dataManager.ProductCompressionGroupId = groupId;
            _dataManager.ProductId = productId;
            _dataManager.MatrixTypeId = matrixType;
            // Products must be loaded before PopulatePropertiesFromParameters, since that call
            // reads from the data manager.
            _dataManager.GetProducts();

            _matrixSettings.PopulatePropertiesFromParameters(_dataManager);
            _matrixType = matrixType;
            _moduleInstanceId = moduleInstanceId;
            _rowIndex = rowIndex;
        }

        /// <summary>
        /// Builds a renderer for one vendor group found through a category search; the settings
        /// take their category from the search information.
        /// </summary>
        public CompressedProductRenderer(int moduleInstanceId, int matrixType, int rowIndex, int productId, CategorySearchInformation info, int matrixVendorPosition)
        {
            _matrixSettings = new MatrixSettings(moduleInstanceId, info.Category.Id, null);
            _matrixSettings.CategorySearchInformation = info;

            // Asks the data manager for the expanded products of the vendor-compressed group
            // instead of a compression group.
            _matrixSettings.RetrieveVendorCompressedExpandedProducts = true;

            _dataManager = new AjaxDataManager(_matrixSettings);
            _dataManager.ProductId = productId;
            _dataManager.MatrixTypeId = matrixType;
            _dataManager.GetProducts();

            _matrixSettings.PopulatePropertiesFromParameters(_dataManager);
            _matrixType = matrixType;
            _moduleInstanceId = moduleInstanceId;
            _rowIndex = rowIndex;

            _matrixVendorPosition = matrixVendorPosition;
        }

        /// <summary>
        /// Writes through an invariant-culture StringWriter so that numbers in the markup don't
        /// depend on the server culture; the text is read before both writers are disposed.
        /// </summary>
        public string RetrieveHtml()
        {
            StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);

            if (_matrixType == 1)
            {
                RenderRowBasedProducts(htmlWriter);
            }
            else if (_matrixType == 2)
            {
                RenderColumnBasedProducts(htmlWriter);
            }

            string html = writer.ToString();

            htmlWriter.Dispose();
            writer.Dispose();

            return html;
        }

        /// <summary>
        /// Uses one shared tracking builder so that every vendor row adds its links to it before
        /// the script that emits them is written.
        /// </summary>
        public string RetrieveVendorCompressedHtml()
        {
            StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);

            ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder = new ClickThroughTrackingCodeBuilder();

            RenderVendorCompressedProducts(htmlWriter, clickThroughTrackingCodeBuilder);

            RenderClickThroughTrackingScript(htmlWriter, clickThroughTrackingCodeBuilder);

            string html = writer.ToString();

            htmlWriter.Dispose();
            writer.Dispose();

            return html;
        }

        /// <summary>
        /// The doubled braces in the format string become literal braces, so module 42 gives
        /// "$.extend(VP.LinkVars_42,{...});", merging this fragment's tracking entries into the
        /// page's existing link variables object.
        /// </summary>
        private void RenderClickThroughTrackingScript(HtmlTextWriter htmlWriter, ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
            htmlWriter.Write("$.extend(VP.LinkVars_{0},{{{1}}});", _moduleInstanceId, clickThroughTrackingCodeBuilder.GetTrackingCode());
            htmlWriter.RenderEndTag();
        }

        private void RenderColumnBasedProducts(HtmlTextWriter htmlWriter)
        {
            foreach (ProductModel product in _dataManager.GetProducts())
            {
                RenderColumnBasedProduct(htmlWriter, product);
            }
        }

        /// <summary>
        /// Renders one table row: an optional checkbox cell, the product cell, specification cells,
        /// search option cells, an actions cell and an optional right checkbox cell.
        /// </summary>
        private void RenderColumnBasedProduct(HtmlTextWriter htmlWriter, ProductModel product)
        {
            MatrixAction matrixAction = new MatrixAction();
            product.PopulateActionParameters(matrixAction, _dataManager.GetParameterManager());
            Vendor manufacturer = product.Manufacturer;

            // With direct click-through on, the action links go straight to the manufacturer's
            // product website for the current user's location.
            if (_matrixSettings.DirectClickThrough)
            {
                matrixAction.ProductWebsiteUrl = _dataManager.GetProductWebsiteUrl(product.Product.Id, manufacturer.Id);
            }

            // The counter is advanced before the parity test, so starting from rowIndex 3 the
            // first row is 4 and gets the "alternate" class.
            _rowIndex += 1;

            string rowCssClass = _rowIndex % 2 == 0 ? "compressedProductRow alternate" : "compressedProductRow";
            // AddAttribute applies to the next RenderBeginTag, so it must come right before the Tr
            // tag.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, rowCssClass);

            // write table row start tag
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            MatrixRenderingParameter renderParameter = new MatrixRenderingParameter();
            renderParameter.ProductModel = product;
            renderParameter.Manufacturer = product.Manufacturer;
            renderParameter.MatrixSettings = _matrixSettings;
            renderParameter.MatrixAction = matrixAction;
            renderParameter.DataManager = _dataManager;
            renderParameter.ProductModel.PopulateProductActions(matrixAction, renderParameter.MatrixSettings, renderParameter.DataManager);

            // Only the exact strings "Left" and "Right" place a checkbox; any other alignment
            // value renders none.
            if (_matrixSettings.CheckBoxAlignment == "Left")
            {
                ColumnBasedVerticalMatrix.RenderProductCheckBoxCell(htmlWriter, renderParameter, string.Empty);
            }

            ColumnBasedVerticalMatrix.RenderProductCell(htmlWriter, renderParameter, string.Empty);
            ColumnBasedVerticalMatrix.RenderProductSpecificationCells(htmlWriter, renderParameter, true);
            ColumnBasedVerticalMatrix.RenderProductSearchOptionsCells(htmlWriter, renderParameter);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            // A fresh tracking builder is passed, so the tracking code for these actions isn't
            // written out by this renderer.
            MatrixBase.RenderActions(htmlWriter, renderParameter, new ClickThroughTrackingCodeBuilder());
            htmlWriter.RenderEndTag(); // Table data

            if (_matrixSettings.CheckBoxAlignment == "Right")
            {
                ColumnBasedVerticalMatrix.RenderProductCheckBoxCell(htmlWriter, renderParameter, string.Empty);
            }

            htmlWriter.RenderEndTag(); // Table row
        }

        private void RenderRowBasedProducts(HtmlTextWriter htmlWriter)
        {
            foreach (ProductModel product in _dataManager.GetProducts())
            {
                RenderRowBasedProduct(htmlWriter, product);
            }
        }

        /// <summary>
        /// Renders one product as nested divs: an image block with optional rating and related
        /// content, a product block with title and specifications, then actions, with the checkbox
        /// on the configured side.
        /// </summary>
        private void RenderRowBasedProduct(HtmlTextWriter htmlWriter, ProductModel product)
        {
            MatrixRenderingParameter renderParameter = new MatrixRenderingParameter();
            renderParameter.ProductModel = product;
            renderParameter.Manufacturer = product.Manufacturer;
            renderParameter.MatrixSettings = _matrixSettings;
            renderParameter.DataManager = _dataManager;
            MatrixAction matrixAction = new MatrixAction();
            renderParameter.ProductModel.PopulateActionParameters(matrixAction, renderParameter.DataManager.GetParameterManager());
            renderParameter.MatrixAction = matrixAction;
            renderParameter.ProductModel.PopulateProductActions(matrixAction, renderParameter.MatrixSettings, renderParameter.DataManager);

            if (_matrixSettings.DirectClickThrough)
            {
                matrixAction.ProductWebsiteUrl = renderParameter.DataManager.GetProductWebsiteUrl(product.Product.Id, renderParameter.Manufacturer.Id);
            }

            // The URL is built before any rendering, because title and image links read ProductUrl
            // from the parameter; position values not set here keep their defaults.
            renderParameter.ProductUrl = UrlBuilder.GetProductDetailPageUrl(renderParameter.MatrixSettings.Category, product.Product.Id, null, renderParameter.MatrixPosition, renderParameter.SearchOptionIds, renderParameter.VendorGroupPosition, renderParameter.ProductModel.IsFeaturedProductOutsideCappedFeatured, renderParameter.MatrixVendorPosition);

            // Decides image visibility up front so that RenderImage only has to read the flag.
            renderParameter.DisplayImage = VerticalMatrix.DisplayProductImage(product.Product, renderParameter.Manufacturer, renderParameter.MatrixSettings);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compressedProductRow");
            // write div start tag
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // render the checkbox
            if (renderParameter.MatrixSettings.CheckBoxAlignment == "Left")
            {
                VerticalMatrix.RenderProductCheckBox(htmlWriter, renderParameter);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageRelated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            VerticalMatrix.RenderImage(htmlWriter, renderParameter);

            if (renderParameter.MatrixSettings.DisplayRatings)
            {
                VerticalMatrix.RenderRatingCell(htmlWriter, renderParameter);
            }

            VerticalMatrix.RenderRelatedContent(htmlWriter, renderParameter);

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            VerticalMatrix.RenderTitle(htmlWriter, renderParameter);
            VerticalMatrix.RenderSpecifications(htmlWriter, renderParameter);

            htmlWriter.RenderEndTag(); // Product

            MatrixBase.RenderActions(htmlWriter, renderParameter, new ClickThroughTrackingCodeBuilder());

            if (renderParameter.MatrixSettings.CheckBoxAlignment == "Right")
            {
                VerticalMatrix.RenderProductCheckBox(htmlWriter, renderParameter);
            }
            htmlWriter.RenderEndTag(); // Div
        }

        /// <summary>
        /// Numbers each product with its place in the vendor group, continuing after the products
        /// already shown uncompressed.
        /// </summary>
        private void RenderVendorCompressedProducts(HtmlTextWriter htmlWriter, ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder)
        {
            // must have +1 here so the group products are 2nd, 3rd, 4th, etc
            int vendorGroupPosition = _matrixSettings.VendorCompressionInitialCount + 1;

            foreach (ProductModel product in _dataManager.GetProducts())
            {
                RenderVendorCompressedProduct(htmlWriter, product, clickThroughTrackingCodeBuilder, vendorGroupPosition);
                vendorGroupPosition = vendorGroupPosition + 1;

            }
        }

        /// <summary>
        /// Fills the rendering parameter with the vendor group position and vendor position that go
        /// into the product URL, then renders either a row-based block or a table row.
        /// </summary>
        private void RenderVendorCompressedProduct(HtmlTextWriter htmlWriter, ProductModel product, ClickThroughTrackingCodeBuilder clickThroughTrackingCodeBuilder, int vendorGroupPosition)
        {
            MatrixAction matrixAction = new MatrixAction();
            product.PopulateActionParameters(matrixAction, _dataManager.GetParameterManager());
            Vendor manufacturer = product.Manufacturer;

            if (_matrixSettings.DirectClickThrough)
            {
                matrixAction.ProductWebsiteUrl = _dataManager.GetProductWebsiteUrl(product.Product.Id, manufacturer.Id);
            }

            MatrixRenderingParameter renderParameter = new MatrixRenderingParameter();
            renderParameter.ProductModel = product;
            renderParameter.Manufacturer = product.Manufacturer;
            renderParameter.MatrixSettings = _matrixSettings;
            renderParameter.MatrixAction = matrixAction;
            renderParameter.DataManager = _dataManager;
            // The surrounding vendor group rows are already on the page, so this fragment adds
            // product rows only.
            renderParameter.RenderVendorStartRow = false;
            renderParameter.RenderVendorEndRow = false;
            renderParameter.VendorGroupPosition = vendorGroupPosition;
            // Set before the URL is built, because GetProductDetailPageUrl takes this flag as an
            // argument.
            renderParameter.ProductModel.IsFeaturedProductOutsideCappedFeatured = true;
            renderParameter.ModuleInstanceId = ModuleInstanceId;
            renderParameter.MatrixVendorPosition = _matrixVendorPosition;
            renderParameter.ProductUrl = UrlBuilder.GetProductDetailPageUrl(renderParameter.MatrixSettings.Category, product.Product.Id, null, renderParameter.MatrixPosition, renderParameter.SearchOptionIds, renderParameter.VendorGroupPosition, renderParameter.ProductModel.IsFeaturedProductOutsideCappedFeatured, renderParameter.MatrixVendorPosition);
            renderParameter.ProductModel.PopulateProductActions(matrixAction, renderParameter.MatrixSettings, renderParameter.DataManager);

            VendorCompressedVerticalMatrix vendorCompressedProductList = new VendorCompressedVerticalMatrix(_dataManager, _matrixSettings, null, clickThroughTrackingCodeBuilder);

            bool isMatrixRow = false;

            // The layout comes from the category's UseMatrixContainer parameter; without that
            // parameter, isMatrixRow stays false and a table row is rendered.
            CategoryParameter categoryParameter = _matrixSettings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.UseMatrixContainer);

            if (categoryParameter != null)
            {
                // The value is compared after trimming and lowercasing, so " True " counts as
                // true, and any value other than true selects the row-based details.
                isMatrixRow = categoryParameter.ParameterValue.Trim().ToLower() != bool.TrueString.ToLower();
            }


            if (isMatrixRow)
            {
                vendorCompressedProductList.RenderRowBasedProductDetails(htmlWriter, renderParameter, true);
            }
            else
            {
                vendorCompressedProductList.RenderProductDetailsRow(htmlWriter, renderParameter, true);
            }
        }
    }
}
