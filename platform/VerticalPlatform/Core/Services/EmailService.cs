using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Net.Configuration;
using System.Web;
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

		/// <summary>
		/// Sends a reader's note and a link to a page of the site's content to friends ("a@x.com, b@y.com"), from the site's
		/// configured sender under the reader's name. It holds the reader's name, the site's invitation (message), the note (HTML) and the link named by the content's title.
		/// </summary>
		public void SendEmailToFriend(string fromEmail, string toEmails, string content, string name, ContentType contentType, string contentId, string siteId, string message, string url)
		{
			int id;
			int.TryParse(contentId, out id);
			string title = null;
			if (contentType == ContentType.Article)
			{
				Article article = ServiceFactory.CreateService<ArticleService>().GetArticle(id);
				title = article == null ? null : article.Title;
			}
			else if (contentType == ContentType.Product)
			{
				Product product = ServiceFactory.CreateService<ProductService>().GetProduct(id);
				title = product == null ? null : product.Name;
			}
			else if (contentType == ContentType.Vendor)
			{
				Vendor vendor = ServiceFactory.CreateService<ProductService>().GetVendor(id);
				title = vendor == null ? null : vendor.Name;
			}

			title = title ?? url;
			var recipients = new MailAddressCollection();
			foreach (string to in toEmails.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				recipients.Add(new MailAddress(to.Trim()));
			}

			string body = "<p>" + HttpUtility.HtmlEncode(name) + " " + HttpUtility.HtmlEncode(message ?? string.Empty) + "</p><p>" + content + "</p><p><a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">"
				+ HttpUtility.HtmlEncode(title) + "</a></p>";
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			SendMail(new MailAddress(smtp.From, name), recipients, name + " sent you " + title, body, true, false, null);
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

		/// <summary>Confirms the submitted leads to the user: the form's thank-you message and the vendor of each lead.</summary>
		public void SendLeadConfirmationEmail(VerticalPlatform.Core.Data.Collections.LeadCollection leads, PublicUser user, LeadForm leadForm, string siteUrl)
		{
			var productService = ServiceFactory.CreateService<ProductService>();
			var body = new System.Text.StringBuilder(VerticalPlatform.Core.Web.UI.HtmlHelper.GetPureText(leadForm.ThankMsg)).Append("\n\n");
			foreach (Lead lead in leads)
			{
				Vendor vendor = productService.GetVendor(lead.VendorId);
				body.Append("- ").Append(vendor == null ? string.Empty : vendor.Name).Append("\n");
			}

			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			SendMail(new MailAddress(smtp.From), new MailAddressCollection { new MailAddress(user.Email) }, "Your request at " + siteUrl, body.ToString(), false, false, null);
		}

		/// <summary>A plain-text mail from the configured sender (system.net/mailSettings/smtp from) to the login's e-mail.</summary>
		private void SendToUser(PublicUserLogin login, string subject, string body)
		{
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			SendMail(new MailAddress(smtp.From), new MailAddressCollection { new MailAddress(login.Email) }, subject, body, false, false, null);
		}
	}
}
