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
	}
}
