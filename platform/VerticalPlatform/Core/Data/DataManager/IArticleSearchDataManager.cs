using System.Collections.Specialized;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Web.UI.Articles;

namespace VerticalPlatform.Core.Data.DataManager
{
	/// <summary>Where an article list gets its articles from (the database, or the search server's article index).</summary>
	public interface IArticleSearchDataManager
	{
		/// <summary>The rows StartIndex..EndIndex of the matching articles, with TotalCount; with randomize, pageSize of the
		/// first EndIndex matching ones, in random order.</summary>
		ListArticleInformationCollection GetArticleCollection(ArticleListQueryParameter parameter, bool randomize, int pageSize);

		/// <summary>The articles' ("1,2") values of the custom properties the display settings show.</summary>
		ArticleCustomPropertyCollection GetArticleCustomProperties(string articleIds, NameValueCollection displaySettings);

		ArticleSection GetArticleSection(int articleSectionId);

		ArticleCollection GetArticles(int articleTypeId, int contentType, int contentId);

		AuthorInformationCollection GetAuthorInformation(string articleIds);
	}
}
