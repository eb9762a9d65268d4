/*
 * Options passed around for a search-result request: the category, paging range, sort, filters,
 * action texts and many show or enable switches. Every member is a plain auto-property with only
 * its type's default, so reference members such as Category, the text settings and FeaturedVendors
 * start null and the flags start false.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class MatrixSettings {
	    #region Properties

		public Category Category { get; set; }

		/// <summary>
		/// Nothing here ties StartIndex and EndIndex to CurrentPageNumber and
		/// NumberOfRecordsPerPage, so whoever fills the settings must keep them consistent.
		/// </summary>
		public int StartIndex { get; set; }

		public int EndIndex { get; set; }

		/// <summary>
		/// Nullable, so "no vendor" can be told apart from vendor id 0.
		/// </summary>
		public int? VendorId { get; set; }

		public int CurrentPageNumber { get; set; }

		public int NumberOfRecordsPerPage { get; set; }

		public int AllSpecificationDisplayLength { get; set; }

		public int SearchAspectId { get; set; }

		public bool DirectClickThrough { get; set; }

		public bool ShowCatalogNumber { get; set; }

		public bool ShowAllProductsAction { get; set; }

		public bool ShowCheckBoxes { get; set; }

		public bool ShowManufacturer { get; set; }

		public bool ShowSpecifications { get; set; }

		public bool ShowLinkToItemDetailPage { get; set; }

		public bool ShowImages { get; set; }

		public bool ShowImagesForFeatured { get; set; }

		public bool ShowVendorSpecifications { get; set; }

		public bool ShowRelatedArticles { get; set; }

		public bool ShowPrices { get; set; }

		public bool ShowModelCount { get; set; }

		public bool EnableFullTextSearch { get; set; }

		public bool EnableElasticSearch { get; set; }

		public bool EnableSqlElasticSearch { get; set; }

		public bool EnableThriftElasticSearch { get; set; }

		public bool DisableLocalizationFilter { get; set; }

		public bool ProductsAvailableWithAction { get; set; }

		public ThumbImagesSize ThumbImageSize { get; set; }

		public string CheckBoxAlignment { get; set; }

		public string SortBy { get; set; }

		public string SortOrderBy { get; set; }

		public int SortBySpecificationTypeId { get; set; }

		public string BlankSpecificationText { get; set; }

		public string PrimaryLeadActionText { get; set; }

		public string SecondaryLeadActionText { get; set; }
		
		public string ActionsTurnedOffText { get; set; }
		
		public string DirectClickThroughActionText { get; set; }
		
		/// <summary>
		/// Ids are held as one string rather than a list of ints.
		/// </summary>
		public string FilterVendorIds { get; set; }
		
		public string FilterRelatedArticlesByArticleTypeIds { get; set; }
		
		public string SearchText { get; set; }
		
		public string SelectedItemsActionText { get; set; }
		
		public string SearchOptionIds { get; set; }

		public bool VendorCompressionEnabled { get; set; }

		public List<int> FeaturedVendors { get; set; }

	    #endregion
	}
}
