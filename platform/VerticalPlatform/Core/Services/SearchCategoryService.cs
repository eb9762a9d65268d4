using VerticalPlatform.Core.Data.CompositeEntities;
using System;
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

		/// <summary>The guided browse with its category, its enabled search groups (in order) and its "GuidedBrowse." parameters;
		/// GuidedBrowse is null when there is no such browse.</summary>
		public GuidedBrowseInformation GetGuidedBrowseInformationById(int guidedBrowseId)
		{
			var information = new GuidedBrowseInformation { GuidedBrowse = Db.Single<GuidedBrowse>("SELECT * FROM GuidedBrowse WHERE Id = @id", "@id", guidedBrowseId) };
			if (information.GuidedBrowse != null)
			{
				information.Category = Db.Single<Category>("SELECT * FROM Category WHERE Id = @id", "@id", information.GuidedBrowse.CategoryId);
				information.GuidedBrowseSearchGroups.AddRange(GetGuidedBrowseSearchGroupsByGuidedBrowseId(guidedBrowseId, GuidedBrowseType.Show).Where(g => g.Enabled).Select(g => new GuidedBrowseSearchGroupInformation { GuidedBrowseSearchGroup = g }));
				information.ContentParameters.AddRange(Db.Query<ContentParameter>("SELECT * FROM ContentParameter WHERE ContentId = @id AND ContentParameterType LIKE 'GuidedBrowse.%' ORDER BY Id", "@id", guidedBrowseId));
			}

			return information;
		}

		/// <summary>As GetGuidedBrowseInformationById; GuidedBrowse is null also when the browse is disabled.</summary>
		public GuidedBrowseInformation GetEnabledGuidedBrowseInformationById(int guidedBrowseId)
		{
			GuidedBrowseInformation information = GetGuidedBrowseInformationById(guidedBrowseId);
			return information.GuidedBrowse != null && information.GuidedBrowse.Enabled ? information : new GuidedBrowseInformation();
		}

		/// <summary>Whether the category has an enabled guided browse.</summary>
		public bool IsBrowsableCategory(int categoryId)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM GuidedBrowse WHERE CategoryId = @id AND Enabled = 1", "@id", categoryId)) > 0;
		}

		public GuidedBrowseCollection GetGuidedBrowsesByCategoryId(int categoryId)
		{
			return Db.QueryInto<GuidedBrowseCollection, GuidedBrowse>("SELECT * FROM GuidedBrowse WHERE CategoryId = @id ORDER BY Id", "@id", categoryId);
		}

		/// <summary>The enabled options of the group that enabled products of the category carry (with the selected option too, when one is given), by name.</summary>
		private static List<SearchOption> GetCategoryGroupOptions(int categoryId, int searchGroupId, int selectedOptionId)
		{
			return GetCategoryGroupOptions(categoryId, searchGroupId, selectedOptionId > 0 ? selectedOptionId.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
		}

		/// <summary>The enabled options of the group that enabled products of the category carry together with all the selected options ("1,2"), by name.</summary>
		private static List<SearchOption> GetCategoryGroupOptions(int categoryId, int searchGroupId, string selectedOptionIds)
		{
			string selected = selectedOptionIds ?? string.Empty;
			int count = selected.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct().Count();
			return Db.Query<SearchOption>("SELECT DISTINCT o.* FROM SearchOption o JOIN ProductSearchOption ps ON ps.SearchOptionId = o.Id JOIN ProductCategoryLink l ON l.ProductId = ps.ProductId JOIN Product p ON p.Id = ps.ProductId " +
				"WHERE l.CategoryId = @cat AND p.Enabled = 1 AND o.Enabled = 1 AND o.SearchGroupId = @group " +
				"AND (SELECT COUNT(DISTINCT s.SearchOptionId) FROM ProductSearchOption s WHERE s.ProductId = ps.ProductId AND ',' || @selected || ',' LIKE '%,' || s.SearchOptionId || ',%') = @count ORDER BY o.Name, o.Id",
				"@cat", categoryId, "@group", searchGroupId, "@selected", selected, "@count", count);
		}

		/// <summary>The options of an index selection: "all", "num" (names not starting with a letter) or one letter.</summary>
		private List<SearchOption> GetIndexedOptions(int categoryId, string indexSelection, GuidedBrowseSearchGroup guidedBrowseSearchGroup, int selectedOptionId)
		{
			return GetIndexedOptions(categoryId, indexSelection, guidedBrowseSearchGroup, selectedOptionId > 0 ? selectedOptionId.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
		}

		private List<SearchOption> GetIndexedOptions(int categoryId, string indexSelection, GuidedBrowseSearchGroup guidedBrowseSearchGroup, string selectedOptionIds)
		{
			return OfGroup(guidedBrowseSearchGroup, GetCategoryGroupOptions(categoryId, guidedBrowseSearchGroup.SearchGroupId, selectedOptionIds)).Where(o =>
				indexSelection == "all" || (indexSelection == "num" ? !char.IsLetter((o.Name ?? " ")[0]) : (o.Name ?? string.Empty).StartsWith(indexSelection ?? string.Empty, StringComparison.OrdinalIgnoreCase))).ToList();
		}

		/// <summary>The options, or only those linked to the browse group when it does not include all of its search group's options.</summary>
		private IEnumerable<SearchOption> OfGroup(GuidedBrowseSearchGroup guidedBrowseSearchGroup, IEnumerable<SearchOption> options)
		{
			if (guidedBrowseSearchGroup.IncludeAllOptions)
			{
				return options;
			}

			var linked = new HashSet<int>(GetGuidedBrowseSearchGroupSearchOptionsByGuidedBrowseSearchGroupId(guidedBrowseSearchGroup.Id).Select(o => o.SearchOptionId));
			return options.Where(o => linked.Contains(o.Id));
		}

		private static List<List<SearchOption>> Pages(List<SearchOption> options, int pageSize)
		{
			int size = pageSize > 0 ? pageSize : Math.Max(options.Count, 1);
			return Enumerable.Range(0, (options.Count + size - 1) / size).Select(i => options.Skip(i * size).Take(size).ToList()).ToList();
		}

		/// <summary>The pages (of pageSize options, by name) of the group's options for the index selection, each with its first and last option.</summary>
		public BrowseSearchOptionInformationCollection GetBrowseSearchInformation(int categoryId, int pageSize, string indexSelection, GuidedBrowseSearchGroup guidedBrowseSearchGroup, int selectedOptionId, bool considerShowInMatrixSetting)
		{
			var collection = new BrowseSearchOptionInformationCollection();
			List<List<SearchOption>> pages = Pages(GetIndexedOptions(categoryId, indexSelection, guidedBrowseSearchGroup, selectedOptionId), pageSize);
			for (int i = 0; i < pages.Count; i++)
			{
				collection.Add(new BrowseSearchOptionInformation { PageIndex = i, SelectedBrowseIndex = indexSelection, BeginSearchOption = pages[i][0], EndSearchOption = pages[i][pages[i].Count - 1] });
			}

			return collection;
		}

		/// <summary>The options of one page of GetBrowseSearchInformation.</summary>
		public SearchOptionCollection GetSearchOptionsSegment(int categoryId, int pageSize, string indexSelection, int pageIndex, GuidedBrowseSearchGroup guidedBrowseSearchGroup, int selectedOptionId, bool considerShowInMatrixSetting)
		{
			var options = new SearchOptionCollection();
			List<List<SearchOption>> pages = Pages(GetIndexedOptions(categoryId, indexSelection, guidedBrowseSearchGroup, selectedOptionId), pageSize);
			if (pageIndex >= 0 && pageIndex < pages.Count)
			{
				options.AddRange(pages[pageIndex]);
			}

			return options;
		}

		/// <summary>The primary options ("1,2") that an enabled product of the category carries together with all the secondary options ("3,4"), by name.</summary>
		public SearchOptionCollection GetSecondarySearchOptionsFilteredByPrimaryOptions(int categoryId, string primaryOptionIds, string secondaryOptionIds, bool considerShowInMatrixSetting)
		{
			int secondaryCount = (secondaryOptionIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct().Count();
			return Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT DISTINCT o.* FROM SearchOption o JOIN ProductSearchOption ps ON ps.SearchOptionId = o.Id JOIN ProductCategoryLink l ON l.ProductId = ps.ProductId JOIN Product p ON p.Id = ps.ProductId " +
				"WHERE l.CategoryId = @cat AND p.Enabled = 1 AND ',' || @primary || ',' LIKE '%,' || o.Id || ',%' " +
				"AND (SELECT COUNT(DISTINCT s.SearchOptionId) FROM ProductSearchOption s WHERE s.ProductId = p.Id AND ',' || @secondary || ',' LIKE '%,' || s.SearchOptionId || ',%') = @count ORDER BY o.Name, o.Id",
				"@cat", categoryId, "@primary", primaryOptionIds ?? string.Empty, "@secondary", secondaryOptionIds ?? string.Empty, "@count", secondaryCount);
		}

		/// <summary>The options of the browse group that enabled products of the category of its (live or fixed) browse carry.</summary>
		public SearchOptionCollection GetGuidedBrowseOptions(GuidedBrowseSearchGroup guidedBrowseSearchGroup)
		{
			var options = new SearchOptionCollection();
			object categoryId = Db.Scalar("SELECT CategoryId FROM " + (guidedBrowseSearchGroup.GuidedBrowseType == GuidedBrowseType.Fixed ? "FixedGuidedBrowse" : "GuidedBrowse") + " WHERE Id = @id", "@id", guidedBrowseSearchGroup.GuidedBrowseId);
			if (categoryId != null)
			{
				options.AddRange(OfGroup(guidedBrowseSearchGroup, GetCategoryGroupOptions(Convert.ToInt32(categoryId), guidedBrowseSearchGroup.SearchGroupId, 0)));
			}

			return options;
		}

		/// <summary>A result link's title: the options' names, then the category's name.</summary>
		public string BuildGuidedBrowseLinkTitle(GuidedBrowseInformation guidedBrowseInformation, SearchOptionCollection searchOptions)
		{
			return string.Join(" ", searchOptions.Where(o => o != null).Select(o => o.Name).Concat(new[] { guidedBrowseInformation.Category == null ? null : guidedBrowseInformation.Category.Name }).Where(n => !string.IsNullOrEmpty(n)));
		}

		/// <summary>The pages of GetBrowseSearchInformation for options that products carry together with all the selected options ("1,2").</summary>
		public BrowseSearchOptionInformationCollection GetFixedGuidedBrowseSearchInformation(int categoryId, int pageSize, string indexSelection, GuidedBrowseSearchGroup guidedBrowseSearchGroup, string selectedOptionIds, bool considerShowInMatrixSetting)
		{
			var collection = new BrowseSearchOptionInformationCollection();
			List<List<SearchOption>> pages = Pages(GetIndexedOptions(categoryId, indexSelection, guidedBrowseSearchGroup, selectedOptionIds), pageSize);
			for (int i = 0; i < pages.Count; i++)
			{
				collection.Add(new BrowseSearchOptionInformation { PageIndex = i, SelectedBrowseIndex = indexSelection, BeginSearchOption = pages[i][0], EndSearchOption = pages[i][pages[i].Count - 1], ResultsPerPage = pageSize, SearchGroupId = guidedBrowseSearchGroup.SearchGroupId });
			}

			return collection;
		}

		/// <summary>One page of GetFixedGuidedBrowseSearchInformation's options.</summary>
		public SearchOptionCollection GetSearchOptionsSegment(int categoryId, int pageSize, string indexSelection, int pageIndex, GuidedBrowseSearchGroup guidedBrowseSearchGroup, string selectedOptionIds, bool considerShowInMatrixSetting)
		{
			var options = new SearchOptionCollection();
			List<List<SearchOption>> pages = Pages(GetIndexedOptions(categoryId, indexSelection, guidedBrowseSearchGroup, selectedOptionIds), pageSize);
			if (pageIndex >= 0 && pageIndex < pages.Count)
			{
				options.AddRange(pages[pageIndex]);
			}

			return options;
		}

		/// <summary>The search group's options that enabled products of the category carry with all the selected options ("1,2").</summary>
		public SearchOptionCollection GetFixedGuidedBrowseAllSegmentSearchGroupSearchOptions(int categoryId, int searchGroupId, string selectedOptionIds)
		{
			var options = new SearchOptionCollection();
			options.AddRange(GetCategoryGroupOptions(categoryId, searchGroupId, selectedOptionIds));
			return options;
		}

		/// <summary>As GetFixedGuidedBrowseAllSegmentSearchGroupSearchOptions, limited to the options linked to the browse group.</summary>
		public SearchOptionCollection GetFixedGuidedBrowseAllSegmentGuidedBrowseSearchGroupSearchOptions(int categoryId, int guidedBrowseSearchGroupId, string selectedOptionIds)
		{
			var options = new SearchOptionCollection();
			GuidedBrowseSearchGroup group = Db.Single<GuidedBrowseSearchGroup>("SELECT * FROM GuidedBrowseSearchGroup WHERE Id = @id", "@id", guidedBrowseSearchGroupId);
			if (group != null)
			{
				var linked = new HashSet<int>(GetGuidedBrowseSearchGroupSearchOptionsByGuidedBrowseSearchGroupId(group.Id).Select(o => o.SearchOptionId));
				options.AddRange(GetCategoryGroupOptions(categoryId, group.SearchGroupId, selectedOptionIds).Where(o => linked.Contains(o.Id)));
			}

			return options;
		}

		/// <summary>The fixed guided browse with its category, enabled levels (GuidedBrowseType.Fixed) and "FixedGuidedBrowse." parameters; null when there is no such browse.</summary>
		public FixedGuidedBrowseInformation GetFixedGuidedBrowseInformationForPublicPage(int fixedGuidedBrowseId)
		{
			FixedGuidedBrowse browse = Db.Single<FixedGuidedBrowse>("SELECT * FROM FixedGuidedBrowse WHERE Id = @id", "@id", fixedGuidedBrowseId);
			if (browse == null)
			{
				return null;
			}

			var information = new FixedGuidedBrowseInformation { FixedGuidedBrowse = browse, Category = Db.Single<Category>("SELECT * FROM Category WHERE Id = @id", "@id", browse.CategoryId) };
			information.GuidedBrowseSearchGroups.AddRange(GetGuidedBrowseSearchGroupsByGuidedBrowseId(fixedGuidedBrowseId, GuidedBrowseType.Fixed).Where(g => g.Enabled).Select(g => new GuidedBrowseSearchGroupInformation { GuidedBrowseSearchGroup = g }));
			information.ContentParameters.AddRange(Db.Query<ContentParameter>("SELECT * FROM ContentParameter WHERE ContentId = @id AND ContentParameterType LIKE 'FixedGuidedBrowse.%' ORDER BY Id", "@id", fixedGuidedBrowseId));
			information.FixedUrl = Db.Single<FixedUrl>("SELECT * FROM FixedUrl WHERE ContentType = @type AND ContentId = @id", "@type", ContentType.FixedGuidedBrowse, "@id", fixedGuidedBrowseId);
			return information;
		}

		/// <summary>The stored option combinations of a static fixed guided browse.</summary>
		public FixedGuidedBrowsePermutationCollection GetFixedGuidedBrowsePermutationsByfixedGuidedBrowseId(int fixedGuidedBrowseId)
		{
			return Db.QueryInto<FixedGuidedBrowsePermutationCollection, FixedGuidedBrowsePermutation>("SELECT * FROM FixedGuidedBrowsePermutation WHERE FixedGuidedBrowseId = @id ORDER BY Id", "@id", fixedGuidedBrowseId);
		}

		/// <summary>Whether an enabled product of the category carries all count of the listed options ("1,2,").</summary>
		public bool GetProductCountBySearchOptionIdsAndCategoryId(int categoryId, string searchOptionIds, int count)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 " +
				"AND (SELECT COUNT(DISTINCT s.SearchOptionId) FROM ProductSearchOption s WHERE s.ProductId = p.Id AND ',' || @ids || ',' LIKE '%,' || s.SearchOptionId || ',%') >= @count",
				"@cat", categoryId, "@ids", searchOptionIds ?? string.Empty, "@count", count)) > 0;
		}

		/// <summary>A name from the naming rule: each "{Group name}" is replaced by the name of the option of that group; without a rule, the options' names.</summary>
		public string BuildCategoryName(string namingRule, SearchOptionCollection searchOptions)
		{
			if (string.IsNullOrWhiteSpace(namingRule))
			{
				return string.Join(" ", searchOptions.Where(o => o != null).Select(o => o.Name));
			}

			string name = namingRule;
			foreach (SearchOption option in searchOptions.Where(o => o != null))
			{
				SearchGroup group = GetSearchGroup(option.SearchGroupId);
				if (group != null)
				{
					name = name.Replace("{" + group.Name + "}", option.Name);
				}
			}

			return System.Text.RegularExpressions.Regex.Replace(name, @"\{[^}]*\}", string.Empty).Trim();
		}

		/// <summary>The category's enabled guided browses, each as GetGuidedBrowseInformationById gives it.</summary>
		public List<GuidedBrowseInformation> GetGuidedBrowseInformation(int categoryId)
		{
			return GetGuidedBrowsesByCategoryId(categoryId).Where(b => b.Enabled).Select(b => GetGuidedBrowseInformationById(b.Id)).ToList();
		}

		/// <summary>The first letters (upper case, in order) of the options of the browse group that products of its browse's category carry.</summary>
		public List<string> GetFixedGuidedBrowseAlphabeticalSearchOptionsIndex(int guidedBrowseSearchGroupId)
		{
			GuidedBrowseSearchGroup group = Db.Single<GuidedBrowseSearchGroup>("SELECT * FROM GuidedBrowseSearchGroup WHERE Id = @id", "@id", guidedBrowseSearchGroupId);
			if (group == null)
			{
				return new List<string>();
			}

			return GetGuidedBrowseOptions(group).Where(o => !string.IsNullOrEmpty(o.Name)).Select(o => o.Name.Substring(0, 1).ToUpperInvariant()).Distinct().OrderBy(l => l, StringComparer.Ordinal).ToList();
		}

		/// <summary>The first and last option of each segment (of segmentSize options, by name) of GetGuidedBrowseOptions for the browse group, in pairs.</summary>
		public SearchOptionCollection GetFixedGuidedBrowseSegmentBoundarySearchOptions(int guidedBrowseSearchGroupId, int segmentSize)
		{
			var boundaries = new SearchOptionCollection();
			GuidedBrowseSearchGroup group = Db.Single<GuidedBrowseSearchGroup>("SELECT * FROM GuidedBrowseSearchGroup WHERE Id = @id", "@id", guidedBrowseSearchGroupId);
			if (group != null)
			{
				foreach (List<SearchOption> page in Pages(GetGuidedBrowseOptions(group).ToList(), segmentSize))
				{
					boundaries.Add(page[0]);
					boundaries.Add(page[page.Count - 1]);
				}
			}

			return boundaries;
		}

		/// <summary>A fixed browse link's title: the name from its naming rule (BuildCategoryName), with its prefix and suffix when asked.</summary>
		public string BuildFixedGuidedBrowseLinkTitle(FixedGuidedBrowseInformation fixedGuidedBrowseInformation, SearchOptionCollection searchOptions, bool includePrefixAndSuffix)
		{
			FixedGuidedBrowse browse = fixedGuidedBrowseInformation.FixedGuidedBrowse;
			string name = BuildCategoryName(browse.NamingRule, searchOptions);
			return includePrefixAndSuffix ? (browse.Prefix + " " + name + " " + browse.Suffix).Trim() : name;
		}

		/// <summary>The segments of a prebuilt (live or fixed) guided browse for the selected options ("1,2"): the first of its groups (of that type, by level)
		/// with no selected option is segmented; its options that enabled products of the category carry with all the selected
		/// options go by start character ("#" for others than letters), in pages of the browse's page size.</summary>
		public PrebuiltGuidedBrowseCollection GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType guidedBrowseType, int guidedBrowseId, string postSearchOptionIds)
		{
			var segments = new PrebuiltGuidedBrowseCollection();
			GuidedBrowse browse = guidedBrowseType == GuidedBrowseType.Fixed
				? Db.Query<GuidedBrowse>("SELECT Id, CategoryId, COALESCE(SegmentSize, 0) AS PageSize FROM FixedGuidedBrowse WHERE Id = @id", "@id", guidedBrowseId).FirstOrDefault()
				: Db.Single<GuidedBrowse>("SELECT * FROM GuidedBrowse WHERE Id = @id", "@id", guidedBrowseId);
			if (browse == null)
			{
				return segments;
			}

			string selected = postSearchOptionIds ?? string.Empty;
			var selectedGroups = new HashSet<int>(GetSearchOptionsFromIdsList(selected).Where(o => o != null).Select(o => o.SearchGroupId));
			GuidedBrowseSearchGroup group = Helpers.GuidedBrowseHelper.OrderGuidedBrowseSearchGroupsByNavigationLevel(GetGuidedBrowseSearchGroupsByGuidedBrowseId(guidedBrowseId, guidedBrowseType))
				.FirstOrDefault(g => g.Enabled && !selectedGroups.Contains(g.SearchGroupId));
			if (group == null)
			{
				return segments;
			}

			foreach (IGrouping<string, SearchOption> letter in GetIndexedOptions(browse.CategoryId, "all", group, selected)
				.GroupBy(o => !string.IsNullOrEmpty(o.Name) && char.IsLetter(o.Name[0]) ? o.Name.Substring(0, 1).ToUpperInvariant() : "#").OrderBy(l => l.Key, StringComparer.Ordinal))
			{
				List<List<SearchOption>> pages = Pages(letter.ToList(), browse.PageSize);
				for (int i = 0; i < pages.Count; i++)
				{
					SearchOption start = pages[i][0], end = pages[i][pages[i].Count - 1];
					segments.Add(new PrebuiltGuidedBrowse { StartCharacter = letter.Key, RangeIndex = i, StartSearchOptionId = start.Id, StartSearchOptionName = start.Name,
						EndSearchOptionId = end.Id, EndSearchOptionName = end.Name, AllSearchOptionIds = string.Join(",", pages[i].Select(o => o.Id)) });
				}
			}

			return segments;
		}

		/// <summary>The segments of GetAllPrebuiltGuidedBrowseWithPostSearchInformation that start with the character.</summary>
		public PrebuiltGuidedBrowseCollection GetPrebuiltGuidedBrowseSearchInformation(GuidedBrowseType guidedBrowseType, int guidedBrowseId, string startCharacter, string postSearchOptionIds)
		{
			var segments = new PrebuiltGuidedBrowseCollection();
			segments.AddRange(GetAllPrebuiltGuidedBrowseWithPostSearchInformation(guidedBrowseType, guidedBrowseId, postSearchOptionIds).Where(s => string.Equals(s.StartCharacter, startCharacter, StringComparison.OrdinalIgnoreCase)));
			return segments;
		}

		/// <summary>The segment of that start character and index; null when there is none.</summary>
		public PrebuiltGuidedBrowse GetPrebuiltGuidedBrowseSegment(GuidedBrowseType guidedBrowseType, int guidedBrowseId, string startCharacter, string postSearchOptionIds, int rangeIndex)
		{
			return GetPrebuiltGuidedBrowseSearchInformation(guidedBrowseType, guidedBrowseId, startCharacter, postSearchOptionIds).FirstOrDefault(s => s.RangeIndex == rangeIndex);
		}

		/// <summary>Every combination of one option of each group ("3,7"), the groups' options as GuidedBrowseHelper.GetSearchOptions gives them.</summary>
		public List<string> GetFixedGuidedBrowsePermutations(List<GuidedBrowseSearchGroupInformation> guidedBrowseSearchGroups)
		{
			var permutations = new List<SearchOptionCollection>();
			foreach (GuidedBrowseSearchGroupInformation group in guidedBrowseSearchGroups)
			{
				permutations = Helpers.GuidedBrowseHelper.BuildSearchOptionsPermutations(permutations, Helpers.GuidedBrowseHelper.GetSearchOptions(group.GuidedBrowseSearchGroup));
			}

			return permutations.Select(p => string.Join(",", p.Select(o => o.Id))).ToList();
		}

		/// <summary>The segments of the prebuilt browse for the selected options that hold options.</summary>
		public PrebuiltGuidedBrowseCollection GetValidPrebuiltFixedGuidedBrowsesWithOptions(GuidedBrowseType guidedBrowseType, int fixedGuidedBrowseId, List<int> searchOptionIds)
		{
			var segments = new PrebuiltGuidedBrowseCollection();
			segments.AddRange(GetAllPrebuiltGuidedBrowseWithPostSearchInformation(guidedBrowseType, fixedGuidedBrowseId, string.Join(",", searchOptionIds.OrderBy(i => i))).Where(s => !string.IsNullOrEmpty(s.AllSearchOptionIds)));
			return segments;
		}
	}
}
