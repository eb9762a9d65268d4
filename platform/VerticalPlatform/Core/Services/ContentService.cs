using System.Globalization;
using System;
using MelraDex.Web;
using System.Linq;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Settings;

namespace VerticalPlatform.Core.Services
{
	public class ContentService : VerticalPlatform.Core.Services.Interfaces.IContentService
	{
		/// <summary>The site's file with the given name; null when none.</summary>
		public File GetFile(string fileName, int siteId)
		{
			return Db.Single<File>("SELECT * FROM File WHERE FileName = @name AND SiteId = @siteId", "@name", fileName, "@siteId", siteId);
		}

		/// <summary>The links from content of one type to the given associated content item.</summary>
		public ContentToContentCollection GetContentAssociations(ContentType contentType, ContentType associatedContentType, int associatedContentId, int siteId)
		{
			return Db.QueryInto<ContentToContentCollection, ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @ct AND AssociatedContentType = @act AND AssociatedContentId = @acid AND SiteId = @siteId ORDER BY SortOrder, Id",
				"@ct", contentType, "@act", associatedContentType, "@acid", associatedContentId, "@siteId", siteId);
		}

		/// <summary>The links from a content item to associated content of one type (of any type when null).</summary>
		public ContentToContentCollection GetContentToContentByContentTypes(int siteId, ContentType contentType, ContentType? associatedContentType, int contentId)
		{
			return Db.QueryInto<ContentToContentCollection, ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @ct AND (@act IS NULL OR AssociatedContentType = @act) AND ContentId = @cid AND SiteId = @siteId ORDER BY SortOrder, Id",
				"@ct", contentType, "@act", associatedContentType, "@cid", contentId, "@siteId", siteId);
		}

		/// <summary>The links from the content items ("1,2") of contentType to content of associatedContentType.</summary>
		public ContentToContentCollection GetContentToContentCollection(ContentType associatedContentType, ContentType contentType, string contentIds)
		{
			return Db.QueryInto<ContentToContentCollection, ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @ct AND AssociatedContentType = @act " +
				"AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY SortOrder, Id", "@ct", contentType, "@act", associatedContentType, "@ids", contentIds);
		}

		/// <summary>The site's links from the content item to the associated content items ("1,2") of associatedContentType.</summary>
		public ContentToContentCollection GetContentToContentCollection(ContentType contentType, int contentId, ContentType associatedContentType, string associatedContentIds, int siteId)
		{
			return Db.QueryInto<ContentToContentCollection, ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @ct AND ContentId = @id AND AssociatedContentType = @act " +
				"AND ',' || @ids || ',' LIKE '%,' || AssociatedContentId || ',%' AND SiteId = @site ORDER BY SortOrder, Id",
				"@ct", contentType, "@id", contentId, "@act", associatedContentType, "@ids", associatedContentIds, "@site", siteId);
		}

		/// <summary>The site's links from the content items ("1,2") of contentType to products or vendors (associatedContentType), with them.</summary>
		public ContentToContentInformationCollection GetContentToContentInformationCollection(ContentType associatedContentType, ContentType contentType, string contentIds, int siteId)
		{
			var productService = ServiceFactory.CreateService<ProductService>();
			var information = new ContentToContentInformationCollection();
			foreach (ContentToContent link in GetContentToContentCollection(associatedContentType, contentType, contentIds).Where(c => c.SiteId == siteId))
			{
				information.Add(new ContentToContentInformation
				{
					ContentToContent = link,
					Product = associatedContentType == ContentType.Product ? productService.GetProduct(link.AssociatedContentId) : null,
					Vendor = associatedContentType == ContentType.Vendor ? productService.GetVendor(link.AssociatedContentId) : null
				});
			}

			return information;
		}

		/// <summary>The links from the content items ("1,2") of contentType to products or vendors, on any site, with them.</summary>
		public ContentToContentInformationCollection GetContentToContentInformationCollection(ContentType associatedContentType, ContentType contentType, string contentIds)
		{
			var information = new ContentToContentInformationCollection();
			foreach (ContentToContent link in GetContentToContentCollection(associatedContentType, contentType, contentIds))
			{
				information.AddRange(GetContentToContentInformationCollection(associatedContentType, contentType, link.ContentId.ToString(), link.SiteId).Where(i => i.ContentToContent.Id == link.Id));
			}

			return information;
		}

		/// <summary>The link marking an article as the category's default article (its setting IsDefaultArticleForCategory is True); null when there is none.</summary>
		public ContentToContent GetDefaultArticleToCategory(int categoryId)
		{
			return Db.Single<ContentToContent>("SELECT c.* FROM ContentToContent c JOIN ContentToContentSetting s ON s.ContentToContentId = c.Id AND s.SettingName = 'IsDefaultArticleForCategory' " +
				"AND s.SettingValue = 'True' WHERE c.ContentType = @article AND c.AssociatedContentType = @category AND c.AssociatedContentId = @id ORDER BY c.Id LIMIT 1",
				"@article", ContentType.Article, "@category", ContentType.Category, "@id", categoryId);
		}

		/// <summary>
		/// The categories or vendors (contentType) the articles of an article list (as the parameter matches them) are
		/// linked to, of the site (any when null), with how many of the articles each has, by name.
		/// </summary>
		public ContentArticleCountCollection GetContentArticleCountCollectionForArticleList(ContentType contentType, int? siteId, VerticalPlatform.Core.Web.UI.Articles.ArticleListQueryParameter parameter)
		{
			var articleIds = ServiceFactory.CreateService<ArticleService>().FindListArticles(parameter).Select(a => a.Article.Id).ToList();
			var counts = new ContentArticleCountCollection();
			string table = contentType == ContentType.Category ? "Category" : "Vendor";
			foreach (var group in Db.Query<ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @article AND AssociatedContentType = @type", "@article", ContentType.Article, "@type", contentType)
				.Where(l => articleIds.Contains(l.ContentId)).GroupBy(l => l.AssociatedContentId))
			{
				var content = Db.Single<ContentArticleCount>("SELECT Id AS ContentId, Name AS ContentName FROM " + table + " WHERE Id = @id AND (@site IS NULL OR SiteId = @site)", "@id", group.Key, "@site", siteId);
				if (content != null)
				{
					content.ArticleCount = group.Select(l => l.ContentId).Distinct().Count();
					counts.Add(content);
				}
			}

			counts.Sort((a, b) => string.Compare(a.ContentName, b.ContentName, System.StringComparison.OrdinalIgnoreCase));
			return counts;
		}

		/// <summary>The link's setting converted to T; T's default when the link has no such setting.</summary>
		public T GetContentToContentSetting<T>(int contentToContentId, string settingName)
		{
			ContentToContentSetting setting = GetContentToContentSetting(contentToContentId, settingName);
			return setting == null ? default(T) : (T)System.Convert.ChangeType(setting.SettingValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		public ContentToContentSetting GetContentToContentSetting(int contentToContentId, string settingName)
		{
			return Db.Single<ContentToContentSetting>("SELECT * FROM ContentToContentSetting WHERE ContentToContentId = @id AND SettingName = @name", "@id", contentToContentId, "@name", settingName);
		}

		/// <summary>The items' ("1,2") parameters of the name.</summary>
		public ContentParameterCollection GetContentParametersByContentTypeParameterTypeContentIds(ContentType contentType, string parameterName, string contentIds)
		{
			return Db.QueryInto<ContentParameterCollection, ContentParameter>("SELECT * FROM ContentParameter WHERE ContentType = @type AND ContentParameterType = @name " +
				"AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id", "@type", contentType, "@name", parameterName, "@ids", contentIds);
		}

		/// <summary>The content item's SEO metadata; null when it has none.</summary>
		public ContentMetadata GetContentMetadata(ContentType contentType, int contentId)
		{
			return GetContentMetadata((int)contentType, contentId);
		}

		public ContentMetadata GetContentMetadata(int contentType, int contentId)
		{
			return Db.Single<ContentMetadata>("SELECT * FROM ContentMetadata WHERE ContentType = @type AND ContentId = @id", "@type", contentType, "@id", contentId);
		}

		/// <summary>The content item's SEO metadata (the page's own, pageId, is not kept apart); null when it has none.</summary>
		public ContentMetadata GetContentMetadata(int contentType, int contentId, int pageId)
		{
			return GetContentMetadata(contentType, contentId);
		}

		/// <summary>The product's SEO metadata; null when it has none.</summary>
		public ContentMetadata GetProductMetadata(int productId, int categoryId, int pageId)
		{
			return GetContentMetadata((int)ContentType.Product, productId);
		}

		/// <summary>The count and average of the votes on a content item; null when it has none.</summary>
		public ContentRating GetContentRating(int siteId, ContentType contentType, int contentId)
		{
			ContentRating rating = Db.Single<ContentRating>("SELECT ContentType, ContentId, COUNT(*) AS RatingCount, AVG(Rating) AS Rating FROM ContentRatingVote WHERE SiteId = @site AND ContentType = @type AND ContentId = @id GROUP BY ContentType, ContentId",
				"@site", siteId, "@type", contentType, "@id", contentId);
			return rating;
		}
		/// <summary>The site's links of type contentType to the given associated item.</summary>
		public ContentToContentCollection GetContentToContentByContentTypesAssociatedContentId(ContentType contentType, ContentType associatedContentType, int associatedContentId, int siteId)
		{
			return GetContentAssociations(contentType, associatedContentType, associatedContentId, siteId);
		}

		/// <summary>The vote count and average rating of each listed item ("1,2") with votes on the site.</summary>
		public ContentRatingCollection GetContentRatings(int siteId, ContentType contentType, string contentIds)
		{
			return Db.QueryInto<ContentRatingCollection, ContentRating>("SELECT ContentType, ContentId, COUNT(*) AS RatingCount, AVG(Rating) AS Rating FROM ContentRatingVote WHERE SiteId = @site AND ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' GROUP BY ContentType, ContentId ORDER BY ContentId",
				"@site", siteId, "@type", contentType, "@ids", contentIds ?? string.Empty);
		}


		/// <summary>The named parameter of a content item; null when it has none.</summary>
		public ContentParameter GetContentParameterByContentIdParameterType(ContentType contentType, int contentId, string parameterName)
		{
			return Db.Single<ContentParameter>("SELECT * FROM ContentParameter WHERE ContentType = @type AND ContentId = @id AND ContentParameterType = @name", "@type", contentType, "@id", contentId, "@name", parameterName);
		}

		/// <summary>As GetContentToContentCollection(associatedContentType, contentType, contentIds), on the site.</summary>
		public ContentToContentCollection GetContentToContentCollection(ContentType associatedContentType, ContentType contentType, string contentIds, int siteId)
		{
			var collection = new ContentToContentCollection();
			collection.AddRange(GetContentToContentCollection(associatedContentType, contentType, contentIds).Where(c => c.SiteId == siteId));
			return collection;
		}
	}
}
