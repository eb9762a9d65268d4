/*
 * Renders a product listing as an HTML table in which each product is a row and each specification
 * type, search group and action set is a column. Render opens the table, fixes which column kind
 * sits first and last from the checkbox alignment, writes a header row of sort links, then writes
 * one row per product that has a manufacturer, inserting one-time separator rows before the first
 * additional and first featured products. Row cells are built by static helpers that take a
 * MatrixRenderingParameter, so they can also be called with an explicit class or for compressed
 * rows. A second static path renders expandable compression groups of child products, threading
 * one row counter through every group.
 */
namespace ObmeMex.Modules.Matrix
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;

    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
    using VerticalPlatform.Core.Services.Request;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.UI;
    using MelraDex.Web;

    /// <summary>
    /// Column-based renderer over MatrixBase. Header cells and row cells are written in the same
    /// order (optional left checkbox, product, specifications, search groups, action, optional
    /// right checkbox), so each header lines up with its data column.
    /// </summary>
    internal class ColumnBasedVerticalMatrix : MatrixBase
    {
        /// <summary>
        /// CSS class put on the leftmost header and row cell, chosen through _firstColumn.
        /// </summary>
        private const string FirstColumnCssClass = "first";

        /// <summary>
        /// CSS class put on the rightmost header and row cell, chosen through _lastColumn.
        /// </summary>
        private const string LastColumnCssClass = "last";

        /// <summary>
        /// Which column kind is leftmost. It is set by PopulateFirstAndLastColumnTypes at the start
        /// of Render and read by every instance header and row cell method, so those methods must
        /// not run before it.
        /// </summary>
        private ColumnType _firstColumn;

        /// <summary>
        /// Which column kind is rightmost; set together with _firstColumn.
        /// </summary>
        private ColumnType _lastColumn;

        /// <summary>
        /// Created once per instance and used only to look up category-specific display names for
        /// the specification column headers.
        /// </summary>
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// Passes everything to MatrixBase; the column layout is not known until Render runs.
        /// </summary>
        public ColumnBasedVerticalMatrix(
            DataManager dataManager,
            MatrixSettings matrixSettings,
            MatrixKeys matrixKeys)
            : base(dataManager, matrixSettings, matrixKeys)
        {
        }

        /// <summary>
        /// Writes a single full-width row holding the featured header text before the first
        /// featured product. The colspan of 20 lets one cell cover the row, and the first and last
        /// classes give it both outer-cell styles. The text is written without HTML encoding.
        /// </summary>
        private static void RenderFeaturedProductsSeparator(HtmlTextWriter htmlWriter, string featuredProductsHeaderText)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRow esFeatured");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "20");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "first last");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write(featuredProductsHeaderText);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds the row class from stripe, featured flag and rank. Render numbers rows from 1, so
        /// odd rows get plain productRow and even rows get productRow alternate. The rank part is
        /// the Rank enum name lowercased; a featured product shown outside the capped featured
        /// block is labelled Recommended whatever its stored rank. Example: row 2, featured,
        /// outside the block gives productRow alternate esFeatured recommended.
        /// </summary>
        private static string GetProductRowCssClass(ProductModel productModel, int rowIndex)
        {
            var rowClass = new StringBuilder();
            if (rowIndex % 2 != 0)
            {
                rowClass.Append("productRow");
            }
            else
            {
                rowClass.Append("productRow alternate");
            }

            // With a null model only the stripe class is returned.
            if (productModel != null)
            {
                if (productModel.IsFeaturedProduct)
                {
                    rowClass.Append(" esFeatured");
                }

                if (productModel.IsFeaturedProductOutsideCappedFeatured)
                {
                    rowClass.Append(" " + Rank.Recommended.ToString().ToLowerInvariant());
                }
                else
                {
                    // Product.Rank is stored as an int and cast to Rank to get its name.
                    rowClass.Append(" " + ((Rank)productModel.Product.Rank).ToString().ToLowerInvariant());
                }
            }

            return rowClass.ToString();
        }
 
        /// <summary>
        /// Writes one specification value into a cell that is already open. A value is shown only
        /// when the specification exists, is enabled, is non-empty and has the Matrix flag in its
        /// display options; otherwise compressed rows get an empty string and normal rows get the
        /// configured blank text.
        /// </summary>
        private static void RenderSpecification(
            HtmlTextWriter htmlWriter,
            Specification specification,
            MatrixRenderingParameter parameters,
            bool isCompressedProductSpecification)
        {
            if (specification != null && specification.Enabled && !string.IsNullOrEmpty(specification.SpecificationValue)
                && (specification.DisplayOptions & DisplayOption.Matrix) > 0)
            {
                // Display length comes per specification type from the data manager; zero or less
                // means no limit. Example: a limit of 10 and a 25-character value goes through
                // TruncateHtml with the ... suffix, while a 10-character value is written whole.
                int maxDisplayCharaterLength = parameters.DataManager.SpecificationTypeDisplayLength[specification.SpecificationTypeId];
                if (maxDisplayCharaterLength > 0 && specification.SpecificationValue.Length > maxDisplayCharaterLength)
                {
                    string suffix = "...";
                    htmlWriter.Write(VerticalPlatform.Core.Web.UI.HtmlHelper.TruncateHtml(specification.SpecificationValue, maxDisplayCharaterLength, suffix));
                }
                else
                {
                    // The value is written as raw HTML, matching the HTML-aware truncation above.
                    htmlWriter.Write(specification.SpecificationValue);
                }
            }
            else
            {
                if (isCompressedProductSpecification)
                {
                    htmlWriter.Write(string.Empty);
                }
                else 
                {
                    htmlWriter.Write(parameters.MatrixSettings.BlankSpecificationText);
                }
            }
        }

        /// <summary>
        /// Writes the compare link, then, only when leads and the primary lead are enabled and
        /// neither action-disabling flag is set, an or-separated bulk action link, and finally the
        /// closing phrase, so the text reads as Compare or the action text for selected.
        /// </summary>
        private static void RenderCompareLink(HtmlTextWriter htmlWriter, MatrixAction matrixAction, MatrixSettings matrixSettings)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            MatrixBase.RenderLink(htmlWriter, string.Empty, "Compare", "compare", "#", "Compare this Product to other Selected Products", string.Empty, false, false);
            if (matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled && !matrixAction.AllActionsDisabled && !matrixAction.AllActionsDisabledForProduct)
            {
                string url = "#";
                string actionText;
                // With direct click-through and a known website URL the bulk link points straight
                // at that site and uses the click-through text; otherwise it keeps the # href and
                // the primary lead text. ProductWebsiteUrl is filled by RenderProductRow only when
                // DirectClickThrough is on.
                if (matrixSettings.DirectClickThrough && !string.IsNullOrEmpty(matrixAction.ProductWebsiteUrl))
                {
                    url = matrixAction.ProductWebsiteUrl;
                    actionText = matrixSettings.DirectClickThroughActionText;
                }
                else
                {
                    actionText = matrixSettings.PrimaryLeadActionText;
                }
                string anchorTitle = actionText + " for Selected Products";
                htmlWriter.Write(" or ");

                MatrixBase.RenderLink(htmlWriter, string.Empty, actionText, "requestSelected", url, anchorTitle, string.Empty, false, false);
            }

            htmlWriter.Write(" for selected.");

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Adds a Related block only when the settings allow related articles, the data manager
        /// reports that some exist, and this product has at least one article entry; the type list
        /// HTML comes from RelatedArticleTypeList and is written unencoded.
        /// </summary>
        private static void RenderRelatedContentCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            if (parameters.MatrixSettings.ShowRelatedArticles && parameters.DataManager.RelatedArticlesExist)
            {
                if(parameters.ProductModel.ProductArticleInformationList.Count > 0)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "related");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.Write("Related");
                    htmlWriter.RenderEndTag();

                    string allTypesHtml = ObmeMex.Modules.Articles.RelatedArticleTypeList.GetRelatedContentHtml(parameters.ProductModel.Product, parameters.MatrixSettings.Category, parameters.ProductModel.ProductArticleInformationList);
                    htmlWriter.Write(allTypesHtml);
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Adds an expand link showing how many other versions of the product exist. The count is
        /// found in one of two ways, and the link is written only when the count is positive.
        /// </summary>
        private static void RenderMoreVersions(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            int moreVersionsCount = 0;
            // With search text and Elasticsearch enabled, the count covers only child products
            // that match the search: child ids are searched, the hit ids go to
            // GetCompressionGroupInformation, and each entry whose group shows in the matrix and
            // whose ProductId is positive counts once.
            if (!string.IsNullOrWhiteSpace(parameters.MatrixSettings.SearchText) && parameters.MatrixSettings.EnableElasticSearch)
            {
                ProductService productService = ServiceFactory.CreateService<ProductService>();
                ProductToProductCollection productToProductCollection = productService.GetProductToProductByProductId(parameters.ProductModel.Product.Id);
                string productIdList = productToProductCollection.GetCommaSeparatedString(productToProduct => productToProduct.ProductId);
                if (!string.IsNullOrWhiteSpace(productIdList))
                {
                    ElasticsearchService elasticsearchService = ServiceFactory.CreateService<ElasticsearchService>();
                    CategorySearchInformation searchInformation = new CategorySearchInformation();
                    searchInformation.Index = SiteContext.Current.Site.Code;
                    searchInformation.ChildProductIds = productIdList;
                    searchInformation.SearchText = parameters.MatrixSettings.SearchText;
                    // Size equals the number of child links so the search can return every child.
                    searchInformation.Size = productToProductCollection.Count;

                    string searchIds = elasticsearchService.SearchChildProducts(searchInformation).GetCommaSeparatedString(r => r.Fields.ContentId);
                    CompressionGroupInformationCollection compressionGroupInformationCollection = productService.GetCompressionGroupInformation(parameters.MatrixSettings.Category.Id, parameters.ProductModel.Product.Id, searchIds);

                    if (compressionGroupInformationCollection != null)
                    {
                        moreVersionsCount = compressionGroupInformationCollection.Count(x => x.CompressionGroup.ShowInMatrix && x.ProductId > 0);
                    }
                }
            }
            else
            {
                // Without a search, the data manager's compression groups for the product are used
                // and their ProductCount values summed over groups shown in the matrix. Example:
                // visible groups with 3 and 2 products give 5.
                ProductCompressionGroupInformationCollection productCompressionGroupInformationCollection = parameters.DataManager.GetProductCompressionGroups(parameters.ProductModel.Product.Id);
                if (productCompressionGroupInformationCollection != null)
                {
                    moreVersionsCount = productCompressionGroupInformationCollection
                        .Where(x => x.CompressionGroup.ShowInMatrix)
                        .Sum(c => c.ProductCount);
                }
            }

            if (moreVersionsCount > 0)
            {
                // The element id packs the row's context joined by underscores: category, product,
                // row index, module instance, the Column matrix type number, search option ids and
                // search text. An empty search text leaves a trailing underscore.
                var id = parameters.MatrixSettings.Category.Id + "_" + 
                    parameters.ProductModel.Product.Id + "_" + 
                    parameters.RowIndex + "_" + 
                    parameters.ModuleInstanceId + "_" + 
                    (int)MatrixType.Column + "_" + 
                    parameters.SearchOptionIds + "_" + 
                    parameters.MatrixSettings.SearchText;

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expandMore icon");
                string url = UrlBuilder.GetAjaxUrlToRetrieveCompressedGroupsHtml(parameters.MatrixSettings.SearchText, parameters.MatrixSettings.EnableElasticSearch);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                // With no configured label the anchor stays empty. Otherwise the count is appended
                // with invariant formatting, so More versions with 5 gives More versions (5), and
                // the whole text is HTML-encoded.
                if (!string.IsNullOrWhiteSpace(parameters.MatrixSettings.ShowMoreVersionsText))
                {
                    string moreVersionsText = parameters.MatrixSettings.ShowMoreVersionsText + string.Format(CultureInfo.InvariantCulture, " ({0})", moreVersionsCount);
                    htmlWriter.WriteEncodedText(moreVersionsText);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Instance method because the label uses the current category name, giving Other, the
        /// name, then Products; Render writes it once, before the first additional product.
        /// </summary>
        private void RenderAdditionalyProductsSeparator(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "otherProducts");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "20");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "first last");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write("Other " + Settings.Category.Name + " Products");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Entry point. Writes nothing at all when the product list is empty. Otherwise the column
        /// layout is fixed before the header and rows are rendered, since both read _firstColumn
        /// and _lastColumn.
        /// </summary>
        internal override void Render(HtmlTextWriter htmlWriter)
        {
            if (DataManager.GetProducts().Count > 0)
            {
                // Row numbers start at 1 and advance only for rendered rows, so skipped products
                // leave no gap in striping or positions.
                int rowIndex = 1;
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "matrixTable");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                
                PopulateFirstAndLastColumnTypes();
                RenderProductTableHeaderRow(htmlWriter);

                // The page number is handed to analytics before any row records product positions.
                WebAnalytics.CurrentMatrixPageNumber = Settings.CurrentMatrixPageNumber;

                // Each separator is written at most once, just before the first product of its
                // kind; if one product is both additional and featured, the additional separator
                // comes first. The featured separator also needs a non-blank header text.
                bool isAdditionalyProductsAreRendered = false;
                bool isFeaturedProductsSeparatorIsRendered = false;
                foreach (var productModel in DataManager.GetProducts())
                {
                    var manufacturer = productModel.Manufacturer;

                    // Products without a manufacturer are skipped entirely and do not use up a row
                    // number.
                    if (manufacturer != null)
                    {
                        if (productModel.IsAdditionalProduct && !isAdditionalyProductsAreRendered)
                        {
                            RenderAdditionalyProductsSeparator(htmlWriter);
                            isAdditionalyProductsAreRendered = true;
                        }

                        if (productModel.IsFeaturedProduct && !isFeaturedProductsSeparatorIsRendered && !string.IsNullOrWhiteSpace(Settings.FeaturedProductsHeaderText))
                        {
                            RenderFeaturedProductsSeparator(htmlWriter, Settings.FeaturedProductsHeaderText);
                            isFeaturedProductsSeparatorIsRendered = true;
                        }

                        // The row shows the parent vendor resolved from the manufacturer, not the
                        // manufacturer itself.
                        var parentVendor = DataManager.GetParentVendor(manufacturer);

                        var parameters = new MatrixRenderingParameter
                                             {
                                                 ProductModel = productModel,
                                                 Manufacturer = parentVendor,
                                                 RowIndex = rowIndex,
                                                 MatrixSettings = Settings,
                                                 DataManager = DataManager,
                                                 SearchOptionIds = SearchOptionIds,
                                                 ModuleInstanceId = ModuleInstanceId
                                             };

                        RenderProductRow(htmlWriter, parameters);
                        rowIndex++;
                    }
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Only an exact Left puts the checkbox first and the action column last; any other value
        /// puts the product column first and the checkbox last. Header and row methods add the
        /// checkbox cell only for exact Left or Right, so another value gives no checkbox column
        /// and no cell with the last class.
        /// </summary>
        private void PopulateFirstAndLastColumnTypes()
        {
            if (Settings.CheckBoxAlignment == "Left")
            {
                _firstColumn = ColumnType.CheckBox;
                _lastColumn = ColumnType.Action;
            }
            else
            {
                _firstColumn = ColumnType.Product;
                _lastColumn = ColumnType.CheckBox;
            }
        }

        /// <summary>
        /// Header order must match RenderProductRow cell for cell; changing one without the other
        /// shifts every column under the wrong header.
        /// </summary>
        private void RenderProductTableHeaderRow(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "headerRow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            if (Settings.CheckBoxAlignment == "Left")
            {
                RenderProductTableHeaderRowCheckBoxCell(htmlWriter);
            }

           
            RenderProductTableHeaderRowProductCell(htmlWriter);
            RenderProductTableHeaderRowSpecificationCells(htmlWriter, Settings.Category.Id);
            RenderProductTableHeaderRowSearchGroupsCells(htmlWriter);
            RenderProductTableHeaderRowActionCell(htmlWriter);

            if (Settings.CheckBoxAlignment == "Right")
            {
                RenderProductTableHeaderRowCheckBoxCell(htmlWriter);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// The header above the checkbox column holds only a non-breaking space, with the first or
        /// last class depending on which side the checkbox sits.
        /// </summary>
        private void RenderProductTableHeaderRowCheckBoxCell(HtmlTextWriter htmlWriter)
        {
            if (_firstColumn == ColumnType.CheckBox)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, FirstColumnCssClass);
            }
            else if (_lastColumn == ColumnType.CheckBox)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, LastColumnCssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
            htmlWriter.Write("&nbsp;");
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// The product column header carries two sort links, by product name and by vendor,
        /// separated by a slash.
        /// </summary>
        private void RenderProductTableHeaderRowProductCell(HtmlTextWriter htmlWriter)
        {
            if (_firstColumn == ColumnType.Product)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, FirstColumnCssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
            MatrixBase.RenderLink(htmlWriter, string.Empty, "Product", string.Empty, GetSortUrl("Product"), "Sort by Product", string.Empty, false, false);
            htmlWriter.Write("&nbsp;/&nbsp;");
            MatrixBase.RenderLink(htmlWriter, string.Empty, "Company", string.Empty, GetSortUrl("Vendor"), "Sort by Company", string.Empty, false, false);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// One header per display specification type, in DataManager.DisplaySpecificationTypes
        /// order, which RenderProductSpecificationCells also follows. The category and content
        /// lookups run once per column on every render.
        /// </summary>
        private void RenderProductTableHeaderRowSpecificationCells(HtmlTextWriter htmlWriter, int categoryId)
        {
            ContentService contentService = ServiceFactory.CreateService<ContentService>();

            foreach (SpecificationType specificationType in DataManager.DisplaySpecificationTypes)
            {
                CategorySpecificationType categorySpecType = _categoryService.GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(categoryId, specificationType.Id);
                // A non-empty category-specific display name wins over the type's own SpecType
                // name.
                string displayText = categorySpecType != null && !string.IsNullOrEmpty(categorySpecType.DisplayName) ? categorySpecType.DisplayName : specificationType.SpecType;

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);

                // The sort key is the type id appended to SpecificationType, so id 42 gives
                // SpecificationType42.
                MatrixBase.RenderLink(htmlWriter, string.Empty, displayText, string.Empty, GetSortUrl("SpecificationType" + specificationType.Id), "Sort by " + displayText, string.Empty, false, false);

                // A non-blank help link takes precedence; only when it is missing or blank is help
                // HTML looked up.
                ContentParameter helpLink = contentService.GetContentParameterByContentIdParameterType(ContentType.SpecificationType, specificationType.Id, "SpecificationType.HelpLink");

                if (helpLink != null && !string.IsNullOrWhiteSpace(helpLink.ContentParameterValue))
                {
                    MatrixBase.RenderLink(htmlWriter, string.Empty, "Help", "icon help specification_type_help", helpLink.ContentParameterValue, "Help", string.Empty, true, false);
                }
                else
                {
                    ContentParameter helpText = contentService.GetContentParameterByContentIdParameterType(ContentType.SpecificationType, specificationType.Id, "SpecificationType.HelpHTML");

                    if (helpText != null && !string.IsNullOrWhiteSpace(helpText.ContentParameterValue))
                    {
                        // The help anchor and the hidden input holding the help HTML share the
                        // type id in their ids, spec_type_help_42 and spec_type_help_tooltip_42
                        // for id 42; that shared number is the only link between them in the
                        // markup.
                        string toolTipId = "spec_type_help_" + specificationType.Id;
                        MatrixBase.RenderLink(htmlWriter, toolTipId, "Help", "icon help specification_help_header", "#", "Help", string.Empty, false, false);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "spec_type_help_tooltip_" + specificationType.Id);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, helpText.ContentParameterValue);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                        htmlWriter.RenderEndTag();
                    }
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// One sortable header per search group, with the sort key SearchGroup followed by the
        /// group id, in the same order that RenderProductSearchOptionsCells writes the row cells.
        /// </summary>
        private void RenderProductTableHeaderRowSearchGroupsCells(HtmlTextWriter htmlWriter)
        {
            DataManager.OrderedSearchGroupCollection.ToList().ForEach((searchGroup) =>
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);

                MatrixBase.RenderLink(htmlWriter, string.Empty, searchGroup.Name, string.Empty, this.GetSortUrl(string.Format("SearchGroup{0}", searchGroup.Id)), string.Format("Sort by {0}", searchGroup.Name), string.Empty, false, false);

                htmlWriter.RenderEndTag();
            });
        }

        /// <summary>
        /// The action column header is labelled Price and sorts by price; it takes the last class
        /// when the checkbox sits on the left.
        /// </summary>
        private void RenderProductTableHeaderRowActionCell(HtmlTextWriter htmlWriter)
        {
            if (_lastColumn == ColumnType.Action)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, LastColumnCssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
            MatrixBase.RenderLink(htmlWriter, string.Empty, "Price", string.Empty, GetSortUrl("Price"), "Sort by Price", string.Empty, false, false);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds the link a header uses to sort by sortParameter, starting from the current
        /// request URL. Clicking the column already sorted with no order pair yields a descending
        /// link; clicking it when an order pair is present, or clicking another column, yields an
        /// ascending link. When column sorting is disabled an empty string is returned.
        /// </summary>
        private string GetSortUrl(string sortParameter)
        {
            // Each pattern captures the key with its equals sign as group 1 and the value up to
            // the next ampersand as group 2.
            var sortMatcher = new Regex("(" + matrixKeys.SortQueryStringKey + "=)([^&]+)");
            var sortOrderMatcher = new Regex("(" + matrixKeys.SortOrderKey + "=)([^&]+)");

            string urlToProcess = SiteContext.Current.Url;
            string url = string.Empty;
            bool descendOrder = false;

            if (!Settings.DisableColumnBasedMatrixSort)
            {
                // If we already have a sort in this url page
                if (sortMatcher.IsMatch(urlToProcess))
                {
                    // Determine how sort direction should be applied to matches
                    foreach (Group match in sortMatcher.Match(urlToProcess).Groups)
                    {
                        // Groups include the whole match and both captures, so the value group is
                        // the one that can equal the requested column, compared ignoring case.
                        // Example with keys named sort and order: URL ?sort=Price and parameter
                        // price sets descendOrder, and the link ends as ?sort=price&order=desc.
                        if (string.Equals(match.Value, sortParameter, StringComparison.InvariantCultureIgnoreCase))
                        {
                            descendOrder = true;
                        }
                    }

                    // Swaps in the new column value while keeping the key, through the $1
                    // backreference.
                    url = sortMatcher.Replace(SiteContext.Current.Url, "$1" + sortParameter);
                }
                else
                {
                    // No sort yet: the key is appended after ? or & depending on whether a query
                    // string already exists.
                    if (urlToProcess.Contains('?'))
                    {
                        url = urlToProcess + "&" + matrixKeys.SortQueryStringKey + "=" + sortParameter;
                    }
                    else
                    {
                        url = urlToProcess + "?" + matrixKeys.SortQueryStringKey + "=" + sortParameter;
                    }
                }

                // Remove any existing sort order
                if (sortOrderMatcher.IsMatch(url))
                {
                    // Removing the order pair may leave a trailing ampersand, which is trimmed.
                    // Any existing order also cancels the descending flag, so a descending sort
                    // toggles back to ascending. Example: ?sort=Price&order=desc clicked on Price
                    // becomes ?sort=Price.
                    url = sortOrderMatcher.Replace(url, string.Empty);
                    if (url.EndsWith("&", StringComparison.InvariantCultureIgnoreCase))
                    {
                        url = url.Remove(url.Length - 1, 1);
                    }

                    descendOrder = false;
                }

                if (descendOrder)
                {
                    // Descending is appended with &, which holds here because by this point the
                    // URL always contains the sort key in a query string.
                    url = url + "&" + matrixKeys.SortOrderKey + "=desc";
                }
            }

            return url;
        }

        /// <summary>
        /// Writes one product row. Position, analytics and the MatrixAction are prepared first,
        /// because the checkbox and action cells read parameters.MatrixAction and the compare link
        /// reads its ProductWebsiteUrl.
        /// </summary>
        private void RenderProductRow(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            Product product = parameters.ProductModel.Product;
            // Position is absolute across pages: with StartIndex 21 the first row, RowIndex 1, is
            // position 21.
            parameters.MatrixPosition = Settings.StartIndex + parameters.RowIndex - 1;

            // Featured and Premium products inside the capped block go to the featured analytics
            // lists with their absolute position; every other product is recorded with its row
            // index on the page instead.
            if ((product.Rank == (int)Rank.Featured || product.Rank == (int)Rank.Premium)
                && !parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured)
            {
                WebAnalytics.Products.Add(product);
                WebAnalytics.Vendors.Add(product.Id, parameters.ProductModel.Manufacturer);
                WebAnalytics.MatrixPosition.Add(product.Id, parameters.MatrixPosition);
            }
            else
            {
                WebAnalytics.NonFeaturedProductMatrixPosition.Add(product.Id, parameters.RowIndex);
            }

            // Include all mached products into there own list.
            ProductMatrixPosition.Add(product.Id, parameters.MatrixPosition);

            var matrixAction = new MatrixAction();
            // Action parameters are filled before product actions, which are then computed into
            // the same MatrixAction.
            parameters.ProductModel.PopulateActionParameters(matrixAction, DataManager.GetParameterManager());
            parameters.MatrixAction = matrixAction;
            parameters.ProductModel.PopulateProductActions(parameters.MatrixAction, parameters.MatrixSettings, parameters.DataManager);

            if (Settings.DirectClickThrough)
            {
                // The website URL is looked up with the product's own manufacturer id, not the
                // parent vendor shown in the row.
                matrixAction.ProductWebsiteUrl = DataManager.GetProductWebsiteUrl(product.Id, parameters.ProductModel.Manufacturer.Id);
            }


            // The row class uses the same 1-based index as the stripe rule in
            // GetProductRowCssClass.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, GetProductRowCssClass(parameters.ProductModel, parameters.RowIndex));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            if (Settings.CheckBoxAlignment == "Left")
            {
                RenderProductCheckBoxCell(htmlWriter, parameters);
            }

            RenderProductCell(htmlWriter, parameters);
            RenderProductSpecificationCells(htmlWriter, parameters, isCompressedProduct: false);
            RenderProductSearchOptionsCells(htmlWriter, parameters);
            RenderProductActionCell(htmlWriter, parameters);

            if (Settings.CheckBoxAlignment == "Right")
            {
                RenderProductCheckBoxCell(htmlWriter, parameters);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Picks the first class only when the product column is leftmost, then defers to the
        /// static overload.
        /// </summary>
        private void RenderProductCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            string cssClass = string.Empty;

            if (_firstColumn == ColumnType.Product)
            {
                cssClass = FirstColumnCssClass;
            }

            RenderProductCell(htmlWriter, parameters, cssClass);
        }

        /// <summary>
        /// Static so it can be reused with an explicit class. The cell stacks the product name link
        /// inside an H5, the vendor name, ratings, an optional citations count, the more-versions
        /// link and related content.
        /// </summary>
        public static void RenderProductCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string cssClass)
        {
            if (!string.IsNullOrEmpty(cssClass))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
            string url = UrlBuilder.GetProductDetailPageUrl(
                category: parameters.MatrixSettings.Category,
                productId: parameters.ProductModel.Product.Id,
                articleTypeId: null,
                matrixPosition: parameters.MatrixPosition,
                searchOptionIds: parameters.SearchOptionIds,
                vendorGroupPosition: parameters.VendorGroupPosition,
                featuredItemRenderedOutsideFeaturedBlock: parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured,
                matrixVendorPosition: parameters.MatrixVendorPosition,
                searchText: parameters.MatrixSettings.SearchText);
            // The detail URL carries category, matrix position, search options, vendor positions
            // and search text, and is then passed through GetFeaturedProductUrl.
            url = GetFeaturedProductUrl(parameters, url);

            var productService = ServiceFactory.CreateService<ProductService>();
            string titleContent = productService.GetProductSeoTagContent(parameters.ProductModel.Product.Id, parameters.MatrixSettings.Category.Id);

            // The SEO tag content is HTML-decoded before use as the link title.
            MatrixBase.RenderLink(htmlWriter, string.Empty, parameters.ProductModel.Product.Name, string.Empty, url, HttpUtility.HtmlDecode(titleContent), string.Empty, false, false);
            htmlWriter.RenderEndTag();
            // The vendor name is written raw, without HTML encoding.
            htmlWriter.Write(parameters.Manufacturer.Name);
            RenderRatingCell(htmlWriter, parameters);

            var citationsColumnParameter = parameters.MatrixSettings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CitationsAvailable);

            // Citations appear only when the category has a CitationsAvailable parameter whose
            // value is exactly True, compared case-sensitively.
            if (citationsColumnParameter != null && citationsColumnParameter.ParameterValue == "True")
            {
                RenderCitationsCountCell(htmlWriter, parameters);
            }

            RenderMoreVersions(htmlWriter, parameters);
            RenderRelatedContentCell(htmlWriter, parameters);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Chooses the first or last class by checkbox side and defers to the static overload.
        /// </summary>
        private void RenderProductCheckBoxCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            string cssClass = string.Empty;

            if (_firstColumn == ColumnType.CheckBox)
            {
                cssClass = FirstColumnCssClass;
            }
            else if (_lastColumn == ColumnType.CheckBox)
            {
                cssClass = LastColumnCssClass;
            }

            RenderProductCheckBoxCell(htmlWriter, parameters, cssClass);
        }

        /// <summary>
        /// The cell and its productActions div are always written, so the column stays in place
        /// even when ShowCheckBoxes is off and the div is empty.
        /// </summary>
        public static void RenderProductCheckBoxCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string cssClass)
        {
            if (!string.IsNullOrEmpty(cssClass))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productActions");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (parameters.MatrixSettings.ShowCheckBoxes)
            {
                MatrixAction matrixAction = parameters.MatrixAction;

                // The checkbox is styled active only when leads are on, no disabling flag is set
                // and at least one action survives FilterActions; otherwise it gets actionDisabled
                // but is still rendered.
                if (matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled && !matrixAction.AllActionsDisabled && !matrixAction.AllActionsDisabledForProduct
                    && MatrixBase.FilterActions(parameters, parameters.ProductModel.ProductActions).Any())
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action actionDisabled");
                }

                // The checkbox value is the product id written with invariant culture.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, parameters.ProductModel.Product.Id.ToString(CultureInfo.InvariantCulture));
                htmlWriter.AddAttribute("featuredProduct", DisplayedAsFearuredProduct(parameters).ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();

                RenderCompareLink(htmlWriter, parameters.MatrixAction, parameters.MatrixSettings);
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// One cell per display specification type, even when the product lacks that specification,
        /// so cells line up with the headers; the first specification with a matching type id is
        /// used.
        /// </summary>
        public static void RenderProductSpecificationCells(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, bool isCompressedProduct)
        {
            foreach (var specificationType in parameters.DataManager.DisplaySpecificationTypes)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                Specification specification = parameters.ProductModel.SpecificationList.FirstOrDefault(s => s.SpecificationTypeId == specificationType.Id);
                RenderSpecification(htmlWriter, specification, parameters, isCompressedProduct);

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// One cell per search group in header order. The product's options in that group are
        /// joined with spaced commas; a product with no entry, or no options in that group, gets
        /// the blank text.
        /// </summary>
        public static void RenderProductSearchOptionsCells(HtmlTextWriter htmlTextWriter, MatrixRenderingParameter parameters)
        {
            parameters.DataManager.OrderedSearchGroupCollection.ToList().ForEach((searchGroup) =>
                {
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                    var searchOptions = new List<SearchOption>();

                    if (parameters.DataManager.ProductSearchOptionsList.ContainsKey(parameters.ProductModel.Product.Id))
                    {
                        searchOptions = parameters.DataManager.ProductSearchOptionsList[parameters.ProductModel.Product.Id].Where(so => so.SearchGroupId == searchGroup.Id).ToList();
                    }

                    htmlTextWriter.Write(searchOptions.Any() ?
                        StringHelper.GetSpacedCommaSeparatedString(searchOptions.Select(so => so.Name)) :
                        parameters.MatrixSettings.BlankSpecificationText);

                    htmlTextWriter.RenderEndTag();
                });
        }

        /// <summary>
        /// Marks the action cell last only when the checkbox is on the left, and passes the
        /// instance click-through tracking builder to the static overload.
        /// </summary>
        private void RenderProductActionCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            string cssClass = string.Empty;

            if (_lastColumn == ColumnType.Action)
            {
                cssClass = LastColumnCssClass;
            }

            RenderProductActionCell(htmlWriter, parameters, cssClass, this.ClickThroughTrackingBuilder);
        }

        /// <summary>
        /// Static overload; the action links themselves come from MatrixBase.RenderActions.
        /// </summary>
        public static void RenderProductActionCell(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string cssClass, ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            if (!string.IsNullOrEmpty(cssClass))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, LastColumnCssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            MatrixBase.RenderActions(htmlWriter, parameters, clickThroughTrackingBuilder);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the expandable compression-group block for one parent product. Groups are
        /// fetched for the parent id alone and the current user's location; nothing is written when
        /// the parent has no entry or none of its groups shows in the matrix. Otherwise one wrapper
        /// is opened, each visible group is rendered with its child product ids, and the wrapper is
        /// closed.
        /// </summary>
        internal static void RenderCompressionGroups(
            int parentProductId,
            int matrixType,
            int categoryId,
            int moduleInstanceId,
            HtmlTextWriter htmlWriter)
        {
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            var productCompressionGroupInformationDictionary =
                productService.GetProductCompressionGroupsForCategory(parentProductId.ToString(CultureInfo.InvariantCulture), categoryId, SiteContext.Current.CurrentUser.Location);
            // Starts at 0 and is shared by reference across groups, so striping runs on from one
            // group into the next.
            int rowIndex = 0;
            if (productCompressionGroupInformationDictionary.ContainsKey(parentProductId))
            {
                var productCompressionGroupInformationCollection = productCompressionGroupInformationDictionary[parentProductId];

                if (productCompressionGroupInformationCollection.Any(c => c.CompressionGroup.ShowInMatrix))
                {
                    RenderCompressionGroupsStartingTags(htmlWriter);
                    foreach (var productCompressionGroupInformation in productCompressionGroupInformationCollection)
                    {
                        if (productCompressionGroupInformation.CompressionGroup.ShowInMatrix)
                        {
                            // Child ids are fetched per visible group and passed on as a
                            // comma-separated string.
                            string childProductIds = productService.GetChildProductsForCompressionGroupCategory(parentProductId, productCompressionGroupInformation.CompressionGroup.Id, categoryId, SiteContext.Current.CurrentUser.Location).GetCommaSeparatedString(cp => cp.Id);

                            RenderCompressionGroup(
                                productCompressionGroupInformation,
                                htmlWriter,
                                parentProductId,
                                categoryId,
                                moduleInstanceId,
                                matrixType,
                                ref rowIndex,
                                childProductIds);
                        }
                    }
                    RenderCompressionGroupsEndingTags(htmlWriter);
                }
            }
        }

        /// <summary>
        /// Opens a full-width row, its cell, an arrow marker div that is closed here, and an inner
        /// table; the table, cell and row stay open until RenderCompressionGroupsEndingTags.
        /// </summary>
        internal static void RenderCompressionGroupsStartingTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRow compressionRow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compressionRowtd");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "20");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "arrow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteEncodedText("arrow");
            htmlWriter.RenderEndTag();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compressionTable");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);
        }

        /// <summary>
        /// Closes exactly the three tags left open by RenderCompressionGroupsStartingTags, so the
        /// two must be called in pairs.
        /// </summary>
        internal static void RenderCompressionGroupsEndingTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Opens a group row and its title cell, striped like product rows: odd index plain, even
        /// index alternate; the cell spans 8 columns.
        /// </summary>
        internal static void RenderCompressionGroupStartingTags(HtmlTextWriter htmlWriter, int rowIndex)
        {
            string cssClass = rowIndex % 2 != 0 ? "compressedProductRow" : "compressedProductRow alternate";
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "8");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
        }

        /// <summary>
        /// Closes the title cell and group row opened by RenderCompressionGroupStartingTags.
        /// </summary>
        internal static void RenderCompressionGroupEndingTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes one group. The row index is incremented before use, so the first group in a block
        /// gets 1. The title and the products HTML are both written inside the same title cell
        /// before it is closed.
        /// </summary>
        internal static void RenderCompressionGroup(
            ProductCompressionGroupInformation compressionGroupInformation,
            HtmlTextWriter htmlWriter,
            int productId,
            int categoryId,
            int moduleInstanceId,
            int matrixType,
            ref int rowIndex,
            string childProductIds)
        {
            RenderCompressionGroupStartingTags(htmlWriter, ++rowIndex);
            RenderCompressionGroupTitle(htmlWriter, compressionGroupInformation);
            RenderCompressionProducts(
                htmlWriter,
                categoryId,
                productId,
                compressionGroupInformation.CompressionGroup.Id,
                moduleInstanceId,
                matrixType,
                childProductIds,
                ref rowIndex);
            RenderCompressionGroupEndingTags(htmlWriter);
        }

        /// <summary>
        /// The title is HTML-encoded; with ShowProductCount on, the count follows in parentheses,
        /// so a title of Sizes with 4 products gives Sizes (4).
        /// </summary>
        internal static void RenderCompressionGroupTitle(HtmlTextWriter htmlTextWriter, ProductCompressionGroupInformation compressionGroupInformation)
        {
            htmlTextWriter.WriteEncodedText(compressionGroupInformation.CompressionGroup.GroupTitle);
            if (compressionGroupInformation.CompressionGroup.ShowProductCount)
            {
                htmlTextWriter.Write(" ({0})", compressionGroupInformation.ProductCount.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Delegates product HTML to CompressedProductRenderer starting at the current row index,
        /// then takes back the renderer's RowIndex so the caller's counter continues from there for
        /// the next group.
        /// </summary>
        internal static void RenderCompressionProducts(
            HtmlTextWriter htmlTextWriter,
            int categoryId,
            int productId,
            int groupId,
            int moduleInstanceId,
            int matrixType,
            string childProductIds,
            ref int rowIndex)
        {
            var renderer =
                new CompressedProductRenderer(categoryId, productId, groupId, moduleInstanceId, matrixType, childProductIds, rowIndex);

            htmlTextWriter.Write(renderer.RetrieveHtml());
            rowIndex = renderer.RowIndex;
        }

        /// <summary>
        /// Writes the rating block only when DisplayRatings is on: a link to reviews wrapping a
        /// score div and, when there are ratings, a count, then a separate write-a-review link
        /// whose text and class switch to the first-review variants when the product has no
        /// ratings.
        /// </summary>
        internal static void RenderRatingCell(HtmlTextWriter htmlTextWriter, MatrixRenderingParameter parameters)
        {
            var action = parameters.MatrixSettings.CustomWriteAReview;
            var cssClass = WriteAReviewCssClass;
            string rel = string.Empty;
            ProductService productService = ServiceFactory.CreateService<ProductService>();

            if (parameters.MatrixSettings.DisplayRatings)
            {
                Product product = parameters.ProductModel.Product;
                var contentRating = parameters.DataManager.GetProductContentRating(product.Id);

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // A missing rating is replaced by a new ContentRating so the fields below can be
                // read.
                if (contentRating == null)
                {
                    contentRating = new ContentRating();
                }

                // With ratings the outer link points to the review list section of the detail
                // page; without, to the review type list with the product's manufacturer id, or a
                // null vendor id when no manufacturer is found.
                if (contentRating.RatingCount > 0)
                {
                    rel = UrlBuilder.GetProductDetailPageUrl(product.Id, new System.Collections.Specialized.StringDictionary()) + "#reviewListModule";
                }
                else
                {
                    Vendor manufacturer = productService.GetManufacturer(product.Id);
                    int? vendorId = null;
                    if(manufacturer != null)
                        vendorId = manufacturer.Id;

                    rel = UrlBuilder.GetReviewTypeListUrl(product.Id, vendorId);
                }

                // The title switches on Rating, while the count and first-review choices below
                // switch on RatingCount.
                string title = contentRating.Rating == 0 ? parameters.MatrixSettings.CustomWriteAReview : "Read a Review";
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, rel);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                // The score is written with invariant culture as a custom attribute on the rating
                // div.
                htmlTextWriter.AddAttribute("ratingScore", contentRating.Rating.ToString(CultureInfo.InvariantCulture));
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.RenderEndTag();

                if (contentRating.RatingCount == 0)
                {
                    action = parameters.MatrixSettings.CustomBeTheFirstToWriteAReview;
                    cssClass = FirstReviewCssClass;
                }
                else
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.Write("(" + contentRating.RatingCount + ")");
                    htmlTextWriter.RenderEndTag();
                }

                // Closes the outer review link; the rating module div stays open until the end.
                htmlTextWriter.RenderEndTag();

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // This link uses the parent vendor id from the parameters, whereas the outer
                // link's fallback looks up the manufacturer itself.
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl(product.Id, parameters.Manufacturer.Id));
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, action);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.Write(action);
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();

                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes a citations link into the product cell, fetching citations per product at render
        /// time. With citations the link goes to the detail page's citations section and shows the
        /// count, shortened above 1000: 12 shows (12), 1500 shows (&gt;1k). With none it has no
        /// href or count, only the no-citations class and the title Citations.
        /// </summary>
        internal static void RenderCitationsCountCell(HtmlTextWriter htmlTextWriter, MatrixRenderingParameter parameters)
        {
            string icon = string.Empty;

            CitationService citationService = ServiceFactory.CreateService<CitationService>();
            Product product = parameters.ProductModel.Product;
            CitationCollection citations = citationService.GetCitationsByProductId(product.Id);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationsCountCell");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (citations.Any())
            {
                icon = citations.Count > 1000 ? "(>1k)" : "(" + citations.Count + ")";
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetProductDetailPageUrl(product.Id, new System.Collections.Specialized.StringDictionary() { { "transferto", "citations" } }));
            }

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, citations.Any() ? HaveCitationsCssClass : NoCitationsCssClass);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, ("Citations " + icon).Trim());
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(icon);
            htmlTextWriter.RenderEndTag();

            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Column kinds used to decide which header and row cells take the first and last classes;
        /// PopulateFirstAndLastColumnTypes assigns CheckBox, Product or Action.
        /// </summary>
        private enum ColumnType
        {
            None,
            CheckBox,
            Product,
            RelatedContent,
            Specification,
            Action
        }
    }
}
