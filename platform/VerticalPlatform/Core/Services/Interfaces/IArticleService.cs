/*
 * Declares the article lookups that callers reach through the interface: an article and its
 * configuration entity, a site's article types, custom properties by id or by name over article
 * ids, and filtered article lists.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services.Interfaces
{
	public interface IArticleService
	{
		Article GetArticle(int articleId);

		ArticleTypeCollection GetArticleTypes(int siteId);

		VerticalPlatform.Core.Web.Dto.Articles.Article GetArticleConfigurationEntity(int articleId);

		CustomProperty GetCustomProperty(int customPropertyId);

		ArticleCustomPropertyCollection GetArticleCustomPropertyByNameArticleIdList(string articleIds, string propertyName);

		ArticleCollection GetArticlesByArticleTypeAndSearchOptions(int count, int excludedArticleId, string articleTypeIds, string searchOptionIds, int siteId, bool publishedOnly);
	}
}
