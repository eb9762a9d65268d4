using System.Configuration;
using System.Globalization;

namespace VerticalPlatform.Core.Web
{
	/// <summary>Links into the admin site (its address is the AdminSiteUrl setting).</summary>
	public static class Navigation
	{
		/// <summary>The admin site's page of a forum post.</summary>
		public static string GetForumThreadPostUrl(int topicId, int threadId, int postId)
		{
			return (ConfigurationManager.AppSettings["AdminSiteUrl"] ?? string.Empty).TrimEnd('/') + string.Format(CultureInfo.InvariantCulture,
				"/Forum/ForumThreadPost.aspx?topicId={0}&threadId={1}&postId={2}", topicId, threadId, postId);
		}
	}
}
