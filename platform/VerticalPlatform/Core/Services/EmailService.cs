using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Net.Configuration;
using System.Web.Hosting;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Sends e-mail through System.Net.Mail as web.config's system.net/mailSettings configure it.</summary>
	public class EmailService
	{
		public void SendMail(MailAddress from, MailAddressCollection recipients, string subject, string body, bool isBodyHtml, bool isHighPriority, IEnumerable<Attachment> attachments)
		{
			using (var message = new MailMessage { From = from, Subject = subject, Body = body, IsBodyHtml = isBodyHtml })
			using (var client = new SmtpClient())
			{
				foreach (MailAddress recipient in recipients)
				{
					message.To.Add(recipient);
				}

				message.Priority = isHighPriority ? MailPriority.High : MailPriority.Normal;
				foreach (Attachment attachment in attachments ?? new Attachment[0])
				{
					message.Attachments.Add(attachment);
				}

				// The pickup folder as configured (Mono's client does not take it from the configuration); a relative one is taken from the web root.
				var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
				if (smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
				{
					string folder = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
					client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
					client.PickupDirectoryLocation = Path.IsPathRooted(folder) || !HostingEnvironment.IsHosted ? folder : HostingEnvironment.MapPath("~/" + folder);
				}

				client.Send(message);
			}
		}

		/// <summary>Welcomes a newly registered user with the sign-in e-mail, the password and the profile page's URL.</summary>
		public void EmailRegisteredUser(PublicUserLogin login, string profileUrl, string password)
		{
			string site = ServiceFactory.CreateService<SiteService>().GetSite(login.SiteId).Name;
			SendToUser(login, "Welcome to " + site, "Thank you for registering with " + site + ".\n\nEmail: " + login.Email + "\nPassword: " + password
				+ "\n\nYour profile: " + profileUrl + "\n");
		}

		/// <summary>Sends the user the link that sets a new password.</summary>
		public void EmailResetPassword(PublicUserLogin login, string rootUrl, string resetUrl)
		{
			string site = ServiceFactory.CreateService<SiteService>().GetSite(login.SiteId).Name;
			SendToUser(login, site + " password reset", "To set a new password for " + login.Email + ", open " + resetUrl + "\n\n" + rootUrl + "\n");
		}

		/// <summary>A plain-text mail from the configured sender (system.net/mailSettings/smtp from) to the login's e-mail.</summary>
		private void SendToUser(PublicUserLogin login, string subject, string body)
		{
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			SendMail(new MailAddress(smtp.From), new MailAddressCollection { new MailAddress(login.Email) }, subject, body, false, false, null);
		}
	}
}
