namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>What a configurable product list shows: the site's products narrowed by each filter given (lists are "1,2"),
	/// sorted by SortByFieldId, at most MaxNumberOfProducts of them, one page (StartIndex..EndIndex) when paging.</summary>
	public class PublicProductListQueryParameter
	{
		public int SiteId { get; set; }
		public int SubHomeCategoryId { get; set; }
		public int CategoryTypeId { get; set; }
		public string AutoCategoryIds { get; set; }
		public string AutoVendorIds { get; set; }
		public string ManualCategoryIds { get; set; }
		public string ManualProductIds { get; set; }
		public string ManualRanks { get; set; }
		public bool? PagingEnabled { get; set; }
		public int SortByFieldId { get; set; }
		public int MaxNumberOfProducts { get; set; }
		public long Flag1 { get; set; }
		public long Flag2 { get; set; }
		public long Flag3 { get; set; }
		public long Flag4 { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
	}
}
