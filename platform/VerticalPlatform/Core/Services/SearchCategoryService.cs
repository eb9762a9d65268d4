using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Search categories: their search groups, options and aspects.</summary>
	public class SearchCategoryService
	{
		public CategorySearchGroupCollection GetCategorySearchGroupsByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategorySearchGroupCollection, CategorySearchGroup>("SELECT * FROM CategorySearchGroup WHERE CategoryId = @id ORDER BY Id", "@id", categoryId);
		}

		public CategorySearchGroup GetCategorySearchGroup(int categorySearchGroupId)
		{
			return Db.Single<CategorySearchGroup>("SELECT * FROM CategorySearchGroup WHERE Id = @id", "@id", categorySearchGroupId);
		}

		/// <summary>The search group's options that go with every listed parent option ("1,2"), by sort order.</summary>
		public SearchOptionCollection GetCommonChildOptionsByParentOptionIdSearchGroupIdList(string parentOptionIds, int searchGroupId)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT o.* FROM SearchOption o WHERE o.SearchGroupId = @group AND o.Enabled = 1 AND " + CommonChildOfParents
				+ " ORDER BY o.SortOrder, o.Id", "@group", searchGroupId, "@parents", parentOptionIds);
		}

		/// <summary>As GetCommonChildOptionsByParentOptionIdSearchGroupIdList, among the options the category search group offers.</summary>
		public SearchOptionCollection GetCommonChildOptionsByParentOptionIdCategorySearchGroupIdList(string parentOptionIds, int categorySearchGroupId)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT o.* FROM SearchOption o JOIN CategorySearchGroupSearchOption c ON c.SearchOptionId = o.Id WHERE c.CategorySearchGroupId = @csg AND o.Enabled = 1 AND "
				+ CommonChildOfParents + " ORDER BY o.SortOrder, o.Id", "@csg", categorySearchGroupId, "@parents", parentOptionIds);
		}

		/// <summary>SQL condition: option o goes with each of the parent options listed in @parents.</summary>
		private const string CommonChildOfParents = "(SELECT COUNT(DISTINCT p.ParentSearchOptionId) FROM SearchOptionParent p WHERE p.SearchOptionId = o.Id AND ',' || @parents || ',' LIKE '%,' || p.ParentSearchOptionId || ',%')"
			+ " = (length(',' || @parents || ',') - length(replace(',' || @parents || ',', ',', '')) - 1)";

		public FixedGuidedBrowse GetFixedGuidedBrowse(int fixedGuidedBrowseId)
		{
			return Db.Single<FixedGuidedBrowse>("SELECT * FROM FixedGuidedBrowse WHERE Id = @id", "@id", fixedGuidedBrowseId);
		}

		/// <summary>The search groups of a guided browse of that type, in order.</summary>
		public GuidedBrowseSearchGroupCollection GetGuidedBrowseSearchGroupsByGuidedBrowseId(int guidedBrowseId, GuidedBrowseType guidedBrowseType)
		{
			return Db.QueryInto<GuidedBrowseSearchGroupCollection, GuidedBrowseSearchGroup>("SELECT * FROM GuidedBrowseSearchGroup WHERE GuidedBrowseId = @id AND GuidedBrowseType = @type ORDER BY SortOrder, Id",
				"@id", guidedBrowseId, "@type", guidedBrowseType);
		}

		public GuidedBrowseSearchGroupSearchOptionCollection GetGuidedBrowseSearchGroupSearchOptionsByGuidedBrowseSearchGroupId(int guidedBrowseSearchGroupId)
		{
			return Db.QueryInto<GuidedBrowseSearchGroupSearchOptionCollection, GuidedBrowseSearchGroupSearchOption>("SELECT * FROM GuidedBrowseSearchGroupSearchOption WHERE GuidedBrowseSearchGroupId = @id ORDER BY Id",
				"@id", guidedBrowseSearchGroupId);
		}

		public SearchGroup GetSearchGroup(int searchGroupId)
		{
			return Db.Single<SearchGroup>("SELECT * FROM SearchGroup WHERE Id = @id", "@id", searchGroupId);
		}

		public SearchOption GetSearchOption(int searchOptionId)
		{
			return Db.Single<SearchOption>("SELECT * FROM SearchOption WHERE Id = @id", "@id", searchOptionId);
		}

		/// <summary>The options of the category search group's search group, by sort order.</summary>
		public SearchOptionCollection GetSearchOptionsByCategorySearchGroupId(int categorySearchGroupId)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT o.* FROM SearchOption o JOIN CategorySearchGroup g ON g.SearchGroupId = o.SearchGroupId WHERE g.Id = @id ORDER BY o.SortOrder, o.Id", "@id", categorySearchGroupId);
		}

		/// <summary>As GetSearchOptionsByCategorySearchGroupId, only options that products of the listed vendors ("1,2") carry.</summary>
		public SearchOptionCollection GetSearchOptionsByCategorySearchGroupIdVendorIds(int categorySearchGroupId, string vendorIds)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT o.* FROM SearchOption o JOIN CategorySearchGroup g ON g.SearchGroupId = o.SearchGroupId WHERE g.Id = @id AND o.Id IN (SELECT ps.SearchOptionId FROM ProductSearchOption ps JOIN ProductVendor pv ON pv.ProductId = ps.ProductId WHERE ',' || @vendors || ',' LIKE '%,' || pv.VendorId || ',%') ORDER BY o.SortOrder, o.Id",
				"@id", categorySearchGroupId, "@vendors", vendorIds);
		}

		public SearchGroupCollection GetSearchGroupsByParentSearchGroupId(int parentSearchGroupId)
		{
			return Db.QueryInto<SearchGroupCollection, SearchGroup>("SELECT * FROM SearchGroup WHERE ParentSearchGroupId = @id ORDER BY Id", "@id", parentSearchGroupId);
		}

		/// <summary>
		/// A matrix title: the adjective, the options' names, the search aspect's name (when included) and search text, the category's
		/// name, then "from" and the vendors' names; e.g. "Rabbit Monoclonal kinase Antibodies from Acme, Bio".
		/// </summary>
		public string BuildMatrixTitle(string searchAdjectiveToken, Category searchCategory, SearchOptionCollection searchOptions, VendorCollection vendors, string searchText, int searchAspectId, bool includeSearchAspect)
		{
			var words = new System.Collections.Generic.List<string> { searchAdjectiveToken };
			words.AddRange(searchOptions.Select(o => o.Name));
			CategorySearchAspect aspect = includeSearchAspect && searchAspectId > 0
				? Db.Single<CategorySearchAspect>("SELECT * FROM CategorySearchAspect WHERE Id = @id", "@id", searchAspectId) : null;
			words.Add(aspect == null ? null : aspect.AspectName);
			words.Add(searchText);
			words.Add(searchCategory.Name);
			if (vendors != null && vendors.Count > 0)
			{
				words.Add("from " + string.Join(", ", vendors.Select(v => v.Name)));
			}

			return string.Join(" ", words.Where(w => !string.IsNullOrEmpty(w)));
		}

		public CategorySearchAspectCollection GetSearchAspectsByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategorySearchAspectCollection, CategorySearchAspect>("SELECT * FROM CategorySearchAspect WHERE CategoryId = @id ORDER BY Id", "@id", categoryId);
		}

		public CategorySearchAspectContentCollection GetSearchAspectContentsBySearchAspectId(int searchAspectId)
		{
			return Db.QueryInto<CategorySearchAspectContentCollection, CategorySearchAspectContent>("SELECT * FROM CategorySearchAspectContent WHERE SearchAspectId = @id ORDER BY Id", "@id", searchAspectId);
		}

		public SearchOptionCollection GetSearchOptionsBySearchGroupId(int searchGroupId)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT * FROM SearchOption WHERE SearchGroupId = @id ORDER BY SortOrder, Id", "@id", searchGroupId);
		}

		/// <summary>The enabled search groups of the listed categories ("1,2") shown with the display option (a DisplayOptions bit).</summary>
		public CategorySearchGroupCollection GetCategorySearchGroupsByCategoryIdDisplayOption(string categoryIds, int displayOption)
		{
			return Db.QueryInto<CategorySearchGroupCollection, CategorySearchGroup>("SELECT * FROM CategorySearchGroup WHERE Enabled = 1 AND (DisplayOptions & @option) = @option AND ',' || @ids || ',' LIKE '%,' || CategoryId || ',%' ORDER BY SearchSortOrder, Id",
				"@option", displayOption, "@ids", categoryIds ?? string.Empty);
		}

		/// <summary>The listed search groups ("1,2").</summary>
		public SearchGroupCollection GetSearchGroups(string searchGroupIds)
		{
			return Db.QueryInto<SearchGroupCollection, SearchGroup>("SELECT * FROM SearchGroup WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%' ORDER BY Id", "@ids", searchGroupIds ?? string.Empty);
		}

		/// <summary>The search groups the category offers, in the category's order.</summary>
		public SearchGroupCollection GetSearchGroupsByCategoryId(int categoryId)
		{
			return Db.QueryInto<SearchGroupCollection, SearchGroup>("SELECT g.* FROM SearchGroup g JOIN CategorySearchGroup c ON c.SearchGroupId = g.Id WHERE c.CategoryId = @id ORDER BY c.SearchSortOrder, c.Id", "@id", categoryId);
		}

		/// <summary>The listed search options ("1,2"), in their groups' order.</summary>
		public SearchOptionCollection GetSearchOptions(string searchOptionIds)
		{
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT * FROM SearchOption WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%' ORDER BY SearchGroupId, SortOrder, Id", "@ids", searchOptionIds ?? string.Empty);
		}

		public SearchOptionCollection GetSearchOptionsFromIdsList(string searchOptionIds)
		{
			return GetSearchOptions(searchOptionIds);
		}

		/// <summary>The title of a search: the selected options' names, the search text in quotes and the category's name,
		/// then " from " and the listed vendors' names when asked for.</summary>
		public string GetSearchCategoryTitle(int categoryId, string searchText, string searchOptionIds, int searchAspectId, string vendorIds, bool appendVendorNames)
		{
			var parts = new List<string>(GetSearchOptions(searchOptionIds).Select(o => o.Name));
			if (!string.IsNullOrEmpty(searchText))
			{
				parts.Add("\"" + searchText + "\"");
			}

			parts.Add(Db.Scalar("SELECT Name FROM Category WHERE Id = @id", "@id", categoryId) as string);
			string title = string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
			if (appendVendorNames && !string.IsNullOrEmpty(vendorIds))
			{
				title += " from " + string.Join(", ", Db.Query<Vendor>("SELECT * FROM Vendor WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%' ORDER BY Name", "@ids", vendorIds).Select(v => v.Name));
			}

			return title;
		}
	}
}
