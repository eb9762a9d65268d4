/*
 * Holds one article list query as settable properties. Clone produces a duplicate whose lists can
 * be changed separately from the original's. A caller can then adjust one copy's filters or row
 * range while the other stays as it was.
 */
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>What an article list asks its data manager for: the filters (lists left empty filter nothing), the
	/// order, grouping and the rows StartIndex..EndIndex (1-based).</summary>
	public class ArticleListQueryParameter
	{
		public int SiteId { get; set; }
		/// <summary>
		/// The lists have private setters: callers add to them, and only Clone replaces them with
		/// copies.
		/// </summary>
		public List<int> ArticleIdList { get; private set; } = new List<int>();
		public List<int> ArticleTypeIds { get; private set; } = new List<int>();
		public List<int> CrossSiteArticleTypeIds { get; private set; } = new List<int>();
		public List<int> CategoryIdList { get; private set; } = new List<int>();
		public List<int> ProductIdList { get; private set; } = new List<int>();
		public List<int> VendorIdList { get; private set; } = new List<int>();
		public List<int> SearchOptionIdList { get; private set; } = new List<int>();
		public List<int> AuthorIds { get; private set; } = new List<int>();
		public List<int> ManualArticleIds { get; private set; } = new List<int>();
		public List<int> CustomFilterParameterId { get; private set; } = new List<int>();
		public List<string> CustomFilterParameterValues { get; private set; } = new List<string>();
		public List<int> GroupBy { get; private set; } = new List<int>();
		public List<int> FilterChildVendorIdList { get; private set; } = new List<int>();
		public int FilterCategoryId { get; set; }
		public int FilterVendorId { get; set; }
		public int? MaxNumberOfArticles { get; set; }
		public int? MaxNumberOfArticlesToRandomized { get; set; }
		public int? FeaturedLevel { get; set; }
		public int RelevancyDistance { get; set; }
		public int RecentArticlesFrom { get; set; }
		public bool DisplayRecentArticles { get; set; }
		public bool SortByCategoryHierarchy { get; set; }
		public bool SortBySearchOptionCount { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public bool HideModuleWhenEmpty { get; set; }
		public bool AutoFilteringEnabled { get; set; }
		public bool SubhomeFilteringEnabled { get; set; }
		public bool RandomizationEnabled { get; set; }
		public string SortBy { get; set; }
		/// <summary>
		/// Sort order and group order both start ascending; the int settings start at 0 and the
		/// nullable ones at null.
		/// </summary>
		public SortOrder SortByOrder { get; set; } = SortOrder.Ascending;
		public SortOrder GroupByOrder { get; set; } = SortOrder.Ascending;
		public bool FilterByTags { get; set; }
		public bool FilterBySite { get; set; }
		public string FilteringTags { get; set; }
		public string DatePublished { get; set; }
		public bool OrFilterEnabled { get; set; }
		public bool CustomFilterAndFilterEnabled { get; set; }
		public GeoLocation GeoLocation { get; set; }

		/// <summary>A copy whose lists are copies.</summary>
		public ArticleListQueryParameter Clone()
		{
			// MemberwiseClone copies each field as it is, so at this point both objects share
			// every list and the same GeoLocation.
			var copy = (ArticleListQueryParameter)MemberwiseClone();
			// Reflection finds every public List<int> property (currently twelve) and gives the
			// copy a new list with the same items, so a List<int> property added later is copied
			// with no change here.
			foreach (var property in typeof(ArticleListQueryParameter).GetProperties().Where(p => p.PropertyType == typeof(List<int>)))
			{
				property.SetValue(copy, new List<int>((List<int>)property.GetValue(this)));
			}

			// The one List<string> property does not match the filter above, so it is copied here
			// by hand; GeoLocation stays shared with the original.
			copy.CustomFilterParameterValues = new List<string>(CustomFilterParameterValues);
			return copy;
		}
	}
}
