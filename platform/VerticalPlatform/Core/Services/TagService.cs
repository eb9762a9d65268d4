using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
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

		/// <summary>The tag of that name linked to the content on the site; null when there is none.</summary>
		public Tag GetTag(int siteId, ContentType contentType, int contentId, string tagName)
		{
			return Db.Single<Tag>("SELECT t.*, ct.Id AS ContentTagId FROM Tag t JOIN ContentTag ct ON ct.TagId = t.Id WHERE ct.SiteId = @site AND ct.ContentType = @ct AND ct.ContentId = @cid AND t.TagName = @n",
				"@site", siteId, "@ct", contentType, "@cid", contentId, "@n", tagName);
		}

		/// <summary>The content's first tag link; null when it has none.</summary>
		public ContentTag GetContentTag(ContentType contentType, int contentId)
		{
			return Db.Single<ContentTag>("SELECT * FROM ContentTag WHERE ContentType = @ct AND ContentId = @cid ORDER BY Id LIMIT 1", "@ct", contentType, "@cid", contentId);
		}

		/// <summary>Stores the tags and links each to the content (Id filled).</summary>
		public void AddTagInformation(TagInformation tagInformation)
		{
			ContentTag content = tagInformation.Content;
			foreach (Tag tag in tagInformation.Tags)
			{
				tag.Id = Db.Insert("INSERT INTO Tag (TagName, Enabled, UserId, IsPublicUser) VALUES (@n, @e, @u, @p)", "@n", tag.TagName, "@e", tag.Enabled, "@u", tag.UserId, "@p", tag.IsPublicUser);
				tag.ContentTagId = Db.Insert("INSERT INTO ContentTag (TagId, ContentType, ContentId, SiteId, Enabled) VALUES (@t, @ct, @cid, @s, @e)",
					"@t", tag.Id, "@ct", content.ContentType, "@cid", content.ContentId, "@s", content.SiteId, "@e", content.Enabled);
			}
		}

		public ContentTag GetContentTag(int contentTagId)
		{
			return Db.Single<ContentTag>("SELECT * FROM ContentTag WHERE Id = @id", "@id", contentTagId);
		}
	}
}
