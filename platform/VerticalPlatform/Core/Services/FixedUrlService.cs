using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class FixedUrlService
	{
		/// <summary>The content's first fixed URL; null when it has none.</summary>
		public FixedUrl GetFixedUrl(ContentType contentType, int contentId)
		{
			return Db.Single<FixedUrl>("SELECT * FROM FixedUrl WHERE ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1", "@type", contentType, "@id", contentId);
		}

		/// <summary>The fixed URLs of the items whose ids are listed ("1,2,3").</summary>
		public FixedUrlCollection GetFixedUrls(ContentType contentType, string contentIds)
		{
			return Db.QueryInto<FixedUrlCollection, FixedUrl>("SELECT * FROM FixedUrl WHERE ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id",
				"@type", contentType, "@ids", contentIds);
		}

		/// <summary>The setting of that key of the site's fixed URL; null when there is none.</summary>
		public FixedUrlSetting GetFixedUrlSettingByFixedUrlIdAndSettingKey(int fixedUrlId, string settingKey, int siteId)
		{
			return Db.Single<FixedUrlSetting>("SELECT s.* FROM FixedUrlSetting s JOIN FixedUrl f ON f.Id = s.FixedUrlId WHERE s.FixedUrlId = @id AND s.FixedUrlSettingKey = @key AND f.SiteId = @site",
				"@id", fixedUrlId, "@key", settingKey, "@site", siteId);
		}

		/// <summary>The fixed URL of that path; null when none.</summary>
		public FixedUrl GetFixedUrl(int fixedUrlId)
		{
			return Db.Single<FixedUrl>("SELECT * FROM FixedUrl WHERE Id = @id", "@id", fixedUrlId);
		}

		public FixedUrl GetFixedUrl(string url)
		{
			return Db.Single<FixedUrl>("SELECT * FROM FixedUrl WHERE Url = @url ORDER BY Id LIMIT 1", "@url", url);
		}
	}
}
