/*
 * Renders a product matrix as stacked HTML div rows through an HtmlTextWriter, one row per product
 * that the data manager returns. Render walks the products and writes the one-time "other
 * products" and featured separators. For each product it then builds a MatrixRenderingParameter
 * and passes it to RenderProduct, which records analytics positions. The static RenderProduct
 * fills in the actions, product URL and image flag, then chooses between the new flat markup and
 * the older category markup. Both row renderers share the static helpers for image, title,
 * specifications, ratings, citations, checkbox and compare links, and the same parameter object
 * carries state between them, so each field RenderProduct sets must be filled before a helper
 * reads it. Compression-group rows are rendered separately by static methods that query the
 * product service for a parent product.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.UI;
using vp = MelraDex.Web.UI.HtmlImageHelper;
using ObmeMex.Modules.Articles;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Lays out each product as a vertically stacked div row on top of the data manager, settings
    /// and keys held by MatrixBase.
    /// </summary>
    class VerticalMatrix : MatrixBase
    {
        /// <summary>
        /// Adds no state of its own; all three arguments go to MatrixBase, where Render reads them
        /// back as DataManager and Settings.
        /// </summary>
        public VerticalMatrix(DataManager dataManager, MatrixSettings matrixSettings, MatrixKeys matrixKeys)
            : base(dataManager, matrixSettings, matrixKeys)
        {

        }

        /// <summary>
        /// Algorithm to calculate the style of the <seealso cref="ProductModel"/> row.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>The css class as a single string.</returns>
        private static string GetProductRowCssClass(MatrixRenderingParameter parameters)
        {
            // Render starts row indices at 1, so odd rows get the plain classes and even rows add
            // "alternate"; for example row 2 without an image gives "productRow module alternate
            // noImage".
            var stringBuilder = new StringBuilder();

            if (parameters.RowIndex % 2 != 0)
            {
                if (parameters.DisplayImage)
                {
                    stringBuilder.Append("productRow module");
                }
                else
                {
                    stringBuilder.Append("productRow module noImage");
                }
            }
            else if (parameters.DisplayImage)
            {
                stringBuilder.Append("productRow module alternate");
            }
            else
            {
                stringBuilder.Append("productRow module alternate noImage");
            }

            // With a product present, "esFeatured" and a lowercased rank name are appended: a
            // featured product outside the capped set on row 1 with an image yields "productRow
            // module esFeatured standard".
            if (parameters.ProductModel != null)
            {
                if (parameters.ProductModel.IsFeaturedProduct)
                {
                    stringBuilder.Append(" " + "esFeatured");
                }

                // Capped featured products will be given the rank of "standard"
                if (parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured)
                {
                    stringBuilder.Append(" " + Rank.standard.ToString().ToLowerInvariant());
                }
                else
                {
                    // The integer rank is cast to Rank, so the suffix is the matching enum name
                    // such as "featured" or "elitefeatured"; a value with no named member prints
                    // as its number.
                    stringBuilder.Append(" " + ((Rank)parameters.ProductModel.Product.Rank).ToString().ToLowerInvariant());
                }

            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Follows the same alternation, image, featured and rank rules as GetProductRowCssClass
        /// with a "vendorRow" prefix; only the flat new-markup renderer uses it, for its outer div.
        /// </summary>
        private static string GetVendortRowCssClass(MatrixRenderingParameter parameters)
        {
            var stringBuilder = new StringBuilder();

            if (parameters.RowIndex % 2 != 0)
            {
                if (parameters.DisplayImage)
                {
                    stringBuilder.Append("vendorRow module");
                }
                else
                {
                    stringBuilder.Append("vendorRow module noImage");
                }
            }
            else if (parameters.DisplayImage)
            {
                stringBuilder.Append("vendorRow module alternate");
            }
            else
            {
                stringBuilder.Append("vendorRow module alternate noImage");
            }

            if (parameters.ProductModel != null)
            {
                if (parameters.ProductModel.IsFeaturedProduct)
                {
                    stringBuilder.Append(" " + "esFeatured");
                }

                // Capped featured products will be given the rank of "standard"
                if (parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured)
                {
                    stringBuilder.Append(" " + Rank.standard.ToString().ToLowerInvariant());
                }
                else
                {
                    stringBuilder.Append(" " + ((Rank)parameters.ProductModel.Product.Rank).ToString().ToLowerInvariant());
                }

            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Renders the more versions link if the product has more versions.
        /// </summary>
        /// <param name="htmlWriter"></param>
        /// <param name="parameters"></param>
        private static void RenderMoreVersionsLink(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            //Get all the compression groups that exist for this matrix.
            ProductCompressionGroupInformationCollection prodCompGrps = 
                parameters.DataManager.GetProductCompressionGroups(parameters.ProductModel.Product.Id);

            //check if this matrix has compressed groups
            if (prodCompGrps != null && prodCompGrps.Any(x => x.CompressionGroup != null && x.CompressionGroup.ShowInMatrix))
            {
                //unique id to locate a matrix and then display more versions
                string id = string.Format(CultureInfo.CurrentCulture, "{0}_{1}_{2}_{3}_{4}_{5}_{6}",
                    parameters.MatrixSettings.Category.Id,
                    parameters.ProductModel.Product.Id, parameters.RowIndex, parameters.ModuleInstanceId, (int)MatrixTypes.ProductCompression,
                    parameters.SearchOptionIds, parameters.MatrixSettings.SearchText);

                // The id built above joins category, product, row, module instance, the
                // compression matrix type, the search option ids and the search text with
                // underscores, so category 5, product 42, row 3 and module 7 begin "5_42_3_7_"; a
                // null search text leaves the last segment empty. The href is the AJAX URL, which
                // depends on the search text and the elastic search flag.
                string url = UrlBuilder.GetAjaxUrlToRetrieveCompressedGroupsHtml(parameters.MatrixSettings.SearchText, parameters.MatrixSettings.EnableElasticSearch);

                // Attributes queue up on the writer and attach to the next RenderBeginTag, so all
                // four must be added before the anchor opens.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expandMore");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                // Blank or whitespace text leaves the anchor empty; non-blank text is HTML-encoded
                // before it is written.
                if (!string.IsNullOrWhiteSpace(parameters.MatrixSettings.ShowMoreVersionsText))
                {
                    htmlWriter.WriteEncodedText(parameters.MatrixSettings.ShowMoreVersionsText);
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes a span holding four non-breaking spaces and the count in parentheses, so 12 gives
        /// "&amp;nbsp;&amp;nbsp;&amp;nbsp;&amp;nbsp;(12)"; a null count concatenates as empty text
        /// and gives "()".
        /// </summary>
        private static void RenderModelCount(HtmlTextWriter htmlWriter, int? count)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

            htmlWriter.Write("&nbsp;");
            htmlWriter.Write("&nbsp;");
            htmlWriter.Write("&nbsp;");
            htmlWriter.Write("&nbsp;");

            htmlWriter.Write("(" + (count) + ")");

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Draws the product rows in the order DataManager.GetProducts returns them. Products
        /// without a manufacturer are skipped and do not advance rowIndex, so odd/even alternation
        /// and matrix positions count only the rows actually written.
        /// </summary>
        internal override void Render(HtmlTextWriter htmlWriter)
        {
            // Starting at 1 makes the position StartIndex + RowIndex - 1 in RenderProduct equal
            // StartIndex for the first row.
            int rowIndex = 1;
            // Each header flag is cleared after its first use, so each header appears at most once
            // per render, just before the first product that matches it.
            bool showAdditionalProductsHeader = true;
            bool showFeaturedProductsHeader = true;
            ProductModelCollection products = DataManager.GetProducts();

            // The page number is copied into WebAnalytics before any row adds its analytics
            // entries.
            WebAnalytics.CurrentMatrixPageNumber = Settings.CurrentMatrixPageNumber;

            foreach (ProductModel productModel in products)
            {
                if (productModel.Manufacturer != null)
                {
                    // The block goes before the first additional product and holds a rule and an
                    // h2 built from the category name, e.g. "Other Pumps Products"; the name is
                    // written without encoding.
                    if (showAdditionalProductsHeader && productModel.IsAdditionalProduct)
                    {

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "otherProducts");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);


                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Hr);
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
                        htmlWriter.Write("Other " + Settings.Category.Name + " Products");
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderEndTag();

                        showAdditionalProductsHeader = false;
                    }

                    // The separator also needs non-blank FeaturedProductsHeaderText; with blank
                    // text nothing is written and the flag stays set, so later featured products
                    // repeat the check with the same outcome.
                    if (showFeaturedProductsHeader && productModel.IsFeaturedProduct && !string.IsNullOrWhiteSpace(Settings.FeaturedProductsHeaderText))
                    {
                        RenderFeaturedSeparator(htmlWriter, Settings.LoadNewMatrixMarkup , Settings.Category.IsSearchCategory );
                        
                        showFeaturedProductsHeader = false;
                    }

                    // The vendor shown for the row is whatever DataManager.GetParentVendor returns
                    // for the product's manufacturer, and that vendor is what titles, images,
                    // specifications and analytics use as Manufacturer.
                    Vendor manufacturer = DataManager.GetParentVendor(productModel.Manufacturer);

                    // A fresh parameter object is built for each row; RenderProduct later adds
                    // MatrixPosition, MatrixAction, ProductUrl and DisplayImage to it.
                    MatrixRenderingParameter parameters = new MatrixRenderingParameter();


                    parameters.ProductModel = productModel;
                    parameters.Manufacturer = manufacturer;
                    parameters.RowIndex = rowIndex;
                    parameters.MatrixSettings = Settings;
                    parameters.DataManager = DataManager;
                    parameters.SearchOptionIds = SearchOptionIds;
                    parameters.ModuleInstanceId = ModuleInstanceId;


                    // The instance overload records analytics first and then forwards to the
                    // static overload that writes the markup.
                    RenderProduct(htmlWriter, parameters);

                    rowIndex++;
                }
            }

        }


        /// <summary>
        /// Adds "esFeatured" to the bar class only for new markup outside search categories, the
        /// same condition RenderProduct uses to pick the flat renderer. The header text goes out
        /// through Write, without HTML encoding.
        /// </summary>
        private void RenderFeaturedSeparator(HtmlTextWriter htmlWriter, bool loadNewMatrixMarkup, bool isSearchCategory)
        {
            if (loadNewMatrixMarkup && !isSearchCategory)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredProductBar esFeatured");
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredProductBar");
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
            htmlWriter.Write(Settings.FeaturedProductsHeaderText);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Static entry for rendering a parent product's compression groups without a matrix
        /// instance: it creates its own ProductService and reads the current user's location from
        /// SiteContext. The service result is a dictionary keyed by product id. If the parent id is
        /// absent, or none of its groups has ShowInMatrix set, nothing is written, not even the
        /// wrapper div.
        /// </summary>
        internal static void RenderCompressionGroups(int parentProductId, int rowIndex, int matrixType, int categoryId,
            int moduleInstanceId, string searchOptionIds, HtmlTextWriter htmlWriter)
        {
            //Call another stored procedure which gets all compressed entities for the parent product
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            GeoLocation siteLocationId = SiteContext.Current.CurrentUser.Location;

            Dictionary<int, ProductCompressionGroupInformationCollection> compressionGroupInfoCollection = productService.GetProductCompressionGroupsForCategory(
                parentProductId.ToString(CultureInfo.InvariantCulture), categoryId, siteLocationId);

            if (compressionGroupInfoCollection.ContainsKey(parentProductId))
            {
                // Groups are written in collection order and only those flagged ShowInMatrix; the
                // Any check beforehand keeps an empty compGroups wrapper from being written.
                ProductCompressionGroupInformationCollection compressionGrps = compressionGroupInfoCollection[parentProductId];
                if (compressionGrps.Any(c => c.CompressionGroup.ShowInMatrix))
                {
                    RenderCompressionGroupsStartTags(htmlWriter);
                    foreach (ProductCompressionGroupInformation compressionGroupInfo in compressionGrps)
                    {
                        if (compressionGroupInfo.CompressionGroup.ShowInMatrix)
                        {
                            RenderCompressionGroup(compressionGroupInfo, htmlWriter, parentProductId, categoryId, moduleInstanceId, matrixType, rowIndex, searchOptionIds);
                        }
                    }
                    RenderCompressionGroupsEndTags(htmlWriter);
                }
            }
        }

        /// <summary>
        /// Opens the compGroups wrapper div; RenderCompressionGroupsEndTags closes it by ending
        /// whichever tag is most recently open, so the two must stay paired around the group rows.
        /// </summary>
        internal static void RenderCompressionGroupsStartTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "compGroups");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        internal static void RenderCompressionGroupsEndTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag();  // Ends the div
        }

        /// <summary>
        /// Every group row reuses the parent's rowIndex, so all groups under one product share its
        /// odd/even styling: rowIndex 3 gives "productRow module" and rowIndex 4 gives "productRow
        /// module alternate". No image, featured or rank classes are added here.
        /// </summary>
        internal static void RenderCompressionGroupStartTags(HtmlTextWriter htmlWriter, int rowIndex)
        {
            var productRowClass = string.Empty;
            if (rowIndex % 2 != 0)
            {
                productRowClass = "productRow module";
            }
            else
            {
                productRowClass = "productRow module alternate";
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, productRowClass);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        internal static void RenderCompressionGroupEndTags(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag();  // Ends of the product row div
        }

        /// <summary>
        /// Wraps one group link in its own product row div; the start and end helpers must stay
        /// paired so that the end tag closes this row and not the compGroups wrapper.
        /// </summary>
        internal static void RenderCompressionGroup(ProductCompressionGroupInformation compressionGroupInfo, HtmlTextWriter htmlWriter, int productId,
            int categoryId, int moduleInstanceId, int matrixType, int rowIndex, string searchOptionIds)
        {
            // Here the product row div is created.
            RenderCompressionGroupStartTags(htmlWriter, rowIndex);

            RenderCompressionGroupLink(productId, categoryId, moduleInstanceId, searchOptionIds, compressionGroupInfo, htmlWriter, matrixType, string.Empty);

            // This ends the product row div, which was started in the RenderCompressionGroupStartTags method.
            RenderCompressionGroupEndTags(htmlWriter);
        }

        /// <summary>
        /// Records the row's analytics and position, then forwards to the static overload with this
        /// matrix's click-through tracking builder.
        /// </summary>
        private void RenderProduct(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            Product product = parameters.ProductModel.Product;
            // MatrixPosition is the absolute position across pages: StartIndex 21 and RowIndex 3
            // give 23.
            parameters.MatrixPosition = parameters.MatrixSettings.StartIndex + parameters.RowIndex - 1;

            // Featured and elite featured products inside the capped set go to the featured
            // analytics lists, keyed by product id with the absolute position. Capped-out featured
            // products and every other rank go to NonFeaturedProductMatrixPosition with the
            // page-relative RowIndex instead.
            if (product.Rank == (int)Rank.featured || product.Rank == (int)Rank.elitefeatured)
            {
                if (!parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured)
                {
                    WebAnalytics.Products.Add(product);
                    WebAnalytics.Vendors.Add(product.Id, parameters.Manufacturer);
                    WebAnalytics.MatrixPosition.Add(product.Id, parameters.MatrixPosition);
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

            // Every rendered product is added here by id with its absolute position, whatever its
            // rank.
            ProductMatrixPosition.Add(product.Id, parameters.MatrixPosition);
            RenderProduct(htmlWriter, parameters, ClickThroughTrackingBuilder);

        }

        /// <summary>
        /// Fills the per-row fields that the renderers read later, then picks a layout.
        /// MatrixAction must be set before RenderProductCheckBox runs, ProductUrl before the image
        /// and Read More links, and DisplayImage before the row CSS class is built, so these
        /// assignments have to come before the render calls.
        /// </summary>
        public static void RenderProduct(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            Product product = parameters.ProductModel.Product;

            MatrixAction matrixAction = new MatrixAction();
            // The action is filled from the parameter manager settings first, and then the
            // product's actions for this matrix are added to it.
            parameters.ProductModel.PopulateActionParameters(matrixAction,
                                                                parameters.DataManager.GetParameterManager());
            parameters.MatrixAction = matrixAction;

            parameters.ProductModel.PopulateProductActions(matrixAction, parameters.MatrixSettings, parameters.DataManager);

            // ProductWebsiteUrl is fetched only for direct click-through matrices;
            // RenderCompareLink reads it only under the same setting and treats an empty value as
            // absent.
            if (parameters.MatrixSettings.DirectClickThrough)
            {
                matrixAction.ProductWebsiteUrl = parameters.DataManager.GetProductWebsiteUrl(product.Id, parameters.Manufacturer.Id);
            }

            // The detail URL carries the matrix position, search options, vendor group position,
            // capped-featured flag, vendor position and search text; Render in this class sets
            // neither VendorGroupPosition nor MatrixVendorPosition, so they keep whatever the
            // parameter object holds.
            parameters.ProductUrl = UrlBuilder.GetProductDetailPageUrl(parameters.MatrixSettings.Category, product.Id, null, parameters.MatrixPosition,
                                                                        parameters.SearchOptionIds, parameters.VendorGroupPosition, 
                                                                        parameters.ProductModel.IsFeaturedProductOutsideCappedFeatured, parameters.MatrixVendorPosition,
                                                                        parameters.MatrixSettings.SearchText);

            parameters.DisplayImage = DisplayProductImage(product, parameters.Manufacturer, parameters.MatrixSettings);

            // The flat renderer is used only when LoadNewMatrixMarkup is on and the category is
            // not a search category; search categories with new markup go through
            // RenderCategoryProduct, which adds its own new-markup wrappers.
            if (parameters.MatrixSettings.LoadNewMatrixMarkup && !parameters.MatrixSettings.Category.IsSearchCategory)
            {
                RenderFlatCategoryProductWithNewMarkup(htmlWriter, parameters, clickThroughTrackingBuilder);
            }
            else
            {
                RenderCategoryProduct(htmlWriter, parameters, clickThroughTrackingBuilder);
            }

        }

        /// <summary>
        /// Will Render the flat category product with the new Markup.
        /// </summary>
        /// <param name="htmlWriter">Html Writer</param>
        /// <param name="parameters">parameters.</param>
        /// <param name="clickThroughTrackingBuilder">Click Through Tracking Builder</param>
        public static void RenderFlatCategoryProductWithNewMarkup(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters,
            ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            // The outer div carries the alternation, image, featured and rank classes from
            // GetVendortRowCssClass; the inner div gets only the fixed "productRow" class.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, GetVendortRowCssClass(parameters));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // CheckBoxAlignment is compared case-sensitively with "Left" here and "Right" below;
            // any other value writes no compare checkbox. In this layout both calls pass the
            // "compareAction no-display" wrapper and the "Compare Product" text.
            if (parameters.MatrixSettings.CheckBoxAlignment == "Left")
            {
                RenderProductCheckBox(htmlWriter, parameters, "compareAction no-display", "Compare Product");
            }

            // Nesting is product-review-container, then title-productSpec, then the imageRelated
            // and product divs; each RenderEndTag closes the most recently opened div, so begin
            // and end calls must stay balanced.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product-review-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title-productSpec");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageRelated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderImage(htmlWriter, parameters);
            RenderRelatedContent(htmlWriter, parameters);

            htmlWriter.RenderEndTag(); //imageRelated

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The "product-name" class goes on the inner title div. RenderMatrixATitle skips its
            // h4 manufacturer heading for new markup outside search categories, so the vendor name
            // is written here in an h6 instead.
            RenderTitle(htmlWriter, parameters, "product-name");


            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor-title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H6);
            htmlWriter.Write(parameters.Manufacturer.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag(); //vendor-title

            // Passing "label_header" puts each specification label inside its own div of that
            // class.
            RenderSpecifications(htmlWriter, parameters, "label_header");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rating-citation-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (parameters.MatrixSettings.DisplayRatings)
            {
                RenderRatingCell(htmlWriter, parameters);
            }

            // Checks whether this category has the 'CitationsAvailable' category parameter and that its value is true, and renders the Citation count if true.
            CategoryParameter citationsAvailableCatParam = parameters.MatrixSettings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CitationsAvailable);
            // ParameterValue must equal "True" exactly, so values such as "true" or "1" leave the
            // citation count out.
            if (citationsAvailableCatParam != null && citationsAvailableCatParam.ParameterValue == "True")
            {
                RenderCitationsCountCell(htmlWriter, parameters);
            }

            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag(); //product

            htmlWriter.RenderEndTag(); //title-productSpec
            htmlWriter.RenderEndTag(); //product-review-container

            // Actions are written after the review container closes but still inside the
            // productRow div.
            RenderActions(htmlWriter, parameters, clickThroughTrackingBuilder);

            if (parameters.MatrixSettings.CheckBoxAlignment == "Right")
            {
                RenderProductCheckBox(htmlWriter, parameters, "compareAction no-display", "Compare Product");
            }

            htmlWriter.RenderEndTag();  //productRow
            htmlWriter.RenderEndTag();  //vendorRow
        }

        public static void RenderCategoryProduct(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters,
            ClickThroughTrackingCodeBuilder clickThroughTrackingBuilder)
        {
            // These stay null for the older markup, which makes the checkbox, compare link and
            // specification helpers fall back to their plain forms.
            string stylingHelperDiv = null;
            string compareProductText = null;
            string specCssClass = null;

            // The outer row div takes the alternation, image, featured and rank classes from
            // GetProductRowCssClass.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, GetProductRowCssClass(parameters));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // For new markup in a search category, this opens a product-review-container div that
            // stays open across the checkbox, image and product blocks, and the three helper
            // values switch the helpers to their new-markup forms.
            if (parameters.MatrixSettings.LoadNewMatrixMarkup && parameters.MatrixSettings.Category.IsSearchCategory)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product-review-container");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                stylingHelperDiv = "compareAction no-display";
                compareProductText = "Compare Product";
                specCssClass = "label_header";
            }

            if (parameters.MatrixSettings.CheckBoxAlignment == "Left")
            {
                RenderProductCheckBox(htmlWriter, parameters, stylingHelperDiv, compareProductText);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageRelated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderImage(htmlWriter, parameters);
            RenderRelatedContent(htmlWriter, parameters);
            htmlWriter.RenderEndTag(); //imageRelated

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "product");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // No inner title class is passed here, so the title's inner div is written without a
            // class.
            RenderTitle(htmlWriter, parameters, null);

            RenderSpecifications(htmlWriter, parameters, specCssClass);

            // The rating-citation-container opens only in the same search-category case; when it
            // is open, the end tag marked product closes it, and the two extra end tags below
            // close the product div and then the review container.
            if (parameters.MatrixSettings.LoadNewMatrixMarkup && parameters.MatrixSettings.Category.IsSearchCategory)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rating-citation-container");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            }
            if (parameters.MatrixSettings.DisplayRatings)
            {
                RenderRatingCell(htmlWriter, parameters);
            }

            // Checks whether this category has the 'CitationsAvailable' category parameter and that its value is true, and renders the Citation count if true.
            CategoryParameter citationsAvailableCatParam = parameters.MatrixSettings.CategoryParameters.FirstOrDefault(cp => cp.ParameterType == ParameterType.CitationsAvailable);
            if (citationsAvailableCatParam != null && citationsAvailableCatParam.ParameterValue == "True")
            {
                RenderCitationsCountCell(htmlWriter, parameters);
            }

            htmlWriter.RenderEndTag();  //product
            if (parameters.MatrixSettings.LoadNewMatrixMarkup && parameters.MatrixSettings.Category.IsSearchCategory)
            {
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }

            // Actions follow the product block; in the search-category case they sit outside the
            // review container.
            RenderActions(htmlWriter, parameters, clickThroughTrackingBuilder);

            if (parameters.MatrixSettings.CheckBoxAlignment == "Right")
            {
                RenderProductCheckBox(htmlWriter, parameters, stylingHelperDiv, compareProductText);
            }

            htmlWriter.RenderEndTag();  //productRow
        }

        /// <summary>
        /// Starts from ShowImages; when ShowImagesForFeatured is also set, images stay only for
        /// featured or elite featured products, or for products from featured vendors. For example,
        /// a standard product from a non-featured vendor returns false, while the same product from
        /// a featured vendor returns true. With ShowImages off the result is false whatever the
        /// rank.
        /// </summary>
        public static bool DisplayProductImage(Product product, Vendor manufacturer, MatrixSettings settings)
        {
            bool showImage = settings.ShowImages;
            if (showImage)
            {
                if (settings.ShowImagesForFeatured)
                    if (product.Rank != (int)Rank.featured && product.Rank != (int)Rank.elitefeatured && manufacturer.Rank != (int)VendorRank.FeaturedVendor)
                        showImage = false;
            }

            return showImage;
        }

        /// <summary>
        /// Always writes the productActions div; with ShowCheckBoxes off it stays empty apart from
        /// the optional helper div.
        /// </summary>
        public static void RenderProductCheckBox(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string stylingHelperDiv = null, string compareProductText = null)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productActions");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (!String.IsNullOrEmpty(stylingHelperDiv))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, stylingHelperDiv);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            }
            if (parameters.MatrixSettings.ShowCheckBoxes)
            {
                MatrixAction matrixAction = parameters.MatrixAction;
                // The checkbox gets the plain "action" class only when leads and the primary lead
                // are enabled, actions are not disabled globally or for this product, and
                // FilterActions leaves at least one product action; otherwise it gets "action
                // actionDisabled".
                if (matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled && !matrixAction.AllActionsDisabled
                    && !matrixAction.AllActionsDisabledForProduct && FilterActions(parameters, parameters.ProductModel.ProductActions).Any())
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "action actionDisabled");
                }
                // The value is the product id in invariant culture, and the featuredProduct
                // attribute holds the ToString form of DisplayedAsFearuredProduct for this row.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, parameters.ProductModel.Product.Id.ToString(CultureInfo.InvariantCulture));
                htmlWriter.AddAttribute("featuredProduct", DisplayedAsFearuredProduct(parameters).ToString());
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag(); //input

                // Without a helper div the compare link uses its plain form; with one it takes the
                // "compare-links" class and the given compare text.
                if (string.IsNullOrEmpty(stylingHelperDiv))
                {
                    RenderCompareLink(htmlWriter, matrixAction, parameters.MatrixSettings);
                }
                else
                {
                    RenderCompareLink(htmlWriter, matrixAction, parameters.MatrixSettings, "compare-links", compareProductText);
                }
            }
            if (!String.IsNullOrEmpty(stylingHelperDiv))
            {
                htmlWriter.RenderEndTag(); //div
            }
            htmlWriter.RenderEndTag(); //div

        }

        /// <summary>
        /// Writes a div holding a compare link. Only when no helper class is given does it add " or
        /// " and a primary-lead link, and only when no compare text is given does it add " for
        /// selected.". The plain call with leads enabled reads "Compare or &lt;lead text&gt; for
        /// selected.", and with leads disabled "Compare for selected."; the flat markup's call
        /// writes only the "Compare Product" link.
        /// </summary>
        public static void RenderCompareLink(HtmlTextWriter htmlWriter, MatrixAction matrixAction, MatrixSettings matrixSettings, string stylingHelperDiv = null, string compareProductText = null)
        {
            if (!String.IsNullOrEmpty(stylingHelperDiv))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, stylingHelperDiv);
            }
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            if (string.IsNullOrEmpty(compareProductText))
            {
                // Both branches use the "compare" class, the "#" target and the same tooltip; only
                // the link text differs.
                RenderLink(htmlWriter, string.Empty, "Compare", "compare", "#", "Compare this Product to other Selected Products", string.Empty, false, false);
            }
            else
            {
                RenderLink(htmlWriter, string.Empty, compareProductText, "compare", "#", "Compare this Product to other Selected Products", string.Empty, false, false);
            }

            if (matrixAction.LeadEnabled && matrixAction.PrimaryLeadEnabled && !matrixAction.AllActionsDisabled
                 && !matrixAction.AllActionsDisabledForProduct)
            {
                // cssClass starts as "#" and is replaced by the product website URL when direct
                // click-through is on and a URL was fetched; it goes to RenderLink in the same
                // argument position as "#" in the compare link.
                string cssClass = "#";
                string primaryLeadActionText = string.Empty;

                if (matrixSettings.DirectClickThrough && !string.IsNullOrEmpty(matrixAction.ProductWebsiteUrl))
                {
                    cssClass = matrixAction.ProductWebsiteUrl;
                    primaryLeadActionText = matrixSettings.DirectClickThroughActionText;
                }
                else
                {
                    primaryLeadActionText = matrixSettings.PrimaryLeadActionText;
                }
                // The tooltip appends to the chosen lead text, so lead text "Request Info" gives
                // "Request Info for Selected Products".
                string toolTip = primaryLeadActionText + " for Selected Products";

                if (string.IsNullOrEmpty(stylingHelperDiv))
                {
                    htmlWriter.Write(" or ");
                    RenderLink(htmlWriter, string.Empty, primaryLeadActionText, "requestSelected", cssClass, toolTip, string.Empty, false, false);
                }
            }

            if (string.IsNullOrEmpty(compareProductText))
            {
                htmlWriter.Write(" for selected.");
            }

            htmlWriter.RenderEndTag(); //div
        }

        /// <summary>
        /// Picks the image source in this order: the product's own image at the matrix thumb size,
        /// then the manufacturer's image, then the site's "matrixdefault" image at thumbnail size.
        /// Nothing is written when DisplayImage is false.
        /// </summary>
        public static void RenderImage(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            if (parameters.DisplayImage)
            {
                string imageSrc = string.Empty;
                ThumbImagesSize imageSize;
                MediaService mediaService = ServiceFactory.CreateService<MediaService>();

                if (parameters.ProductModel.Product.HasImage)
                {
                    imageSrc = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, parameters.ProductModel.Product.Id, parameters.MatrixSettings.ThumbImageSize);
                    imageSize = parameters.MatrixSettings.ThumbImageSize;
                }
                else if (parameters.Manufacturer.HasImage)
                {
                    ThumbImagesSize imageSizeId;
                    // The vendor image is fetched at the matrix thumb size only if vendor content
                    // supports that size, otherwise at the vendor default size; imageSize, which
                    // sets the rendered dimensions, stays the matrix thumb size either way.
                    if (mediaService.GetImageSizesForContentType(ContentType.Vendor).Any(size => size == parameters.MatrixSettings.ThumbImageSize))
                    {
                        imageSizeId = parameters.MatrixSettings.ThumbImageSize;
                    }
                    else
                    {
                        imageSizeId = mediaService.GetDefaultImagesSizeForContentType(ContentType.Vendor);
                    }
                    imageSrc = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, parameters.Manufacturer.Id, imageSizeId);
                    imageSize = parameters.MatrixSettings.ThumbImageSize;
                }
                else
                {
                    // The fallback is made absolute with VirtualPathUtility, and its dimensions
                    // use the thumbnail size to match.
                    imageSrc = VirtualPathUtility.ToAbsolute(mediaService.GetPublicSiteMediaContentImageAppPath(SiteContext.Current.Site.Code, "matrixdefault", ThumbImagesSize.thumbnail));
                    imageSize = ThumbImagesSize.thumbnail;
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageHolder");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // The title is queued before the site parameter lookup and attaches to whichever
                // tag opens next, the anchor or the span.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, parameters.ProductModel.Product.Name + " Detailed Information");
                // An absent or unparsable DisplayProductNameImgAsLink value counts as false, which
                // wraps the image in a link to ProductUrl; only a value that parses as true gives
                // a plain span.
                string showProductNameImgAsLink = parameters.DataManager.GetParameterManager().GetSiteParameter(ParameterType.DisplayProductNameImgAsLink);
                bool shouldDisplayAsLink;
                bool displayProductNameImgAsLink = false;
                if (bool.TryParse(showProductNameImgAsLink, out shouldDisplayAsLink))
                {
                    displayProductNameImgAsLink = shouldDisplayAsLink;
                }
                if (!displayProductNameImgAsLink)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, parameters.ProductUrl);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                }
                else
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                }

                // The product name serves as both alt text and title of the img.
                RenderImage(htmlWriter, imageSrc, parameters.ProductModel.Product.Name, parameters.ProductModel.Product.Name, imageSize);

                // Closes the anchor or the span, whichever was opened above.
                htmlWriter.RenderEndTag(); //A
                htmlWriter.RenderEndTag(); //imageHolder
            }
        }



        /// <summary>
        /// Forwards to HtmlImageHelper.RenderImageWithDimensions with the "photo" class; callers
        /// pass the image source as navigationUrl.
        /// </summary>
        public static void RenderImage(HtmlTextWriter htmlWriter, string navigationUrl, string alterText, string title, ThumbImagesSize imageSize)
        {
            vp.RenderImageWithDimensions(htmlWriter, alterText, title, navigationUrl, "photo", imageSize);
        }

        /// <summary>
        /// Renders the product/article/vendor title.
        /// </summary>
        /// <param name="htmlWriter">Html Writer.</param>
        /// <param name="parameters">renderingParameters</param>
        /// <param name="productTitle">only used for product title</param>
        public static void RenderTitle(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string productTitle = null)
        {
            // Writes two nested divs: an outer "title" div and an inner div that takes
            // productTitle as its class when one is given, such as "product-name" in the flat
            // markup.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (!string.IsNullOrEmpty(productTitle))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, productTitle);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderMatrixTitle(htmlWriter, parameters);

            htmlWriter.RenderEndTag(); //Div
            htmlWriter.RenderEndTag(); //Div

        }

        /// <summary>
        /// Forwards straight to RenderMatrixATitle.
        /// </summary>
        public static void RenderMatrixTitle(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            RenderMatrixATitle(htmlWriter, parameters);
        }

        public static void RenderMatrixATitle(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            // The name is linked only when ShowLinkToItemDetailPage is set; the link target comes
            // from GetFeaturedProductUrl rather than ProductUrl, and the product's SEO tag content
            // for this category is also passed to RenderLink.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            if (parameters.MatrixSettings.ShowLinkToItemDetailPage)
            {

                string productUrl = MatrixBase.GetFeaturedProductUrl(parameters);
                string productSeoTagInfo = ServiceFactory.CreateService<ProductService>().GetProductSeoTagContent(parameters.ProductModel.Product.Id,
                    parameters.MatrixSettings.Category.Id);

                RenderLink(htmlWriter, string.Empty, parameters.ProductModel.Product.Name, "url fn", productUrl, productSeoTagInfo,
                                string.Empty, false, false);
            }
            else
            {
                htmlWriter.Write(parameters.ProductModel.Product.Name);
            }

            if (parameters.MatrixSettings.ShowModelCount && parameters.ProductModel.Product.HasModel)
            {
                // The model count is fetched from the service once per row, and only when
                // ShowModelCount is on and the product has models; it appears inside the h3 after
                // the name.
                int modelCountByProductId = ServiceFactory.CreateService<ProductService>().GetModelCountByProductId(parameters.ProductModel.Product.Id);
                RenderModelCount(htmlWriter, modelCountByProductId);
            }

            htmlWriter.RenderEndTag();  //h3


            // The h4 is written only when ShowManufacturer is on, the matrix is not
            // vendor-compressed, and the layout is a search category or the old markup; the flat
            // new markup writes the vendor in its own h6 instead. Its id is the product id plus
            // "manufacturer", e.g. "42manufacturer", and rel holds the manufacturer id.
            if (parameters.MatrixSettings.ShowManufacturer && !parameters.MatrixSettings.RenderVendorCompressedMatrix)
            {
                if (parameters.MatrixSettings.Category.IsSearchCategory || !parameters.MatrixSettings.LoadNewMatrixMarkup)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "manufacturer");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, parameters.Manufacturer.Id.ToString(CultureInfo.CurrentCulture));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                        parameters.ProductModel.Product.Id + "manufacturer");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
                    htmlWriter.Write(parameters.Manufacturer.Name);

                    htmlWriter.RenderEndTag(); //h4
                }
            }
        }

        /// <summary>
        /// Writes the manufacturer name, not the product name, as a linked h3 using ProductUrl and
        /// the product's SEO tag content; its id ends in capitalised "Manufacturer", e.g.
        /// "42Manufacturer".
        /// </summary>
        public static void RenderMatrixDTitle(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "manufacturer");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, parameters.Manufacturer.Id.ToString(CultureInfo.CurrentCulture));
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id,
                parameters.ProductModel.Product.Id + "Manufacturer");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            string productSeoTagInfo = ServiceFactory.CreateService<ProductService>().GetProductSeoTagContent(parameters.ProductModel.Product.Id,
                    parameters.MatrixSettings.Category.Id);

            RenderLink(htmlWriter, string.Empty, parameters.Manufacturer.Name, string.Empty, parameters.ProductUrl, productSeoTagInfo,
                            string.Empty, false, false);
            htmlWriter.RenderEndTag(); //h3
        }

        /// <summary>
        /// Writes only when ShowRelatedArticles is on and the product has at least one article
        /// entry; the HTML from RelatedArticleTypeList goes out unencoded after a "Related" label.
        /// </summary>
        public static void RenderRelatedContent(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters)
        {
            if (parameters.MatrixSettings.ShowRelatedArticles && parameters.ProductModel.ProductArticleInformationList.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "related");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write("Related");
                htmlWriter.RenderEndTag(); //span


                string relatedContentHtml = RelatedArticleTypeList.GetRelatedContentHtml(parameters.ProductModel.Product, parameters.MatrixSettings.Category, parameters.ProductModel.ProductArticleInformationList);
                htmlWriter.Write(relatedContentHtml);

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Builds the specification list in a fixed order: catalog number, product specifications
        /// in DisplaySpecificationTypes order, vendor specifications, search group options, and
        /// then the vendor address fallback. specListLength totals only the product specification
        /// lengths and decides the Read More link. With ShowSpecifications off nothing at all is
        /// written, including the more-versions link.
        /// </summary>
        public static void RenderSpecifications(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string stylingHelperDiv = null)
        {
            int specListLength = 0;
            bool renderDefaultSpecification = false;

            if (parameters.MatrixSettings.ShowSpecifications)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specification col-1 truncate");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                // Each helper tests the helper class with IsNullOrEmpty, so both branches here
                // produce the same markup as passing stylingHelperDiv directly.
                if (string.IsNullOrEmpty(stylingHelperDiv))
                {
                    renderDefaultSpecification = RenderCatalogNumber(htmlWriter, parameters.ProductModel.Product, parameters.MatrixSettings);
                }
                else
                {
                    renderDefaultSpecification = RenderCatalogNumber(htmlWriter, parameters.ProductModel.Product, parameters.MatrixSettings, stylingHelperDiv);
                }

                foreach (SpecificationType specificationType in parameters.DataManager.DisplaySpecificationTypes)
                {
                    // Only the first specification matching each type id is used; a missing one is
                    // passed on as null, so DisplaySpecificationStatus can still show it as blank
                    // when the type allows empty values.
                    Specification spec = parameters.ProductModel.SpecificationList.FirstOrDefault(s => s.SpecificationTypeId == specificationType.Id);

                    if (DisplaySpecificationStatus(spec, specificationType.DisplayEmpty))
                    {
                        if (string.IsNullOrEmpty(stylingHelperDiv))
                        {
                            specListLength += RenderSpecification(htmlWriter, specificationType, spec, false, parameters);
                        }
                        else
                        {
                            specListLength += RenderSpecification(htmlWriter, specificationType, spec, false, parameters, stylingHelperDiv);
                        }
                        renderDefaultSpecification = true;
                    }
                }

                bool renderVendorSpecification = false;

                if (string.IsNullOrEmpty(stylingHelperDiv))
                {
                    // Vendor specification lengths are not added to specListLength, so they never
                    // cause the Read More link.
                    renderVendorSpecification = RenderVendorSpecifications(htmlWriter, parameters);
                }
                else
                {
                    renderVendorSpecification = RenderVendorSpecifications(htmlWriter, parameters, stylingHelperDiv);
                }

                bool renderSearchGroupSearchOptions = false;

                if (string.IsNullOrEmpty(stylingHelperDiv))
                {
                    renderSearchGroupSearchOptions = RenderSearchGroupSearchOptions(htmlWriter, parameters);
                }
                else
                {
                    renderSearchGroupSearchOptions = RenderSearchGroupSearchOptions(htmlWriter, parameters, stylingHelperDiv);
                }

                // The vendor address is used only when none of the four sources wrote an item and
                // ShowVendorAddress is set.
                renderDefaultSpecification = renderDefaultSpecification ||
                                              renderVendorSpecification ||
                                              renderSearchGroupSearchOptions;

                if (!renderDefaultSpecification && parameters.MatrixSettings.ShowVendorAddress)
                {
                    RenderDefaultSpecification(htmlWriter, parameters.Manufacturer);
                }

                htmlWriter.RenderEndTag(); //ul

                // With AllSpecificationDisplayLength 200, product specifications whose labels and
                // values total 215 characters add the Read More link after the list, and a total
                // of exactly 200 does not.
                if (specListLength > parameters.MatrixSettings.AllSpecificationDisplayLength)
                {
                    RenderLink(htmlWriter, string.Empty, "Read More", "readMore", parameters.ProductUrl, "Read More about " + parameters.ProductModel.Product.Name,
                                    string.Empty, false, false);

                }
                //you need to read more if there are more versions
                RenderMoreVersionsLink(htmlWriter, parameters);


                htmlWriter.RenderEndTag(); //Div
            }
        }

        /// <summary>
        /// Bit 0 of DisplayOptions marks a specification for the matrix, so options 3 can show and
        /// options 2 cannot. A null specification shows only if the type displays empty values. An
        /// enabled one with bit 0 set shows unless its value is empty and empty values are not
        /// displayed. A disabled one, or one without bit 0, never shows, even when empty values are
        /// allowed.
        /// </summary>
        public static bool DisplaySpecificationStatus(Specification specification, bool displayEmptySpec)
        {
            bool shouldDisplaySpec = false;

            if (specification != null && specification.Enabled && ((specification.DisplayOptions & 1) > 0))
            {
                shouldDisplaySpec = true;
                if (string.IsNullOrEmpty(specification.SpecificationValue) && !displayEmptySpec)
                {
                    shouldDisplaySpec = false;
                }
            }
            else if (specification == null && displayEmptySpec)
            {
                shouldDisplaySpec = true;
            }

            return shouldDisplaySpec;
        }

        /// <summary>
        /// Writes one li holding the vendor's location text; if the vendor has no address the span
        /// is left empty.
        /// </summary>
        public static void RenderDefaultSpecification(HtmlTextWriter htmlWriter, Vendor manufacturer)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

            htmlWriter.Write(GetAbsenceSpecificationDisplayText(manufacturer));

            htmlWriter.RenderEndTag(); //span
            htmlWriter.RenderEndTag();  //li
        }

        /// <summary>
        /// Uses only the first address. Each part that is present is appended with a trailing
        /// comma, and the last comma is cut at the end: city "Springfield", state "IL" and a
        /// country resolving to "Canada" give "Springfield,IL,Canada", with no space after the
        /// commas.
        /// </summary>
        public static string GetAbsenceSpecificationDisplayText(Vendor manufacturer)
        {
            string specificationText = string.Empty;

            VendorInformation vendorInformation = ServiceFactory.CreateService<ProductService>().GetVendorInformationByVendorId(manufacturer.Id);

            if (vendorInformation.ContactInformation.Addresses.Count > 0)
            {
                Address address = vendorInformation.ContactInformation.Addresses[0].Address;
                if (!string.IsNullOrEmpty(address.City))
                {
                    specificationText = string.Format(CultureInfo.CurrentCulture, "{0},", address.City);
                }
                if (!string.IsNullOrEmpty(address.State))
                {
                    specificationText = string.Format(CultureInfo.CurrentCulture, "{0}{1},", specificationText, address.State);
                }
                // A country id of 0 counts as no country, and an id the location service returns
                // null for is skipped too.
                if (address.Country != 0)
                {
                    Country country = ServiceFactory.CreateService<LocationService>().GetCountry(address.Country);
                    if (country != null)
                    {
                        specificationText = string.Format(CultureInfo.CurrentCulture, "{0}{1},", specificationText, country.Name);
                    }
                }

                // When no part was present there is no comma to cut and the text stays empty.
                int lastCommaIndex = specificationText.LastIndexOf(',');
                if (lastCommaIndex >= 0)
                {
                    specificationText = specificationText.Substring(0, lastCommaIndex);
                }
            }

            return specificationText;
        }

        /// <summary>
        /// Writes the catalog number only for product-type matrices with ShowCatalogNumber on, and
        /// then returns true so the caller does not fall back to the vendor address. With a helper
        /// class, the "Catalog Number: " label goes in its own div before the span.
        /// </summary>
        public static bool RenderCatalogNumber(HtmlTextWriter htmlWriter, Product product, MatrixSettings settings, string stylingHelperDiv = null)
        {
            bool renderDefaultSpecification = false;
            if (settings.Category.MatrixType == MatrixType.Product && settings.ShowCatalogNumber)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                if (!string.IsNullOrEmpty(stylingHelperDiv))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, stylingHelperDiv);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                }

                htmlWriter.Write("Catalog Number: ");
                if (!string.IsNullOrEmpty(stylingHelperDiv))
                {
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(product.CatalogNumber);
                htmlWriter.RenderEndTag();  //span

                htmlWriter.RenderEndTag();  //li

                renderDefaultSpecification = true;
            }

            return renderDefaultSpecification;
        }


        /// <summary>
        /// Renders the Specification
        /// </summary>
        /// <param name="htmlWriter"></param>
        /// <param name="specType"></param>
        /// <param name="spec"></param>
        /// <param name="isVendorSpecification"></param>
        /// <param name="parameters"></param>
        /// <param name="stylingHelperDiv"></param>
        /// <returns></returns>
        public static int RenderSpecification(HtmlTextWriter htmlWriter, SpecificationType specType, Specification spec, bool isVendorSpecification, MatrixRenderingParameter parameters, string stylingHelperDiv = null)
        {
            // Returns a character count that RenderSpecifications compares with
            // AllSpecificationDisplayLength; it is the label length plus the length of what was
            // written for the value.
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();

            int specListLength = 0;

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            //get the category specification type for the spec type display name (may be null)
            CategorySpecificationType categorySpecType = categoryService.GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(parameters.MatrixSettings.Category.Id, specType.Id);

            //If there is a display name override for this spec type, use it for display
            string specTypeName = categorySpecType != null &&
                                      !string.IsNullOrEmpty(categorySpecType.DisplayName)
                                          ? categorySpecType.DisplayName
                                          : specType.SpecType;


            if (!string.IsNullOrEmpty(stylingHelperDiv))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, stylingHelperDiv);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            }

            htmlWriter.Write(specTypeName + ": ");

            if (!string.IsNullOrEmpty(stylingHelperDiv))
            {
                htmlWriter.RenderEndTag();
            }


            // The label's length counts first, so a label "Flow Rate" adds 9.
            specListLength = specListLength + specTypeName.Length;

            // Description types get the "description" class on the value span; any other type
            // yields an empty string, which leaves the span without a class attribute.
            string specCssClass = GetSpecificationCssClass(specType);
            if (!string.IsNullOrEmpty(specCssClass))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, specCssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

            if (spec != null && !string.IsNullOrEmpty(spec.SpecificationValue))
            {
                // Only product specification need to be truncated based on the specification type display length value
                if (!isVendorSpecification)
                {
                    // The display length is looked up by the specification's type id in the data
                    // manager, and 0 or less means no limit. With a limit of 40 and an
                    // 85-character value, TruncateHtml shortens it with "...", and the count adds
                    // the returned text's length plus the three terminal characters.
                    int truncationLength = parameters.DataManager.SpecificationTypeDisplayLength[spec.SpecificationTypeId];
                    if (truncationLength > 0 && spec.SpecificationValue.Length > truncationLength)
                    {
                        string terminalText = "...";
                        string displayText = VerticalPlatform.Core.Web.UI.HtmlHelper.TruncateHtml(spec.SpecificationValue, truncationLength, terminalText);
                        htmlWriter.Write(displayText);
                        specListLength = specListLength + displayText.Length + terminalText.Length;
                    }
                    else
                    {
                        htmlWriter.Write(spec.SpecificationValue);
                        specListLength = specListLength + spec.SpecificationValue.Length;
                    }
                }
                else
                {
                    htmlWriter.Write(spec.SpecificationValue);
                    specListLength = specListLength + spec.SpecificationValue.Length;
                }
            }
            else
            {
                // With no value the blank text is written, and the count is set to the blank
                // text's length.
                htmlWriter.Write(parameters.MatrixSettings.BlankSpecificationText);
                specListLength = parameters.MatrixSettings.BlankSpecificationText.Length;
            }

            htmlWriter.RenderEndTag(); //span
            htmlWriter.RenderEndTag(); //li

            return specListLength;
        }

        public static string GetSpecificationCssClass(SpecificationType specType)
        {
            StringBuilder specCssClass = new StringBuilder();
            if (specType.IsDescription)
            {
                specCssClass.Append("description");
            }

            return specCssClass.ToString();
        }
        /// <summary>
        /// Vendor specifications come from the product service for the manufacturer, filtered to
        /// visible types whose specification has bit 0 of DisplayOptions set. Each is rendered with
        /// isVendorSpecification true, so it is written untruncated; the returned lengths are
        /// dropped, and the method reports only whether anything was written.
        /// </summary>
        public static bool RenderVendorSpecifications(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string stylingHelperDiv = null)
        {
            bool renderVendorSpecification = false;

            if (parameters.MatrixSettings.ShowVendorSpecifications)
            {
                foreach (SpecificationInformation specInfo in ServiceFactory.CreateService<ProductService>().GetSpecificationInformation(ContentType.Vendor, parameters.Manufacturer.Id))
                {
                    if (specInfo.SpecificationType.IsVisible && ((specInfo.Specification.DisplayOptions & 1) == 1))
                    {
                        if (string.IsNullOrEmpty(stylingHelperDiv))
                        {
                            RenderSpecification(htmlWriter, specInfo.SpecificationType, specInfo.Specification, true, parameters);
                        }
                        else
                        {
                            RenderSpecification(htmlWriter, specInfo.SpecificationType, specInfo.Specification, true, parameters, stylingHelperDiv);
                        }
                        renderVendorSpecification = true;

                    }
                }
            }

            return renderVendorSpecification;
        }

        /// <summary>
        /// Writes one li per search group, in OrderedSearchGroupCollection order, for each group
        /// the product has at least one option in. Returns false without writing when
        /// ProductSearchOptionsList has no entry for the product id.
        /// </summary>
        public static bool RenderSearchGroupSearchOptions(HtmlTextWriter htmlWriter, MatrixRenderingParameter parameters, string stylingHelperDiv = null)
        {
            bool renderedSearchGroupSearchOptions = false;
            SearchCategoryService service = ServiceFactory.CreateService<SearchCategoryService>();

            if (parameters.DataManager.ProductSearchOptionsList.ContainsKey(parameters.ProductModel.Product.Id))
            {
                List<SearchOption> searchOptions = null;
                parameters.DataManager.OrderedSearchGroupCollection.ToList().ForEach(searchGroup =>
                {
                    // searchOptions is reassigned for each group inside the lambda and holds only
                    // the product's options that belong to the current group.
                    searchOptions = parameters.DataManager.ProductSearchOptionsList[parameters.ProductModel.Product.Id].Where((so) => so.SearchGroupId == searchGroup.Id).ToList();
                    if (searchOptions.Any())
                    {

                        renderedSearchGroupSearchOptions = true;

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        if (!string.IsNullOrEmpty(stylingHelperDiv))
                        {
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, stylingHelperDiv);
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        }

                        // The group name is written unencoded, with the label wrapped in a
                        // helper-class div when one is given.
                        htmlWriter.Write(searchGroup.Name + ": ");

                        if (!string.IsNullOrEmpty(stylingHelperDiv))
                        {
                            htmlWriter.RenderEndTag();
                        }

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                        if (searchOptions.Any())
                        {
                            // The option names are joined with spaced commas, so options Steel and
                            // Brass give "Steel, Brass".
                            htmlWriter.Write(StringHelper.GetSpacedCommaSeparatedString<string>(searchOptions.Select((searchOption) => searchOption.Name)));
                        }
                        else
                        {
                            htmlWriter.Write(parameters.MatrixSettings.BlankSpecificationText);
                        }

                        htmlWriter.RenderEndTag(); //span

                        htmlWriter.RenderEndTag(); //li
                    }
                });
            }

            return renderedSearchGroupSearchOptions;
        }

        /// <summary>
        /// Writes nothing when the data manager has no content rating for the product. Otherwise it
        /// renders a productRatingModule div with a "Reviews: " label, a link wrapping the
        /// ratingControl div and an optional count, and then a separate write-a-review link.
        /// </summary>
        internal static void RenderRatingCell (HtmlTextWriter htmlTextWriter, MatrixRenderingParameter parameters )
        {
            string writeReview = parameters.MatrixSettings.CustomWriteAReview;
            string specialWriteAReview = WriteAReviewCssClass;

            string url = string.Empty;

            ProductService ProductService = ServiceFactory.CreateService<ProductService>();
            Product product = parameters.ProductModel.Product;
            ContentRating contentRating = parameters.DataManager.GetProductContentRating(product.Id);

            if (contentRating == null)
            {
                return;
            }           

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // With at least one rating the first link goes to the reviews section of the product
            // detail page; with none it goes to the review type list, using the manufacturer the
            // product service returns, or no vendor id if none is found.
            if (contentRating.RatingCount > 0)
            {
                url = UrlBuilder.GetProductDetailPageUrl(product.Id, new StringDictionary { { "transferto", "reviews" } });
            }
            else
            {
                Vendor vendor = ProductService.GetManufacturer(product.Id);
                int? vendorId = null;
                if (vendor != null)
                {
                    vendorId = vendor.Id;
                }

                url = UrlBuilder.GetReviewTypeListUrl(product.Id, vendorId);
            }

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class,"RatingTitle" );
            htmlTextWriter.RenderBeginTag( HtmlTextWriterTag.Div );
            htmlTextWriter.Write( "Reviews: ");

            htmlTextWriter.RenderEndTag( );

            // The first link's title is "Read a Review" for a nonzero rating, and the custom
            // write-a-review text otherwise.
            string title = contentRating.Rating != 0 ? "Read a Review" : writeReview;
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
            // The score goes out in a ratingScore attribute in invariant culture; the
            // ratingControl div itself has no content.
            htmlTextWriter.AddAttribute("ratingScore", contentRating.Rating.ToString(CultureInfo.InvariantCulture));
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.RenderEndTag(); //1

            // With zero ratings the second link switches to the be-the-first text and
            // FirstReviewCssClass and no count is written; otherwise a count such as "(12)"
            // follows the rating div.
            if (contentRating.RatingCount == 0)
            {
                writeReview = parameters.MatrixSettings.CustomBeTheFirstToWriteAReview;
                specialWriteAReview = FirstReviewCssClass;
            }
            else
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write("(" + contentRating.RatingCount + ")");

                htmlTextWriter.RenderEndTag(); //1
            }

            htmlTextWriter.RenderEndTag(); //2

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // This link takes the vendor id from parameters.Manufacturer, while the first link
            // gets its manufacturer from the product service.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href,
                    UrlBuilder.GetReviewTypeListUrl(product.Id, parameters.Manufacturer.Id));
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, specialWriteAReview);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, writeReview);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(writeReview);
            htmlTextWriter.RenderEndTag(); //3
            htmlTextWriter.RenderEndTag(); //2

            htmlTextWriter.RenderEndTag(); //1

        }
        /// <summary>
        /// Writes nothing when the product has no citations. Otherwise it writes a "Citations: "
        /// label and a link to the citations section of the detail page that shows the count.
        /// </summary>
        internal static void RenderCitationsCountCell(HtmlTextWriter htmlTextWriter, MatrixRenderingParameter parameters)
        {
            var ProductService = ServiceFactory.CreateService<CitationService>();
            Product product = parameters.ProductModel.Product;
            
            CitationCollection citationCol = ProductService.GetCitationsByProductId(product.Id);

            var citationCount = "";

            if (citationCol.Any())
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationsCountCell");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationTitle");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write("Citations: ");

                htmlTextWriter.RenderEndTag(); //1    
                // Counts above 1000 are shortened: 1000 shows "(1000)" and 1001 shows "(>1k)"; the
                // link title becomes, for example, "Citations (42)".
                citationCount = citationCol.Count > 1000 ? "(>1k)" : "(" + citationCol.Count + ")";
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetProductDetailPageUrl(product.Id, new StringDictionary { { "transferto", "citations" } }));
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, HaveCitationsCssClass);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, ("Citations " + citationCount).Trim());
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.Write(citationCount);
                htmlTextWriter.RenderEndTag(); //2

                htmlTextWriter.RenderEndTag(); //1
            }
        }

    }
}
