/*
 * Turns an article list's id filters into a JSON bool query, sends it to the index through
 * ElasticsearchService, and loads each hit's article from ArticleService. The other four lookups
 * pass straight to an ArticleSearchSqlDataManager. The index name is fixed in the constructor, so
 * one instance serves one site.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.DataManager;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;

namespace VerticalPlatform.Core.Data.Dao.Implementations
{
	/// <summary>Finds an article list's articles in the site's article index ("{site code}-articles") on the search
	/// server; the rest it reads from the database. Lists that group or sort by category or search option go to SQL.</summary>
	public class ArticleSearchElasticsearchDataManager : IArticleSearchDataManager
	{
		private readonly ArticleSearchSqlDataManager _sqlDataManager = new ArticleSearchSqlDataManager();
		private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
		private readonly string _index;

		public ArticleSearchElasticsearchDataManager(int siteId)
		{
			// The site is looked up once; for a site code "abc" the index is "abc-articles".
			_index = ServiceFactory.CreateService<SiteService>().GetSite(siteId).Code + "-articles";
		}

		public ListArticleInformationCollection GetArticleCollection(ArticleListQueryParameter parameter, bool randomize, int pageSize)
		{
			// The siteId filter is always present; type and author filters always narrow the
			// result as well.
			var filters = new JArray(Terms("siteId", new List<int> { parameter.SiteId }));
			var contentFilters = new JArray();
			foreach (var filter in new[] { Terms("typeId", parameter.ArticleTypeIds), Terms("authors", parameter.AuthorIds) })
			{
				if (filter != null)
				{
					filters.Add(filter);
				}
			}

			// Without OrFilterEnabled each content filter narrows the result too; with it they are
			// gathered for a should clause, so matching any one suffices.
			foreach (var filter in new[] { Terms("categories", parameter.CategoryIdList), Terms("products", parameter.ProductIdList), Terms("vendors", parameter.VendorIdList),
				Terms("articles", parameter.ArticleIdList), Terms("searchOptions", parameter.SearchOptionIdList) })
			{
				if (filter != null)
				{
					(parameter.OrFilterEnabled ? contentFilters : filters).Add(filter);
				}
			}

			// Added only when a content filter exists; a bool with should clauses alone needs at
			// least one of them to match.
			if (contentFilters.Count > 0)
			{
				filters.Add(new JObject { ["bool"] = new JObject { ["should"] = contentFilters } });
			}

			var query = new JObject { ["filter"] = filters };

			// SortBy is compared with ByTitle's numeric string; any other value, null included,
			// sorts by publish date.
			string field = parameter.SortBy == ((int)ArticleSortingCriteria.ByTitle).ToString() ? "title.raw" : "datePublished";
			// StartIndex and EndIndex act as a 1-based inclusive range: StartIndex 11, EndIndex 20
			// gives from 10, size 10; StartIndex 0 or 1 gives from 0; an EndIndex below the start
			// gives size 0.
			var body = new JObject
			{
				["query"] = new JObject { ["bool"] = query },
				["sort"] = new JArray(new JObject { [field] = new JObject { ["order"] = parameter.SortByOrder == SortOrder.Descending ? "desc" : "asc" } }),
				["from"] = System.Math.Max(parameter.StartIndex - 1, 0),
				["size"] = System.Math.Max(parameter.EndIndex - System.Math.Max(parameter.StartIndex - 1, 0), 0)
			};
			JObject answer = ServiceFactory.CreateService<ElasticsearchService>().Search(_index, body);
			// TotalCount is the index's match count, not the number of articles kept below.
			var articles = new ListArticleInformationCollection { TotalCount = (int)answer["hits"]["total"] };
			// Each hit is reloaded from ArticleService by contentId; hits whose article is not
			// found are dropped, so a page can hold fewer than size items while TotalCount still
			// counts them.
			articles.AddRange(answer["hits"]["hits"].Select(hit => new ListArticleInformation { Article = _articleService.GetArticle((int)hit["_source"]["contentId"]) }).Where(a => a.Article != null));
			return articles;
		}

		/// <summary>
		/// Returns null for an empty list so the caller skips that filter; ids must not be null,
		/// since Count is read directly.
		/// </summary>
		private static JObject Terms(string field, List<int> ids)
		{
			return ids.Count == 0 ? null : new JObject { ["terms"] = new JObject { [field] = new JArray(ids) } };
		}

		/// <summary>
		/// This and the following lookups go to the SQL manager unchanged.
		/// </summary>
		public ArticleCustomPropertyCollection GetArticleCustomProperties(string articleIds, NameValueCollection displaySettings)
		{
			return _sqlDataManager.GetArticleCustomProperties(articleIds, displaySettings);
		}

		public ArticleSection GetArticleSection(int articleSectionId)
		{
			return _sqlDataManager.GetArticleSection(articleSectionId);
		}

		public ArticleCollection GetArticles(int articleTypeId, int contentType, int contentId)
		{
			return _sqlDataManager.GetArticles(articleTypeId, contentType, contentId);
		}

		public AuthorInformationCollection GetAuthorInformation(string articleIds)
		{
			return _sqlDataManager.GetAuthorInformation(articleIds);
		}
	}
}
