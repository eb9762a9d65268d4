using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;

namespace VerticalPlatform.Core.Services
{
	public class SiteService
	{
		/// <summary>The site's menu actions (login, logout, create account, profile).</summary>
		public System.Collections.Generic.List<MenuAction> GetMenuActionListBySiteId(int siteId)
		{
			return Db.Query<MenuAction>("SELECT * FROM MenuAction WHERE SiteId = @siteId ORDER BY Id", "@siteId", siteId);
		}

		public Site GetSite(int siteId)
		{
			return Db.Single<Site>("SELECT * FROM Site WHERE Id = @id", "@id", siteId);
		}

		/// <summary>The site bound to a host name through its HTTP aliases; null when none is.</summary>
		public Site GetSiteByHttpAlias(string httpAliasName)
		{
			return Db.Single<Site>("SELECT s.* FROM Site s JOIN HttpAlias a ON a.SiteId = s.Id WHERE lower(a.HttpAliasName) = lower(@alias)", "@alias", httpAliasName);
		}

		/// <summary>The site's primary HTTP alias; null when none is marked primary.</summary>
		public HttpAlias GetPrimaryHttpAlias(int siteId)
		{
			return Db.Single<HttpAlias>("SELECT * FROM HttpAlias WHERE SiteId = @siteId AND IsPrimary = 1 ORDER BY Id LIMIT 1", "@siteId", siteId);
		}

		public HttpAliasCollection GetHttpAliasCollectionBySiteId(int siteId)
		{
			return Db.QueryInto<HttpAliasCollection, HttpAlias>("SELECT * FROM HttpAlias WHERE SiteId = @siteId ORDER BY Id", "@siteId", siteId);
		}

		/// <summary>Whether the site keeps a sign-in after the browser closes (its PersistLogin parameter is "True").</summary>
		public bool PersistLogin(int siteId)
		{
			SiteParameter parameter = GetSiteParameter(siteId, ParameterType.PersistLogin);
			return parameter != null && string.Equals(parameter.ParameterValue, bool.TrueString, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The days a kept sign-in cookie lasts (the site's AuthenticationCookieExpirationPeriod parameter); 0 when not set.</summary>
		public int GetAuthenticationCookieExpirationPeriod(int siteId)
		{
			SiteParameter parameter = GetSiteParameter(siteId, ParameterType.AuthenticationCookieExpirationPeriod);
			int days;
			return parameter != null && int.TryParse(parameter.ParameterValue, out days) ? days : 0;
		}

		public SiteParameter GetSiteParameter(int siteId, ParameterType parameterType)
		{
			return Db.Single<SiteParameter>("SELECT * FROM SiteParameter WHERE SiteId = @siteId AND ParameterType = @type", "@siteId", siteId, "@type", parameterType);
		}

		/// <summary>The site's page of the given name; null when there is none.</summary>
		public Page GetPage(int siteId, string pageName)
		{
			return Db.Single<Page>("SELECT * FROM Page WHERE SiteId = @siteId AND Name = @name", "@siteId", siteId, "@name", pageName);
		}

		/// <summary>The HMAC-SHA256 of the value with the key, as lowercase hex.</summary>
		public string GetHmacKey(string value, string key)
		{
			using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key ?? string.Empty)))
			{
				return System.BitConverter.ToString(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty))).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		public SiteParameterCollection GetSiteParameterListBySiteId(int siteId)
		{
			return Db.QueryInto<SiteParameterCollection, SiteParameter>("SELECT * FROM SiteParameter WHERE SiteId = @id", "@id", siteId);
		}

		/// <summary>Adds the site's parameters to the set.</summary>
		public void SetSiteParameters(VerticalPlatform.Core.Data.CompositeEntities.Parameters parameters, int siteId)
		{
			parameters.SiteParameters.AddRange(Db.Query<SiteParameter>("SELECT * FROM SiteParameter WHERE SiteId = @id", "@id", siteId));
		}
	}
}
