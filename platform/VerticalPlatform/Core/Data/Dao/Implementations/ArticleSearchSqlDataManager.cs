/*
 * Serves each article-list lookup directly from an ArticleService created once per instance
 * through ServiceFactory, adding no logic of its own; the search-server manager hands it every
 * lookup except the article page.
 */
using System.Collections.Specialized;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.DataManager;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;

namespace VerticalPlatform.Core.Data.Dao.Implementations
{
	/// <summary>Finds an article list's articles in the database.</summary>
	public class ArticleSearchSqlDataManager : IArticleSearchDataManager
	{
		private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

		/// <summary>
		/// First finds every matching list article, then GetListPage cuts from that set the
		/// requested page, or with randomize a random pick of pageSize.
		/// </summary>
		public ListArticleInformationCollection GetArticleCollection(ArticleListQueryParameter parameter, bool randomize, int pageSize)
		{
			return _articleService.GetListPage(_articleService.FindListArticles(parameter), parameter, randomize, pageSize);
		}

		public ArticleCustomPropertyCollection GetArticleCustomProperties(string articleIds, NameValueCollection displaySettings)
		{
			return _articleService.GetArticleCustomProperties(articleIds, displaySettings);
		}

		public ArticleSection GetArticleSection(int articleSectionId)
		{
			return _articleService.GetArticleSection(articleSectionId);
		}

		public ArticleCollection GetArticles(int articleTypeId, int contentType, int contentId)
		{
			return _articleService.GetArticles(articleTypeId, contentType, contentId);
		}

		public AuthorInformationCollection GetAuthorInformation(string articleIds)
		{
			return _articleService.GetAuthorInformation(articleIds);
		}
	}
}
