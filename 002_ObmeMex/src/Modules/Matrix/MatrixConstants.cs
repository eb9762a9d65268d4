/*
 * Holds fixed texts, keys and defaults for the product matrix: sort labels, selection messages,
 * action button texts and the article control path. The class is sealed and its only constructor
 * is private, so it works purely as a holder of constants.
 */
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.Modules.Matrix
{
    public sealed class MatrixConstants
    {
        /// <summary>
        /// Query string key used for the page number.
        /// </summary>
        public const string PageNumberKey = "page";

        // Matrix Options
        public const string SelectAllText = "Select All";
        public const string SelectNoneText = "Select None";
        /// <summary>
        /// Each sort option comes in a pair: a DisplayName shown to users and a Text value, which
        /// differs from the display name for the item and company sorts.
        /// </summary>
        public const string ItemNameSortDisplayName = "Item Name";
        public const string ItemNameSortText = "Product";
        public const string CompanyNameSortDisplayName = "Company Name";
        public const string CompanyNameSortText = "Vendor";
        public const string PriceSortDisplayName = "Price";
        public const string PriceSortText = "Price";
        public const string RelevancySortDisplayName = "Relevancy";
        public const string RelevancySortText = "Relevancy";

        /// <summary>
        /// The top and bottom messages differ only in pointing "below" or "above" the list.
        /// </summary>
        public const string TopMessage = "Select up to 5 products from below to compare or request more information.";
        public const string BottomMessage = "Select up to 5 products from above to compare or request more information.";

        // Other constants
        public const ThumbImagesSize DefaultThumbImageSize = ThumbImagesSize.Size105;

        public const string ContentArticleControlPath = "~/Modules/Article/ContentArticleList.ascx";

        /// <summary>
        /// Default button texts; these and MatrixSettings expose action texts with matching names.
        /// </summary>
        public const string PrimaryLeadActionText = "Get Quote";
        public const string DirectClickThroughActionText = "Request Info";
        public const string SelectedItemsActionText = "Get Quote";
        public const string SecondaryLeadActionText = "Get Quote";

        public const string CompressedProductBlankSpecificationText = "";

        public const string FeaturedProductsHeaderText = "Featured products";
        
        private MatrixConstants()
        {
        }
    }
}
