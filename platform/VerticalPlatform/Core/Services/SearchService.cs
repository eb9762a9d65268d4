using System.Collections.Generic;
using System.Linq;
using ObmeMex.Controls.FilteredSearch;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Database (SQL) search of the sites' content by name, and product-vendor lookups for search results.</summary>
	public class SearchService
	{
		/// <summary>Per product ("1,2"), its enabled product-vendor rows.</summary>
		public Dictionary<int, List<ProductVendor>> GetProductVendorsForProducts(string productIds)
		{
			return Db.Query<ProductVendor>("SELECT * FROM ProductVendor WHERE Enabled = 1 AND ',' || @ids || ',' LIKE '%,' || ProductId || ',%' ORDER BY Id", "@ids", productIds)
				.GroupBy(pv => pv.ProductId).ToDictionary(g => g.Key, g => g.ToList());
		}

		/// <summary>(Nothing for no text.) Up to count published articles of the sites ("1,3") whose title or summary holds the text, of the types listed ("4,5"; null for all), newest first.</summary>
		public ArticleCollection SearchArticleContent(string siteIds, string searchText, int count, GeoLocation location, string articleTypeIds)
		{
			return Db.QueryInto<ArticleCollection, Article>("SELECT * FROM Article WHERE Enabled = 1 AND ',' || @sites || ',' LIKE '%,' || SiteId || ',%' " +
				"AND (IFNULL(@types, '') = '' OR ',' || @types || ',' LIKE '%,' || TypeId || ',%') " +
				"AND @text <> '' AND (Title LIKE '%' || @text || '%' OR Summary LIKE '%' || @text || '%') ORDER BY DatePublished DESC, Id LIMIT @count",
				"@sites", siteIds, "@types", articleTypeIds, "@text", searchText, "@count", count);
		}

		/// <summary>(Nothing for no text.) Up to count enabled products (ContentType.Product) or product directory categories (ContentType.ProductDirectory) of the site whose name holds the text.</summary>
		public FilteredSearchResultCollection SearchContent(int siteId, string searchText, ContentType contentType, int count, GeoLocation location)
		{
			string sql = contentType == ContentType.Product
				? "SELECT @product AS ContentType, Id AS ContentId, Name AS EntityName, NULL AS ExternalUrl FROM Product WHERE SiteId = @site AND Enabled = 1 AND @text <> '' AND Name LIKE '%' || @text || '%' ORDER BY Name LIMIT @count"
				: "SELECT @category AS ContentType, c.Id AS ContentId, c.Name AS EntityName, u.UrlText AS ExternalUrl, u.NewWindow AS NewWindow FROM Category c LEFT JOIN Url u ON u.Id = c.UrlId " +
					"WHERE c.SiteId = @site AND c.Enabled = 1 AND @text <> '' AND c.Name LIKE '%' || @text || '%' ORDER BY c.Name LIMIT @count";
			FilteredSearchResultCollection results = Db.QueryInto<FilteredSearchResultCollection, FilteredSearchResult>(sql,
				"@product", ContentType.Product, "@category", ContentType.Category, "@site", siteId, "@text", searchText, "@count", count);
			foreach (FilteredSearchResult result in results)
			{
				result.ModuleContentType = contentType;
			}

			return results;
		}
	}
}
