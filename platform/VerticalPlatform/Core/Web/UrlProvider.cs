using System.Collections.Specialized;
using System.Text;
using System.Web;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;

namespace VerticalPlatform.Core.Web
{
	/// <summary>Builds the URLs of a site's pages (their friendly URL, Page.Url) and content (its FixedUrl row),
	/// with query parameters appended; null when the page or content has no URL.</summary>
	public static class UrlProvider
	{
		/// <summary>The click-tracking URL of a stored external URL (ExternalLink.aspx records the click and redirects).</summary>
		public static string GetExternalUrl(int urlId, int? vendorId, int siteId)
		{
			return VirtualPathUtility.ToAbsolute("~/ExternalLink.aspx?uid=" + urlId + (vendorId.HasValue ? "&vendor=" + vendorId.Value : string.Empty));
		}

		public static string GenerateHomepageUrl()
		{
			return "/";
		}

		public static string GenerateNavigateUrl(string pageName, StringDictionary parameters, int siteId)
		{
			Page page = ServiceFactory.CreateService<SiteService>().GetPage(siteId, pageName);
			return page == null ? null : AppendParametersToUrl(page.Url, parameters);
		}

		public static string GenerateNavigateUrl(int siteId, string pageName, StringDictionary parameters)
		{
			return GenerateNavigateUrl(pageName, parameters, siteId);
		}

		public static string GenerateNavigateUrl(int siteId, PFCPageNames pageName)
		{
			return GenerateNavigateUrl(pageName.ToString(), null, siteId);
		}

		public static string GenerateNavigateUrl(FixedUrl fixedUrl, int siteId)
		{
			return fixedUrl.Url;
		}

		public static string GenerateNavigateUrl(FixedUrl fixedUrl, StringDictionary parameters, int siteId)
		{
			return AppendParametersToUrl(fixedUrl.Url, parameters);
		}

		public static string GenerateNavigateUrl(ContentType contentType, int contentId, int siteId)
		{
			return GenerateNavigateUrl(contentType, contentId, null, siteId);
		}

		/// <summary>A page's friendly URL, or the content's fixed URL on the site.</summary>
		public static string GenerateNavigateUrl(ContentType contentType, int contentId, StringDictionary parameters, int siteId)
		{
			string url;
			if (contentType == ContentType.Page)
			{
				Page page = ServiceFactory.CreateService<PageService>().GetPage(contentId);
				url = page == null ? null : page.Url;
			}
			else
			{
				url = (string)Db.Scalar("SELECT Url FROM FixedUrl WHERE SiteId = @siteId AND ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1",
					"@siteId", siteId, "@type", contentType, "@id", contentId);
			}

			return url == null ? null : AppendParametersToUrl(url, parameters);
		}

		/// <summary>The content item's URL on the current site.</summary>
		public static string GenerateNavigateUrlForCurrentSite(ContentType contentType, int contentId, StringDictionary parameters = null)
		{
			return GenerateNavigateUrl(contentType, contentId, parameters, MelraDex.Web.SiteContext.Current.Site.Id);
		}

		public static string GenerateNavigateUrlForCurrentSite(ContentType contentType, int contentId, StringDictionary parameters, int siteId)
		{
			return GenerateNavigateUrl(contentType, contentId, parameters, siteId);
		}

		/// <summary>The site's address on its primary host name ("http://host"); null when the site has no host name.</summary>
		public static string GetSiteUrl(int siteId)
		{
			object host = Db.Scalar("SELECT HttpAliasName FROM HttpAlias WHERE SiteId = @site ORDER BY IsPrimary DESC, Id LIMIT 1", "@site", siteId);
			return host == null ? null : "http://" + host;
		}

		/// <summary>The absolute URL of the site's page of that name; null when the site has no such page or no host name.</summary>
		public static string GenerateFullNavigateUrl(string pageName, StringDictionary parameters, int siteId)
		{
			string siteUrl = GetSiteUrl(siteId);
			string pageUrl = GenerateNavigateUrl(pageName, parameters, siteId);
			return siteUrl == null || pageUrl == null ? null : siteUrl + pageUrl;
		}

		/// <summary>The absolute URL (http://{primary host name of its site}{fixed URL}) of content of any site; null when it has no URL.</summary>
		public static string GenerateFullNavigateUrl(ContentType contentType, int contentId, StringDictionary parameters)
		{
			FixedUrl fixedUrl = Db.Single<FixedUrl>("SELECT * FROM FixedUrl WHERE ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1", "@type", contentType, "@id", contentId);
			object host = fixedUrl == null ? null : Db.Scalar("SELECT HttpAliasName FROM HttpAlias WHERE SiteId = @site ORDER BY IsPrimary DESC, Id LIMIT 1", "@site", fixedUrl.SiteId);
			return host == null ? null : "http://" + host + AppendParametersToUrl(fixedUrl.Url, parameters);
		}

		public static string GenerateNavigateUrlFromFixedUrl(string fixedUrl, StringDictionary parameters, int siteId)
		{
			return AppendParametersToUrl(fixedUrl, parameters);
		}

		/// <summary>A sub-home is the home page showing that sub-home (query "shid").</summary>
		public static string GenerateNavigateUrl(SubHome subHome)
		{
			return GenerateHomepageUrl() + "?shid=" + subHome.Id;
		}

		/// <summary>Whether a URL stays on the site: a path on this host, or an absolute URL to one of the site's host names.</summary>
		public static bool IsLocalUrl(this string url, int siteId)
		{
			if (string.IsNullOrEmpty(url))
			{
				return false;
			}

			// A path is judged before Uri reads it: Mono reads "/path" as an absolute file: URI.
			if (url.StartsWith("/"))
			{
				return !url.StartsWith("//");
			}

			System.Uri uri;
			return System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)
				&& System.Convert.ToInt32(VerticalPlatform.Core.Data.Db.Scalar("SELECT COUNT(*) FROM HttpAlias WHERE SiteId = @siteId AND lower(HttpAliasName) = lower(@host)", "@siteId", siteId, "@host", uri.Host)) > 0;
		}

		/// <summary>Appends the parameters as a query string (values URL-encoded), after "?" or "&amp;".</summary>
		public static string AppendParametersToUrl(string url, StringDictionary parameters)
		{
			if (parameters == null || parameters.Count == 0)
			{
				return url;
			}

			var builder = new StringBuilder(url);
			foreach (string key in parameters.Keys)
			{
				builder.Append(builder.ToString().Contains("?") ? "&" : "?").Append(key).Append('=').Append(HttpUtility.UrlEncode(parameters[key]));
			}

			return builder.ToString();
		}
	}
}
