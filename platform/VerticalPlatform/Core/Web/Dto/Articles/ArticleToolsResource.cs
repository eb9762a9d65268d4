/*
 * Four yes/no settings of a resource: whether the share, print, email-to-friend and bookmark tools
 * show.
 */
namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class ArticleToolsResource : Resource
	{
		public bool IsShowShareThisPage { get; set; }
		public bool IsShowPrint { get; set; }
		public bool IsShowEmailToFriend { get; set; }
		public bool IsShowBookmark { get; set; }
	}
}
