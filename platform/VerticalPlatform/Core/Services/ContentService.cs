using MelraDex.Web;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Settings;

namespace VerticalPlatform.Core.Services
{
	public class ContentService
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

		/// <summary>The links from a content item to associated content of one type.</summary>
		public ContentToContentCollection GetContentToContentByContentTypes(int siteId, ContentType contentType, ContentType associatedContentType, int contentId)
		{
			return Db.QueryInto<ContentToContentCollection, ContentToContent>("SELECT * FROM ContentToContent WHERE ContentType = @ct AND AssociatedContentType = @act AND ContentId = @cid AND SiteId = @siteId ORDER BY SortOrder, Id",
				"@ct", contentType, "@act", associatedContentType, "@cid", contentId, "@siteId", siteId);
		}

		public ContentToContentSetting GetContentToContentSetting(int contentToContentId, string settingName)
		{
			return Db.Single<ContentToContentSetting>("SELECT * FROM ContentToContentSetting WHERE ContentToContentId = @id AND SettingName = @name", "@id", contentToContentId, "@name", settingName);
		}

		/// <summary>The content item's SEO metadata; null when it has none.</summary>
		public ContentMetadata GetContentMetadata(int contentType, int contentId)
		{
			return Db.Single<ContentMetadata>("SELECT * FROM ContentMetadata WHERE ContentType = @type AND ContentId = @id", "@type", contentType, "@id", contentId);
		}
	}
}
