using System.Configuration;
using System.Globalization;

namespace MelraDex.Web
{
	/// <summary>Links into the admin site (its address is the AdminSiteUrl setting) and to the site's handlers.</summary>
	public static class Navigation
	{
		/// <summary>The admin site's page of a forum post.</summary>
		public static string GetForumThreadPostUrl(int topicId, int threadId, int postId)
		{
			return (ConfigurationManager.AppSettings["AdminSiteUrl"] ?? string.Empty).TrimEnd('/') + string.Format(CultureInfo.InvariantCulture,
				"/Forum/ForumThreadPost.aspx?topicId={0}&threadId={1}&postId={2}", topicId, threadId, postId);
		}

		/// <summary>The campaign handler's page of the campaign's template (EmailTemplateType number) as its provider sends it.</summary>
		public static string GetCampaignHandlerUrl(int siteId, int campaignId, int templateType, string provider)
		{
			return string.Format(CultureInfo.InvariantCulture, "/Handlers/CampaignHandler.ashx?cmpid={0}&ep={1}&et={2}", campaignId, System.Web.HttpUtility.UrlEncode(provider), templateType);
		}
	}
}
