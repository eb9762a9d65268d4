namespace VerticalPlatform.Core.Services.Request
{
	/// <summary>A page of a category product search.</summary>
	public class CategorySearchInformation : CategorySearchCriteria
	{
		public int From { get; set; }
		public string SortBy { get; set; }
		public string SortOrder { get; set; }
		public int SortSpecTypeId { get; set; }
		public bool SortBySearchEnabledSpec { get; set; }
		public bool IncludeTotalProductData { get; set; }
		/// <summary>Products already shown ("1,2"), left out of the results.</summary>
		public string DiscardProductIds { get; set; }
		public int? Rank { get; set; }
		/// <summary>Limits the search to these products ("1,2").</summary>
		public string ChildProductIds { get; set; }
	}
}
