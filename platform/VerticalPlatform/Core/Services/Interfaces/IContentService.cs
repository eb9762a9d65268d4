/*
 * Declares one lookup of content-to-content associations for a site's content item, with a
 * nullable associated type.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services.Interfaces
{
	public interface IContentService
	{
		ContentToContentCollection GetContentToContentByContentTypes(int siteId, ContentType contentType, ContentType? associatedContentType, int contentId);
	}
}
