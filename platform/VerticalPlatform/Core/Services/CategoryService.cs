using System;
using VerticalPlatform.Core.Collections;
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Services
{
	public class CategoryService : ICategoryService
	{
		/// <summary>The site's enabled categories whose name holds the text (in any case unless ignoreCase is false), by name.</summary>
		public CategoryCollection GetCategoriesBySiteIdLikeCategoryName(int siteId, string text, bool ignoreCase)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT * FROM Category WHERE SiteId = @site AND Enabled = 1 AND "
				+ (ignoreCase ? "Name LIKE '%' || @text || '%'" : "instr(Name, @text) > 0") + " ORDER BY Name", "@site", siteId, "@text", text);
		}

		public Category GetById(int categoryId)
		{
			return Db.Single<Category>("SELECT * FROM Category WHERE Id = @id", "@id", categoryId);
		}

		private const string WithProductCount = "SELECT c.*, (SELECT COUNT(*) FROM ProductCategoryLink l JOIN Product p ON p.Id = l.ProductId WHERE l.CategoryId = c.Id AND p.Enabled = 1) AS ProductCount";

		/// <summary>The site's categories of the type, in name order; only those listed ("3,1"), in that order, unless the list is empty.</summary>
		public CategoryCollection GetCategoriesWithManualCategoryIds(int siteId, CategoryType categoryType, string manualCategoryIds)
		{
			return Db.QueryInto<CategoryCollection, Category>(WithProductCount + " FROM Category c WHERE c.SiteId = @site AND " +
				"(IFNULL(@ids, '') = '' AND c.Type = @type OR ',' || @ids || ',' LIKE '%,' || c.Id || ',%') ORDER BY instr(',' || IFNULL(@ids, '') || ',', ',' || c.Id || ','), c.Name",
				"@site", siteId, "@type", categoryType, "@ids", manualCategoryIds);
		}

		public CategoryCollection GetTrunkCategoriesBySiteIdManualCategoryIds(int siteId, string manualCategoryIds)
		{
			return GetCategoriesWithManualCategoryIds(siteId, CategoryType.Trunk, manualCategoryIds);
		}

		/// <summary>
		/// The category's children, by branch sort order then display name (the branch's, else the category's); only those with products
		/// or subcategories when existingOnly; only those listed ("3,1") unless the list is empty; at most count.
		/// </summary>
		private static CategoryCollection GetChildCategories(int categoryId, int count, string manualCategoryIds, bool existingOnly)
		{
			return Db.QueryInto<CategoryCollection, Category>(WithProductCount + " FROM Category c JOIN CategoryParent b ON b.SubcategoryId = c.Id WHERE b.CategoryId = @id " +
				"AND (IFNULL(@ids, '') = '' OR ',' || @ids || ',' LIKE '%,' || c.Id || ',%') AND (@all = 1 OR EXISTS (SELECT 1 FROM ProductCategoryLink WHERE CategoryId = c.Id) " +
				"OR EXISTS (SELECT 1 FROM CategoryParent WHERE CategoryId = c.Id)) ORDER BY b.SortOrder, IFNULL(b.DisplayName, c.Name) LIMIT @count",
				"@id", categoryId, "@ids", manualCategoryIds, "@all", !existingOnly, "@count", count);
		}

		public CategoryCollection GetSelectedChildCategories(int categoryId, int count)
		{
			return GetChildCategories(categoryId, count, null, false);
		}

		public CategoryCollection GetChildCategoriesByCategoryIdProductExistenceSortedByDisplayName(int categoryId, int count)
		{
			return GetChildCategories(categoryId, count, null, true);
		}

		public CategoryCollection GetChildCategoriesByCategoryIdProductExistenceSortedByDisplayNameWithManualCategoryIds(int categoryId, int count, string manualCategoryIds)
		{
			return GetChildCategories(categoryId, count, manualCategoryIds, true);
		}

		public CategoryCollection GetChildCategoriesByCategoryIdProductOrVendorExistence(int categoryId)
		{
			return GetChildCategories(categoryId, int.MaxValue, null, true);
		}

		public CategoryCollection GetChildCategoriesByCategoryIdProductOrVendorExistenceWithCategoryIds(int categoryId, string manualCategoryIds)
		{
			return GetChildCategories(categoryId, int.MaxValue, manualCategoryIds, true);
		}

		/// <summary>Whether the category has a fixed guided browse; false for none.</summary>
		public bool FixedGuidedBrowseExistsForCategory(Category category)
		{
			return category != null && System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FixedGuidedBrowse WHERE CategoryId = @id", "@id", category.Id)) > 0;
		}

		/// <summary>The categories listed ("1,2") by id.</summary>
		public Dictionary<int, Category> GetCategories(string categoryIds)
		{
			return Db.Query<Category>("SELECT * FROM Category WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%'", "@ids", categoryIds).ToDictionary(c => c.Id);
		}

		/// <summary>The trunk category above a category (itself when it is a trunk), following its first parent
		/// link upwards; null when the category is unknown or no trunk is reached.</summary>
		public SubHome GetSubHomebyId(int subHomeId)
		{
			return Db.Single<SubHome>("SELECT * FROM SubHome WHERE Id = @id", "@id", subHomeId);
		}

		/// <summary>The categories the product is placed in.</summary>
		public ProductCategoryCollection GetProductCategoriesForProduct(int productId)
		{
			return Db.QueryInto<ProductCategoryCollection, ProductCategory>("SELECT * FROM ProductCategoryLink WHERE ProductId = @id ORDER BY Id", "@id", productId);
		}

		/// <summary>The categories above the category (its parents, theirs...), nearest first.</summary>
		public CategoryCollection GetParentsHierarchy(int categoryId)
		{
			return Db.QueryInto<CategoryCollection, Category>("WITH RECURSIVE tree(Id, Depth) AS (SELECT CategoryId, 1 FROM CategoryParent WHERE SubcategoryId = @id " +
				"UNION SELECT p.CategoryId, t.Depth + 1 FROM CategoryParent p JOIN tree t ON p.SubcategoryId = t.Id) SELECT c.* FROM Category c JOIN tree t ON t.Id = c.Id GROUP BY c.Id ORDER BY MIN(t.Depth)",
				"@id", categoryId);
		}

		/// <summary>The categories under the category, at any depth.</summary>
		public CategoryCollection GetChildCategoryHierarchy(int categoryId)
		{
			return GetAllChildCategoriesByCategoryId(categoryId);
		}

		/// <summary>The categories under the category, at any depth.</summary>
		public CategoryCollection GetAllChildCategoriesByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategoryCollection, Category>("WITH RECURSIVE tree(Id) AS (SELECT SubcategoryId FROM CategoryParent WHERE CategoryId = @id " +
				"UNION SELECT p.SubcategoryId FROM CategoryParent p JOIN tree t ON p.CategoryId = t.Id) SELECT c.* FROM Category c JOIN tree t ON t.Id = c.Id ORDER BY c.Name", "@id", categoryId);
		}

		/// <summary>
		/// Rows start..end (1-based), by name, of the site's enabled categories that have articles of the types ("1,2"),
		/// only those in categoryIds ("3,4") unless it is empty; with TotalCount.
		/// </summary>
		public CategoryCollection GetCategories(int siteId, string articleTypeIds, string categoryIds, int start, int end)
		{
			const string Where = " FROM Category c WHERE c.SiteId = @site AND c.Enabled = 1 AND (IFNULL(@ids, '') = '' OR ',' || @ids || ',' LIKE '%,' || c.Id || ',%') " +
				"AND EXISTS (SELECT 1 FROM ContentToContent l JOIN Article a ON a.Id = l.ContentId WHERE l.ContentType = @article AND l.AssociatedContentType = @category " +
				"AND l.AssociatedContentId = c.Id AND ',' || @types || ',' LIKE '%,' || a.TypeId || ',%')";
			object[] values = { "@site", siteId, "@ids", categoryIds, "@article", ContentType.Article, "@category", ContentType.Category, "@types", articleTypeIds, "@count", end - start + 1, "@skip", start - 1 };
			CategoryCollection categories = Db.QueryInto<CategoryCollection, Category>("SELECT c.*" + Where + " ORDER BY c.Name, c.Id LIMIT @count OFFSET @skip", values);
			categories.TotalCount = System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*)" + Where, values));
			return categories;
		}

		public Category GetTrunkCategory(int categoryId)
		{
			Category category = GetById(categoryId);
			while (category != null && category.Type != CategoryType.Trunk)
			{
				category = Db.Single<Category>("SELECT c.* FROM Category c JOIN CategoryParent p ON p.CategoryId = c.Id WHERE p.SubcategoryId = @id ORDER BY p.Id LIMIT 1", "@id", category.Id);
			}

			return category;
		}

		/// <summary>The category's direct parents.</summary>
		public CategoryCollection GetParentCategories(int categoryId)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT c.* FROM Category c JOIN CategoryParent p ON p.CategoryId = c.Id WHERE p.SubcategoryId = @id ORDER BY p.Id", "@id", categoryId);
		}

		/// <summary>The link from parent to child; enabled when the child is; null when they are not linked.</summary>
		public CategoryBranch GetCategoryBranch(Category parentCategory, Category category)
		{
			return Db.Single<CategoryBranch>("SELECT c.Enabled, p.DisplayName, p.JumpPageDisplayName FROM CategoryParent p JOIN Category c ON c.Id = p.SubcategoryId WHERE p.CategoryId = @parent AND p.SubcategoryId = @child",
				"@parent", parentCategory.Id, "@child", category.Id);
		}

		/// <summary>Every parent link above the category, up to the roots, with each parent's type.</summary>
		public CategoryParentCollection GetAllPathsCategoriesByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategoryParentCollection, CategoryParent>("WITH RECURSIVE up(Id, CategoryId, SubcategoryId) AS (SELECT Id, CategoryId, SubcategoryId FROM CategoryParent WHERE SubcategoryId = @id UNION SELECT p.Id, p.CategoryId, p.SubcategoryId FROM CategoryParent p JOIN up ON p.SubcategoryId = up.CategoryId) " +
				"SELECT up.Id, up.CategoryId, up.SubcategoryId, c.Type AS CategoryType FROM up JOIN Category c ON c.Id = up.CategoryId ORDER BY up.Id", "@id", categoryId);
		}

		public Collection<SubHome> GetEnabledSubHomesBySiteId(int siteId)
		{
			return new Collection<SubHome>(Db.Query<SubHome>("SELECT * FROM SubHome WHERE SiteId = @siteId AND Enabled = 1 ORDER BY Id", "@siteId", siteId));
		}

		public SubHome GetSubHome(int siteId, int subHomeId)
		{
			return Db.Single<SubHome>("SELECT * FROM SubHome WHERE SiteId = @siteId AND Id = @id", "@siteId", siteId, "@id", subHomeId);
		}

		public SubHomeCollection GetSubHomesBySiteId(int siteId)
		{
			return Db.QueryInto<SubHomeCollection, SubHome>("SELECT * FROM SubHome WHERE SiteId = @siteId", "@siteId", siteId);
		}

		public CategoryParameterCollection GetCategoryParametersByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategoryParameterCollection, CategoryParameter>("SELECT * FROM CategoryParameter WHERE CategoryId = @id", "@id", categoryId);
		}

		public CategoryParameter GetCategoryParameter(int categoryId, ParameterType parameterType)
		{
			return Db.Single<CategoryParameter>("SELECT * FROM CategoryParameter WHERE CategoryId = @id AND ParameterType = @type", "@id", categoryId, "@type", parameterType);
		}

		public Category GetCategory(int categoryId)
		{
			return GetById(categoryId);
		}

		/// <summary>The leaf categories (those without subcategories) that hold the vendor's products, by name.</summary>
		public CategoryCollection GetLeafCategories(int vendorId)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT DISTINCT c.* FROM Category c JOIN ProductCategoryLink l ON l.CategoryId = c.Id JOIN ProductVendor pv ON pv.ProductId = l.ProductId " +
				"WHERE pv.VendorId = @vendor AND NOT EXISTS (SELECT 1 FROM CategoryParent p WHERE p.CategoryId = c.Id) ORDER BY c.Name", "@vendor", vendorId);
		}

		/// <summary>The site's categories the product is placed in.</summary>
		public CategoryCollection GetParentLeafCategoriesByProductId(int productId, int siteId)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT c.* FROM Category c JOIN ProductCategoryLink l ON l.CategoryId = c.Id WHERE l.ProductId = @id AND c.SiteId = @site ORDER BY c.Id", "@id", productId, "@site", siteId);
		}

		/// <summary>The parameters of that type of the listed categories ("1,2").</summary>
		public CategoryParameterCollection GetMultipleCategoriesParamters(string categoryIds, ParameterType parameterType)
		{
			return Db.QueryInto<CategoryParameterCollection, CategoryParameter>("SELECT * FROM CategoryParameter WHERE ',' || @ids || ',' LIKE '%,' || CategoryId || ',%' AND ParameterType = @type", "@ids", categoryIds, "@type", parameterType);
		}

		/// <summary>The categories the product is placed in.</summary>
		public CategoryCollection GetCategoriesByProductId(int productId)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT c.* FROM Category c JOIN ProductCategoryLink l ON l.CategoryId = c.Id WHERE l.ProductId = @id ORDER BY c.Id", "@id", productId);
		}

		/// <summary>The first enabled category that holds every listed product ("1,2"); null when they share none.</summary>
		public Category GetCategoryForCompareProductsInSameCategory(string productIds)
		{
			int count = productIds.Split(',').Distinct().Count();
			return Db.Single<Category>("SELECT c.* FROM Category c JOIN ProductCategoryLink l ON l.CategoryId = c.Id WHERE c.Enabled = 1 AND ',' || @ids || ',' LIKE '%,' || l.ProductId || ',%' GROUP BY c.Id HAVING COUNT(DISTINCT l.ProductId) = @count ORDER BY c.Id LIMIT 1",
				"@ids", productIds, "@count", count);
		}

		public CategoryMatrixElementCollection GetCategoryMatrixElementsByCategoryId(int categoryId)
		{
			return Db.QueryInto<CategoryMatrixElementCollection, CategoryMatrixElement>("SELECT * FROM CategoryMatrixElement WHERE CategoryId = @id ORDER BY SortOrder, Id", "@id", categoryId);
		}

		/// <summary>The category's settings for the specification type; null when the category does not use it.</summary>
		public CategorySpecificationType GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(int categoryId, int specificationTypeId)
		{
			return Db.Single<CategorySpecificationType>("SELECT * FROM CategorySpecificationType WHERE CategoryId = @cat AND SpecificationTypeId = @spec", "@cat", categoryId, "@spec", specificationTypeId);
		}

		/// <summary>Whether the category has an enabled product of the listed vendors ("1,2"), with every listed
		/// search option and containing the search text (each filter applies only when given).</summary>
		public bool RenderCategoryRelatedModule(Category category, string vendorIds, string searchOptionIds, string searchText)
		{
			string options = searchOptionIds ?? string.Empty;
			int optionCount = options.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length;
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 " +
				"AND (@vendors = '' OR p.Id IN (SELECT ProductId FROM ProductVendor WHERE Enabled = 1 AND ',' || @vendors || ',' LIKE '%,' || VendorId || ',%')) " +
				"AND (@text = '' OR p.Name LIKE '%' || @text || '%' OR p.CatalogNumber LIKE '%' || @text || '%' OR p.Keywords LIKE '%' || @text || '%') " +
				"AND (SELECT COUNT(DISTINCT SearchOptionId) FROM ProductSearchOption WHERE ProductId = p.Id AND ',' || @options || ',' LIKE '%,' || SearchOptionId || ',%') = @optionCount",
				"@cat", category.Id, "@vendors", vendorIds ?? string.Empty, "@text", searchText ?? string.Empty, "@options", options, "@optionCount", optionCount)) > 0;
		}

		/// <summary>For each listed product ("1,2") placed in a category, its category of the highest id.</summary>
		public Dictionary<int, Category> GetMaxCategoriesByproductIds(string productIds)
		{
			var categories = new Dictionary<int, Category>();
			foreach (string productId in productIds.Split(','))
			{
				Category category = Db.Single<Category>("SELECT * FROM Category WHERE Id = (SELECT MAX(CategoryId) FROM ProductCategoryLink WHERE ProductId = @id)", "@id", productId);
				if (category != null)
				{
					categories[int.Parse(productId, System.Globalization.CultureInfo.InvariantCulture)] = category;
				}
			}

			return categories;
		}

		/// <summary>The listed enabled categories ("1,2"), in that order.</summary>
		public CategoryCollection GetCategoriesByCategoryIds(string categoryIds)
		{
			var found = Db.Query<Category>("SELECT * FROM Category WHERE Enabled = 1 AND ',' || @ids || ',' LIKE '%,' || Id || ',%'", "@ids", categoryIds).ToDictionary(c => c.Id);
			var categories = new CategoryCollection();
			categories.AddRange(categoryIds.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0).Select(id => int.Parse(id, System.Globalization.CultureInfo.InvariantCulture)).Where(found.ContainsKey).Select(id => found[id]));
			return categories;
		}

		/// <summary>Up to count enabled direct subcategories of the category, by name.</summary>
		public CategoryCollection GetChildCategoriesByCategoryId(int categoryId, int count)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT c.* FROM Category c JOIN CategoryParent p ON p.SubcategoryId = c.Id WHERE p.CategoryId = @id AND c.Enabled = 1 ORDER BY c.Name, c.Id LIMIT @count", "@id", categoryId, "@count", count);
		}

		/// <summary>Up to count enabled direct subcategories of the category, in random order.</summary>
		public CategoryCollection GetRandomChildCategoriesByCategoryId(int categoryId, int count)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT c.* FROM Category c JOIN CategoryParent p ON p.SubcategoryId = c.Id WHERE p.CategoryId = @id AND c.Enabled = 1 ORDER BY RANDOM() LIMIT @count", "@id", categoryId, "@count", count);
		}

		/// <summary>The categories that hold the vendor's products, by name.</summary>
		public CategoryCollection GetCategoriesByVendorIdProductExistence(int vendorId)
		{
			return Db.QueryInto<CategoryCollection, Category>("SELECT DISTINCT c.* FROM Category c JOIN ProductCategoryLink l ON l.CategoryId = c.Id JOIN ProductVendor pv ON pv.ProductId = l.ProductId WHERE pv.VendorId = @vendor ORDER BY c.Name", "@vendor", vendorId);
		}
	}
}
