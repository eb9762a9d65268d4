using System;
using System.Globalization;
using System.Web;
using System.Web.Security;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web
{
	/// <summary>
	/// The signed-in user. Sign-in is an encrypted forms-authentication ticket in the cookie CookieName: the ticket's
	/// name is the user's id, its user data "{siteId}|{display name}". Made with a user, it signs that user in
	/// (SetAuthenticatedCookie); made without, it reads the current request's sign-in.
	/// </summary>
	public class SecurityManager
	{
		public const string CookieName = ".VPAUTH";
		public const string UserInfoCookieName = "UserInfo";
		public const string ContentBehindLeadCookieName = ".VPLEAD";
		private const string ItemKey = "MelraDex.Web.SecurityManager";
		private readonly int _userId;
		private readonly int _siteId;
		private readonly bool _persistent;
		private string _displayName;

		public SecurityManager()
		{
			FormsAuthenticationTicket ticket = CurrentTicket();
			if (ticket != null)
			{
				string[] data = (ticket.UserData ?? string.Empty).Split(new[] { '|' }, 2);
				int.TryParse(ticket.Name, out _userId);
				int.TryParse(data[0], out _siteId);
				_displayName = data.Length > 1 ? data[1] : null;
				_persistent = ticket.IsPersistent;
			}
		}

		public SecurityManager(int userId, int siteId, string displayName)
		{
			_userId = userId;
			_siteId = siteId;
			_displayName = displayName;
		}

		/// <summary>Greets the user by the profile's first name, else by the e-mail.</summary>
		public SecurityManager(PublicUser user, PublicUserProfile profile)
			: this(user.Id, user.SiteId, profile != null && !string.IsNullOrEmpty(profile.FirstName) ? profile.FirstName : user.Email)
		{
		}

		/// <summary>The signed-in user's id; 0 when signed out.</summary>
		public int UserId
		{
			get { return _userId; }
		}

		public bool IsAuthenticated
		{
			get { return _userId != 0; }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		/// <summary>The request's valid sign-in of the current site (the one set during the request first); null when none.</summary>
		private static FormsAuthenticationTicket CurrentTicket()
		{
			HttpContext context = HttpContext.Current;
			var ticket = context.Items[ItemKey] as FormsAuthenticationTicket;
			HttpCookie cookie = context.Request.Cookies[CookieName];
			if (ticket == null && cookie != null && !string.IsNullOrEmpty(cookie.Value))
			{
				try
				{
					ticket = FormsAuthentication.Decrypt(cookie.Value);
				}
				catch (Exception)
				{
					ticket = null;
				}
			}

			int siteId = SiteContext.Current == null ? 0 : SiteContext.Current.Site.Id;
			return ticket != null && !ticket.Expired && ticket.UserData.StartsWith(siteId.ToString(CultureInfo.InvariantCulture) + "|", StringComparison.Ordinal) ? ticket : null;
		}

		/// <summary>Signs the user in: sets the sign-in cookie (kept after the browser closes when persistent), which
		/// also holds for the rest of the request.</summary>
		public void SetAuthenticatedCookie(bool persistent)
		{
			FormsAuthentication.Initialize();
			int siteId = _siteId != 0 ? _siteId : SiteContext.Current.Site.Id;
			var ticket = new FormsAuthenticationTicket(1, UserId.ToString(CultureInfo.InvariantCulture), DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout),
				persistent, siteId.ToString(CultureInfo.InvariantCulture) + "|" + _displayName, "/");
			var cookie = new HttpCookie(CookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true, Path = "/" };
			if (persistent)
			{
				cookie.Expires = ticket.Expiration;
			}

			HttpContext.Current.Response.Cookies.Set(cookie);
			HttpContext.Current.Items[ItemKey] = ticket;
		}

		/// <summary>
		/// The text encrypted as the sign-in cookie (CookieName) holds it: a ticket named by the text before its first '|', the rest
		/// its user data. A sign-in ("{user id}|{site id}|{display name}") so encrypted signs the user in when sent as the cookie.
		/// </summary>
		public static string Encrypt(string text)
		{
			FormsAuthentication.Initialize();
			string[] parts = text.Split(new[] { '|' }, 2);
			return FormsAuthentication.Encrypt(new FormsAuthenticationTicket(1, parts[0], DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout), false,
				parts.Length > 1 ? parts[1] : string.Empty, "/"));
		}

		/// <summary>Drops the browser's cached user details (cookie UserInfoCookieName) so that they are read again.</summary>
		public void ClearUserInfoCookie()
		{
			HttpContext.Current.Response.Cookies.Set(new HttpCookie(UserInfoCookieName, string.Empty) { Expires = DateTime.Now.AddDays(-1), Path = "/" });
		}

		/// <summary>Remembers (cookie ContentBehindLeadCookieName, encrypted) that the user submitted a lead for the content items ("1,2"), until expires (the browser session when null).</summary>
		public static void SetContentBehindLeadInfoCookie(int userId, int siteId, string contentIds, DateTime? expires)
		{
			var ticket = new FormsAuthenticationTicket(1, userId.ToString(CultureInfo.InvariantCulture), DateTime.Now, expires ?? DateTime.Now.AddDays(1), expires.HasValue,
				siteId.ToString(CultureInfo.InvariantCulture) + "|" + contentIds, "/");
			var cookie = new HttpCookie(ContentBehindLeadCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true, Path = "/" };
			if (expires.HasValue)
			{
				cookie.Expires = expires.Value;
			}

			HttpContext.Current.Response.Cookies.Set(cookie);
		}

		/// <summary>Renews the current user's sign-in with the display name set since.</summary>
		public void UpdateAuthenticatedCookie()
		{
			new SecurityManager(_userId, _siteId, _displayName).SetAuthenticatedCookie(_persistent);
		}
	}
}
