using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class TagService
	{
		/// <summary>The enabled tags linked to a content item, by name.</summary>
		public TagCollection GetTags(ContentType contentType, int contentId)
		{
			return Db.QueryInto<TagCollection, Tag>("SELECT t.* FROM Tag t JOIN ContentTag ct ON ct.TagId = t.Id WHERE ct.ContentType = @ct AND ct.ContentId = @cid AND t.Enabled = 1 ORDER BY t.TagName",
				"@ct", contentType, "@cid", contentId);
		}
	}
}
