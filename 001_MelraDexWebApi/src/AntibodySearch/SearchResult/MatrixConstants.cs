/*
 * Fixed texts and defaults for the result listing: the page key, select and sort labels, compare
 * messages, an article control path, the default thumbnail size and action captions. The private
 * constructor and sealed class make it a holder of constants that is never instantiated.
 */
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public sealed class MatrixConstants {
		private MatrixConstants() { }

		public const string PageNumberKey = "page";

		public const string SelectAllText = "Select All";
		public const string SelectNoneText = "Select None";

		/// <summary>
		/// Each sort has a display name and a separate sort text; these differ for item and company
		/// and are equal for price and relevancy.
		/// </summary>
		public const string ItemNameSortDisplayName = "Item Name";
		public const string ItemNameSortText = "Product";

		public const string CompanyNameSortDisplayName = "Company Name";
		public const string CompanyNameSortText = "Vendor";

		public const string PriceSortDisplayName = "Price";
		public const string PriceSortText = "Price";

		public const string RelevancySortDisplayName = "Relevancy";
		public const string RelevancySortText = "Relevancy";

		public const string TopMessage = "Select up to 5 products from below to compare or request more information.";
		public const string BottomMessage = "Select up to 5 products from above to compare or request more information.";
		public const string ContentArticleControlPath = "~/Modules/Article/ContentArticleList.ascx";
		public const ThumbImagesSize DefaultThumbImageSize = ThumbImagesSize._200X150;
		public const string PrimaryLeadActionText = "Get Quote";
		public const string DirectClickThroughActionText = "Request Info";
		public const string SelectedItemsActionText = "Get Quote";
		public const string SecondaryLeadActionText = "Get Quote";
	}
}
