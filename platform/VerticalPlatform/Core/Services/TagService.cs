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

		public Tag GetTag(int tagId)
		{
			return Db.Single<Tag>("SELECT * FROM Tag WHERE Id = @id", "@id", tagId);
		}

		/// <summary>The enabled tags of that name, one per content link (ContentTagId filled).</summary>
		public TagCollection GetTagsByTagName(string tagName)
		{
			return Db.QueryInto<TagCollection, Tag>("SELECT t.*, ct.Id AS ContentTagId FROM Tag t JOIN ContentTag ct ON ct.TagId = t.Id WHERE t.TagName = @n AND t.Enabled = 1 ORDER BY ct.Id",
				"@n", tagName);
		}

		public ContentTag GetContentTag(int contentTagId)
		{
			return Db.Single<ContentTag>("SELECT * FROM ContentTag WHERE Id = @id", "@id", contentTagId);
		}
	}
}
