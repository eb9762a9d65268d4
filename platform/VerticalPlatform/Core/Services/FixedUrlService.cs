using VerticalPlatform.Core.Data;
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
	}
}
