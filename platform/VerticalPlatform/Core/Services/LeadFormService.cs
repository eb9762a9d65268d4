/*
 * Turns a posted lead form into stored records by first picking the lead form that applies to the
 * requested items, then reading the posted values field by field from the form's definition.
 * Values with no predefined field id become lead field values, and predefined fields fill the
 * user's profile or e-mail. One lead is built for each requested item with its vendor resolved.
 * Everything is then saved in one SaveLeadInformation call. The leads' ids exist only after that
 * save, so the thank-you URL is built last.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Dto;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Web;
using VerticalPlatform.UI.Forms.Core;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Submits a lead form popup: the posted values of the action's lead form make the user and a lead for each requested item.</summary>
	public class LeadFormService
	{
		/// <summary>Where to go after the submission instead of the thank-you page.</summary>
		public string RedirectUrl { get; set; }

		/// <summary>Whether the user is sent a confirmation e-mail.</summary>
		public bool? SendConfirmationEmail { get; set; }

		/// <summary>
		/// Stores the submission (the values by field id) of the lead form of the action (info.LeadType) for the requested items
		/// (info.ContentTypeId and ContentIds, else ProductId or VendorId): the user (the signed-in user's profile, else a new user of
		/// the e-mail given) and a lead for each item. ServiceException "Validation Failed." when a required field of the form is empty.
		/// The answer is RedirectUrl when set, else the thank-you page's URL with the leads.
		/// </summary>
		public LeadFormPopupResponse Submit(Dictionary<string, string> values, LeadFormPopupLeadInfoDto info, PublicUserProfile userProfile, ModuleInformation leadModule,
			HttpRequest request, string baseUrl, GeoLocation location, bool firstPage)
		{
			var leadService = ServiceFactory.CreateService<LeadService>();
			// A missing or non-numeric LeadType gives action 0.
			int actionId = ToInt(info.LeadType);
			// ContentTypeId wins when given; otherwise a non-empty ProductId means Product and
			// anything else Vendor, e.g. ContentTypeId "" and ProductId "12" gives Product.
			ContentType contentType = string.IsNullOrEmpty(info.ContentTypeId) ? (string.IsNullOrEmpty(info.ProductId) ? ContentType.Vendor : ContentType.Product) : (ContentType)ToInt(info.ContentTypeId);
			// ContentIds is used whenever it is not null; otherwise the id list comes from
			// ProductId for products and from VendorId for every other type.
			List<int> contentIds = StringHelper.GetIntegerListFromCommaSeparatedList(info.ContentIds ?? (contentType == ContentType.Product ? info.ProductId : info.VendorId));
			bool loggedIn = userProfile.PublicUserId > 0;
			// Forms are tried in order: the first requested item that has one, then the site (Home
			// with SiteId), then the application-wide form; Select is lazy, so lookups stop at the
			// first match.
			LeadForm leadForm = contentIds.Select(id => leadService.GetLeadForm(actionId, contentType, id, loggedIn)).FirstOrDefault(f => f != null)
				?? leadService.GetLeadForm(actionId, ContentType.Home, info.SiteId, loggedIn) ?? leadService.GetApplicationLeadForm(loggedIn);
			if (leadForm == null)
			{
				throw new ServiceException("No lead form.");
			}

			// A null dictionary is read as no answers, so every required field fails validation.
			values = values ?? new Dictionary<string, string>();
			var fieldService = ServiceFactory.CreateService<FieldService>();
			var userService = ServiceFactory.CreateService<UserService>();
			// A new user has Id 0, which makes SaveLeadInformation insert it.
			var user = loggedIn ? userService.GetPublicUser(userProfile.PublicUserId) : new PublicUser { SiteId = info.SiteId, Enabled = true };
			var leadInformation = new LeadInformation();
			// Only form fields with a positive id are read and stored.
			foreach (UI.Forms.Core.Field formField in Fields(UI.Forms.Core.Form.Deserialize(leadForm.Definition)).Where(f => f.Id > 0))
			{
				string value;
				// Keys are field ids in invariant form; a missing key leaves value null.
				values.TryGetValue(formField.Id.ToString(CultureInfo.InvariantCulture), out value);
				if (formField.IsRequired && string.IsNullOrWhiteSpace(value))
				{
					throw new ServiceException("Validation Failed.");
				}

				Data.Entities.Field field = fieldService.GetField(formField.Id);
				// A non-required field that is absent is skipped, but an empty string is still
				// stored.
				if (field == null || value == null)
				{
					continue;
				}

				// Predefined ids not listed here are dropped.
				switch (field.PredefinedFieldId)
				{
					case null:
						leadInformation.Fields.Add(new LeadFieldInformation { LeadField = new LeadField { FieldId = field.Id, FieldValue = value, Enabled = true } });
						break;
					case (int)PredefinedFormFieldId.FirstName: userProfile.FirstName = value; break;
					case (int)PredefinedFormFieldId.LastName: userProfile.LastName = value; break;
					case (int)PredefinedFormFieldId.City: userProfile.City = value; break;
					// A signed-in user keeps the stored e-mail; the form's e-mail only names a new
					// user.
					case (int)PredefinedFormFieldId.Email: user.Email = loggedIn ? user.Email : value; break;
					case (int)PredefinedFormFieldId.PhoneNumber: userProfile.PhoneNumber = value; break;
					case (int)PredefinedFormFieldId.Company: userProfile.Company = value; break;
				}
			}

			// Fails when a new user gave no e-mail, or a signed-in user has none stored.
			if (string.IsNullOrEmpty(user.Email))
			{
				throw new ServiceException("Validation Failed.");
			}

			string ip = IPAddressHelper.GetRequestIP(request);
			long ipNumber = IPAddressHelper.IPAddressToNumber(ip);
			var productService = ServiceFactory.CreateService<ProductService>();
			foreach (int contentId in contentIds)
			{
				// For non-product items the item itself is the vendor; a product with no VendorId
				// falls back to its manufacturer, e.g. product 12 with VendorId "" takes 12's
				// manufacturer, or 0 when it has none.
				int vendorId = contentType != ContentType.Product ? contentId : ToInt(info.VendorId);
				if (vendorId == 0)
				{
					Vendor manufacturer = productService.GetManufacturer(contentId);
					vendorId = manufacturer == null ? 0 : manufacturer.Id;
				}

				// UserId and Id are filled in by SaveLeadInformation.
				leadInformation.Leads.Add(new Lead
				{
					SiteId = info.SiteId, ContentType = contentType, ContentId = contentId, VendorId = vendorId, LeadTypeId = actionId, LeadFormId = leadForm.Id,
					IP = ip, IPNumeric = ipNumber, LeadStatus = LeadStatus.Enabled, Enabled = true, Origin = LeadOriginType.Category,
				});
			}

			var userInformation = new PublicUserInformation { User = user, Profile = userProfile };
			userProfile.Enabled = true;
			if (userProfile.Id == 0)
			{
				// A profile without an id takes the id of the profile stored for the user, when
				// there is one.
				userProfile.Id = (userService.GetUserProfile(user.Id) ?? userProfile).Id;
			}

			// No login is created; this assigns the new user's id and the leads' ids.
			leadService.SaveLeadInformation(userInformation, leadInformation, false);
			userProfile.PublicUserId = user.Id;
			// Null or false sends nothing; the sender is the From address of the configured SMTP
			// section.
			if (SendConfirmationEmail == true)
			{
				var smtp = (SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
				ServiceFactory.CreateService<EmailService>().SendMail(new MailAddress(smtp.From), new MailAddressCollection { user.Email }, leadForm.Title,
					"Thank you for your request.\n\n" + baseUrl + "\n", false, false, null);
			}

			if (!string.IsNullOrEmpty(RedirectUrl))
			{
				return new LeadFormPopupResponse { IsRedirect = true, RedirectUrl = RedirectUrl };
			}

			// lids lists the saved lead ids, e.g. leads 7 and 8 give "7,8".
			var parameters = new StringDictionary
			{
				{ "lids", string.Join(",", leadInformation.Leads.Select(l => l.Id)) }, { "s", "1" }, { "fid", leadForm.Id.ToString(CultureInfo.InvariantCulture) },
				{ "ctid", ((int)contentType).ToString(CultureInfo.InvariantCulture) }, { "ltid", actionId.ToString(CultureInfo.InvariantCulture) },
			};
			return new LeadFormPopupResponse { RedirectUrl = UrlProvider.GenerateNavigateUrl("LeadFormThankYou", parameters, info.SiteId) };
		}

		/// <summary>
		/// Walks the form tree: direct child fields come first, then the fields inside each child
		/// in turn, so every field at any depth is returned once.
		/// </summary>
		private static IEnumerable<UI.Forms.Core.Field> Fields(FormElement element)
		{
			return element.Children.OfType<UI.Forms.Core.Field>().Concat(element.Children.SelectMany(Fields));
		}

		private static int ToInt(string text)
		{
			int number;
			// Null, empty, non-numeric or out-of-range text gives 0.
			return int.TryParse(text, out number) ? number : 0;
		}
	}
}
