using System.Linq;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Services
{
	public class LeadService : VerticalPlatform.Core.Services.Interfaces.ILeadService
	{
		/// <summary>Whether the user submitted a lead for the content item; for ContentType.Form, a lead through that form.</summary>
		public bool IsLeadSubmitted(int userId, ContentType contentType, int contentId)
		{
			string match = contentType == ContentType.Form ? "LeadFormId = @cid" : "ContentType = @ct AND ContentId = @cid";
			return System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Lead WHERE UserId = @userId AND " + match, "@userId", userId, "@ct", contentType, "@cid", contentId)) > 0;
		}

		/// <summary>A lead (not yet stored) of the user for the product from the vendor through the lead action.</summary>
		public Lead GetProductLead(int siteId, int productId, int leadTypeId, string ip, long ipNumeric, int userId, int vendorId)
		{
			return new Lead { SiteId = siteId, ContentType = ContentType.Product, ContentId = productId, LeadTypeId = leadTypeId, IP = ip, IPNumeric = ipNumeric, UserId = userId, VendorId = vendorId };
		}

		/// <summary>The leads ("1,2").</summary>
		public LeadCollection GetLeads(string leadIds)
		{
			return Db.QueryInto<LeadCollection, Lead>("SELECT * FROM Lead WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%' ORDER BY Id", "@ids", leadIds);
		}

		public void SaveLeads(LeadCollection leads)
		{
			foreach (Lead lead in leads)
			{
				lead.Id = Db.Insert("INSERT INTO Lead (SiteId, UserId, ContentType, ContentId, LeadFormId, VendorId, LeadTypeId, IP, IPNumeric, Origin) VALUES (@s, @u, @ct, @c, @f, @v, @t, @ip, @ipn, @origin)",
					"@s", lead.SiteId, "@u", lead.UserId, "@ct", lead.ContentType, "@c", lead.ContentId, "@f", lead.LeadFormId, "@v", lead.VendorId, "@t", lead.LeadTypeId, "@ip", lead.IP, "@ipn", lead.IPNumeric,
					"@origin", lead.Origin);
			}
		}

		/// <summary>The action's setting (ActionContent) on the first content item (most specific first) that has one, with the action; null when none has.</summary>
		public ActionInformation GetActionInformation(Dictionary<ContentType, int> contents, int actionId)
		{
			foreach (KeyValuePair<ContentType, int> content in contents)
			{
				ActionContent actionContent = Db.Single<ActionContent>("SELECT * FROM ActionContent WHERE ActionId = @action AND ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1",
					"@action", actionId, "@type", content.Key, "@id", content.Value);
				if (actionContent != null)
				{
					return new ActionInformation { ActionContent = actionContent, Action = GetActionByActionId(actionId) };
				}
			}

			return null;
		}

		public Action GetActionByActionId(int actionId)
		{
			return Db.Single<Action>("SELECT * FROM Action WHERE Id = @id", "@id", actionId);
		}

		/// <summary>The site's action of the given type and name; null when there is none.</summary>
		public Action GetAction(int siteId, ActionType actionType, string name)
		{
			return Db.Single<Action>("SELECT * FROM Action WHERE SiteId = @siteId AND ActionType = @type AND Name = @name", "@siteId", siteId, "@type", actionType, "@name", name);
		}

		/// <summary>The site's action of that type and name with its URL for the first content item (in the
		/// dictionary's order, most specific first) that has one; null when the site has no such action.</summary>
		public ActionInformation GetActionInformation(Dictionary<ContentType, int> contents, ActionType actionType, string actionName)
		{
			Action action = GetAction(contents[ContentType.Site], actionType, actionName);
			if (action == null)
			{
				return null;
			}

			return new ActionInformation { Action = action, ActionUrl = GetActionUrl(action.Id, contents) };
		}

		/// <summary>The action's URL for the first content item (most specific first) that has one; null when none has.</summary>
		private static ActionUrl GetActionUrl(int actionId, Dictionary<ContentType, int> contents)
		{
			foreach (KeyValuePair<ContentType, int> content in contents)
			{
				ActionUrl actionUrl = Db.Single<ActionUrl>("SELECT * FROM ActionUrl WHERE ActionId = @action AND ContentType = @type AND ContentId = @id",
					"@action", actionId, "@type", content.Key, "@id", content.Value);
				if (actionUrl != null)
				{
					return actionUrl;
				}
			}

			return null;
		}

		/// <summary>The content items' action assignments (ActionContent) in the dictionary's order, each action once (its most
		/// specific assignment), with the action and its URL.</summary>
		public ActionInformationCollection GetActionInformationCollection(Dictionary<ContentType, int> contents, GeoLocation location)
		{
			var collection = new ActionInformationCollection();
			foreach (KeyValuePair<ContentType, int> content in contents)
			{
				foreach (ActionContent actionContent in Db.Query<ActionContent>("SELECT * FROM ActionContent WHERE ContentType = @type AND ContentId = @id ORDER BY Id", "@type", content.Key, "@id", content.Value))
				{
					if (!collection.Any(a => a.ActionContent.ActionId == actionContent.ActionId))
					{
						collection.Add(new ActionInformation { ActionContent = actionContent, Action = GetActionByActionId(actionContent.ActionId), ActionUrl = GetActionUrl(actionContent.ActionId, contents) });
					}
				}
			}

			return collection;
		}

		/// <summary>The default action of the first content item (most specific first) that has one.</summary>
		public ActionInformation GetDefaultActionInformation(Dictionary<ContentType, int> contents, GeoLocation location, int productId)
		{
			return GetActionContentInformation(contents, "IsDefault");
		}

		/// <summary>The featured action of the first content item (most specific first) that has one.</summary>
		public ActionInformation GetFeaturedActionInformation(Dictionary<ContentType, int> contents, GeoLocation location, int productId)
		{
			return GetActionContentInformation(contents, "IsFeatured");
		}

		private ActionInformation GetActionContentInformation(Dictionary<ContentType, int> contents, string flag)
		{
			foreach (KeyValuePair<ContentType, int> content in contents)
			{
				ActionContent actionContent = Db.Single<ActionContent>("SELECT * FROM ActionContent WHERE " + flag + " = 1 AND ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1", "@type", content.Key, "@id", content.Value);
				if (actionContent != null)
				{
					return new ActionInformation
					{
						ActionContent = actionContent,
						Action = GetActionByActionId(actionContent.ActionId),
						ActionUrl = GetActionUrl(actionContent.ActionId, contents),
					};
				}
			}

			return null;
		}

		/// <summary>The element id that ties a rendered click-through link to its product, action and module instance.</summary>
		public string CreateClickthroughLinkId(int productId, int actionId, int moduleInstanceId, bool isContactLink, bool isFeatured)
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "ct_{0}_{1}_{2}{3}{4}", productId, actionId, moduleInstanceId, isContactLink ? "_c" : string.Empty, isFeatured ? "_f" : string.Empty);
		}

		public ActionCollection GetActionsBySiteIdActionType(int siteId, ActionType actionType)
		{
			return Db.QueryInto<ActionCollection, Action>("SELECT * FROM Action WHERE SiteId = @siteId AND ActionType = @type ORDER BY Id", "@siteId", siteId, "@type", actionType);
		}

		/// <summary>The action offered for the first content item (most specific first) that offers one.</summary>
		public ActionInformation GetActionInformation(Dictionary<ContentType, int> contents)
		{
			return GetActionContentInformation(contents, "1");
		}

		public ActionCollection GetQuestionaireTypeActions(int siteId)
		{
			return GetActionsBySiteIdActionType(siteId, ActionType.Questionnaire);
		}

		/// <summary>As GetActionInformationCollection, for one product.</summary>
		public ActionInformationCollection GetActionInformationCollection(Dictionary<ContentType, int> contents, GeoLocation location, int productId)
		{
			return GetActionInformationCollection(contents, location);
		}

		/// <summary>The product's actions other than its featured action.</summary>
		public ActionInformationCollection GetActionInformationCollectionExceptFeaturedProductAction(Dictionary<ContentType, int> contents, GeoLocation location, int productId)
		{
			ActionInformation featured = GetFeaturedActionInformation(contents, location, productId);
			var collection = new ActionInformationCollection();
			collection.AddRange(GetActionInformationCollection(contents, location).Where(a => featured == null || a.Action.Id != featured.Action.Id));
			return collection;
		}

		/// <summary>The product's actions with its featured action first.</summary>
		public ActionInformationCollection GetActionInformationCollectionForFeaturedProductAction(Dictionary<ContentType, int> contents, GeoLocation location, int productId)
		{
			var collection = new ActionInformationCollection();
			ActionInformation featured = GetFeaturedActionInformation(contents, location, productId);
			if (featured != null)
			{
				collection.Add(featured);
			}

			collection.AddRange(GetActionInformationCollectionExceptFeaturedProductAction(contents, location, productId));
			return collection;
		}

		/// <summary>The enabled action assignments of the listed items ("1,2") of one content type.</summary>
		public ActionContentCollection GetEnabledActionContent(ContentType contentType, string contentIds)
		{
			return Db.QueryInto<ActionContentCollection, ActionContent>("SELECT * FROM ActionContent WHERE Enabled = 1 AND ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id",
				"@type", contentType, "@ids", contentIds ?? string.Empty);
		}

		/// <summary>The action URLs of the listed items ("1,2") of one content type.</summary>
		public ActionUrlCollection GetEnabledActionUrl(ContentType contentType, string contentIds, GeoLocation location)
		{
			return Db.QueryInto<ActionUrlCollection, ActionUrl>("SELECT * FROM ActionUrl WHERE ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id",
				"@type", contentType, "@ids", contentIds ?? string.Empty);
		}

		public ActionCollection GetActionsForSite(int siteId)
		{
			return Db.QueryInto<ActionCollection, Action>("SELECT * FROM Action WHERE SiteId = @site ORDER BY Id", "@site", siteId);
		}

		/// <summary>The default action of the first content item (model first) that has one.</summary>
		public ActionInformation GetModelDefaultActionInformation(Dictionary<ContentType, int> contents)
		{
			return GetActionContentInformation(contents, "IsDefault");
		}

		public string CreateClickthroughLinkId(int productId, int actionId, int moduleInstanceId, bool isContactLink, bool isFeatured, int modelId)
		{
			return CreateClickthroughLinkId(productId, actionId, moduleInstanceId, isContactLink, isFeatured) + "_m" + modelId.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public Action GetAction(int actionId)
		{
			return GetActionByActionId(actionId);
		}

		public Lead GetLead(int leadId)
		{
			return Db.Single<Lead>("SELECT * FROM Lead WHERE Id = @id", "@id", leadId);
		}

		public LeadForm GetLeadForm(int leadFormId)
		{
			return Db.Single<LeadForm>("SELECT * FROM LeadForm WHERE Id = @id", "@id", leadFormId);
		}

		/// <summary>The lead form of the action for the content item (ContentType.Home/Site: the site), for signed-in users or not; null when none is set.</summary>
		public LeadForm GetLeadForm(int actionId, ContentType contentType, int contentId, bool loggedIn)
		{
			return Db.Single<LeadForm>("SELECT f.* FROM LeadForm f JOIN LeadFormContent c ON c.LeadFormId = f.Id WHERE c.ActionId = @action AND c.ContentType = @type AND c.ContentId = @id AND c.LoggedIn = @loggedIn ORDER BY c.Id LIMIT 1",
				"@action", actionId, "@type", contentType, "@id", contentId, "@loggedIn", loggedIn);
		}

		/// <summary>The lead form for every action and site (a LeadFormContent row of action, type and content 0); null when none is set.</summary>
		public LeadForm GetApplicationLeadForm(bool loggedIn)
		{
			return GetLeadForm(0, ContentType.Unknown, 0, loggedIn);
		}

		/// <summary>How long a lead opens the articles behind it (appSetting ArticleBehindProductLeadCookieDays, 30 days when unset): the time it ends.</summary>
		public System.DateTime ArticleBehindProductLeadCookieExpirationTime
		{
			get
			{
				int days;
				return System.DateTime.Now.AddDays(int.TryParse(System.Configuration.ConfigurationManager.AppSettings["ArticleBehindProductLeadCookieDays"], out days) ? days : 30);
			}
		}

		/// <summary>
		/// Saves a submission: the user (a new one when it has no id) with profile and field values, the login when
		/// createLogin and the submission has one (its password hashed), then the leads for the user, each with the lead field values.
		/// </summary>
		public void SaveLeadInformation(PublicUserInformation userInformation, LeadInformation leadInformation, bool createLogin)
		{
			var userService = ServiceFactory.CreateService<UserService>();
			PublicUser user = userInformation.User;
			if (user.Id == 0)
			{
				user.Id = Db.Insert("INSERT INTO PublicUser (SiteId, Email, Enabled) VALUES (@siteId, @email, @enabled)", "@siteId", user.SiteId, "@email", user.Email, "@enabled", user.Enabled);
			}

			if (createLogin && userInformation.Login != null && userService.GetPublicUserLogin(userInformation.Login.Email, userInformation.Login.SiteId) == null)
			{
				PublicUserLogin login = userInformation.Login;
				login.PublicUserId = user.Id;
				login.Password = userService.HashPassword(login.Password);
				login.Id = Db.Insert("INSERT INTO PublicUserLogin (PublicUserId, SiteId, Email, Password) VALUES (@user, @siteId, @email, @password)",
					"@user", user.Id, "@siteId", login.SiteId, "@email", login.Email, "@password", login.Password);
			}

			if (userInformation.Profile != null)
			{
				userInformation.Profile.PublicUserId = user.Id;
				userService.SavePublicUserProfile(userInformation.Profile);
			}

			foreach (PublicUserFieldInformation field in userInformation.Fields)
			{
				field.UserField.PublicUserId = user.Id;
			}

			userService.SavePublicUserFieldInformation(userInformation.Fields, createLogin);
			foreach (Lead lead in leadInformation.Leads)
			{
				lead.UserId = user.Id;
			}

			SaveLeads(leadInformation.Leads);
			foreach (Lead lead in leadInformation.Leads)
			{
				foreach (LeadFieldInformation field in leadInformation.Fields)
				{
					int leadFieldId = Db.Insert("INSERT INTO LeadField (LeadId, FieldId, FieldValue, IsFieldOption, Enabled) VALUES (@lead, @field, @value, @isOption, @enabled)",
						"@lead", lead.Id, "@field", field.LeadField.FieldId, "@value", field.LeadField.FieldValue, "@isOption", field.LeadField.IsFieldOption, "@enabled", field.LeadField.Enabled);
					foreach (LeadFieldOption option in field.LeadOptions)
					{
						Db.Execute("INSERT INTO LeadFieldOption (LeadFieldId, FieldOptionId, Enabled) VALUES (@field, @option, @enabled)", "@field", leadFieldId, "@option", option.FieldOptionId, "@enabled", option.Enabled);
					}
				}
			}
		}

		public string CreateClickthroughLinkId(int productId, int actionId, int moduleInstanceId)
		{
			return CreateClickthroughLinkId(productId, actionId, moduleInstanceId, false, false);
		}
	}
}
