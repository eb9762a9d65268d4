using System.Net.Mail;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;

namespace VerticalPlatform.Core.Helpers
{
	public static class EmailHelper
	{
		/// <summary>Mails a forum post reported as abuse or spam to the forum's abuse address.</summary>
		public static void SendMailtoForumAbuse(string from, string to, string subject, string body, bool isBodyHtml)
		{
			ServiceFactory.CreateService<EmailService>().SendMail(new MailAddress(from), new MailAddressCollection { to }, subject, body, isBodyHtml, false, null);
		}

		/// <summary>The bulk e-mail provider's settings: the appSettings named "{provider}.{name}", by name.</summary>
		public static System.Collections.Generic.Dictionary<string, string> GetProviderParameters(string provider)
		{
			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string key in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
			{
				if (key.StartsWith(provider + ".", System.StringComparison.Ordinal))
				{
					parameters[key.Substring(provider.Length + 1)] = System.Configuration.ConfigurationManager.AppSettings[key];
				}
			}

			return parameters;
		}

		/// <summary>Mails the site's administrator (the site's SiteAdminEmail parameter); nothing when the site names none.</summary>
		public static void SendMailtoSiteAdmin(int siteId, string from, string subject, string body, bool isBodyHtml)
		{
			SiteParameter admin = ServiceFactory.CreateService<SiteService>().GetSiteParameter(siteId, ParameterType.SiteAdminEmail);
			if (admin != null && !string.IsNullOrEmpty(admin.ParameterValue))
			{
				ServiceFactory.CreateService<EmailService>().SendMail(new MailAddress(from), new MailAddressCollection { admin.ParameterValue }, subject, body, isBodyHtml, false, null);
			}
		}
	}
}
