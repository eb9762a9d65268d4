using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using VerticalPlatform.Caching;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

namespace MelraDex.Web.Rewriter
{
	/// <summary>
	/// Finds the request's site by its host (the site's HTTP aliases) and fills SiteContext; rewrites a page's
	/// friendly URL ("/" for the home page) or a content item's fixed URL to ~/Default.aspx. Paths with an extension (files, handlers,
	/// .aspx/.asmx/.ashx) and api/ keep theirs.
	/// </summary>
	public class UrlRewriter : IHttpModule
	{
		private static readonly Dictionary<ContentType, string> ContentQueryKeys = new Dictionary<ContentType, string>
		{
			{ ContentType.Article, "aid" }, { ContentType.Product, "pid" }, { ContentType.Vendor, "vendor" }, { ContentType.Category, "catid" },
		};

		public void Init(HttpApplication context)
		{
			context.BeginRequest += OnBeginRequest;
		}

		public void Dispose()
		{
		}

		public static SiteInformation GetCurrentSiteInformation()
		{
			string host = HttpContext.Current.Request.Url.Host;
			var siteService = ServiceFactory.CreateService<SiteService>();
			// The host's binding is kept in the cache (key "HttpAlias:{host}"); the site's row is read on each request.
			Site bound = Cache.Instance.Get("HttpAlias:" + host, () => siteService.GetSiteByHttpAlias(host));
			return new SiteInformation { Site = bound == null ? null : siteService.GetSite(bound.Id) };
		}

		private static void OnBeginRequest(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication)sender).Context;
			HttpRequest request = context.Request;
			// The path the browser asked for (the server may already have mapped "/" to its default document).
			string path = VirtualPathUtility.ToAppRelative(request.RawUrl.Split('?')[0]).Substring(1);
			// A web service's method ("/WebServices/X.asmx/Method") comes as path info after the file's extension.
			bool isPageUrl = Path.GetExtension(path) == string.Empty && request.PathInfo.Length == 0 && !path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase);

			Site site = GetCurrentSiteInformation().Site;
			if (site == null)
			{
				if (isPageUrl)
				{
					throw new SiteNotFoundException("No site is bound to the host '" + request.Url.Host + "'.");
				}

				return;
			}

			var siteContext = new SiteContext
			{
				Site = site,
				Url = request.Url.GetLeftPart(UriPartial.Authority) + request.RawUrl,
				// The query as the browser sent it, still encoded: Mono's Request.QueryString.ToString() gives the decoded values.
				QueryString = request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : string.Empty,
			};
			SiteContext.Current = siteContext;
			if (!isPageUrl)
			{
				return;
			}

			Page page = path == "/"
				? ServiceFactory.CreateService<PageService>().GetPage(site.HomepageId ?? 0)
				: ServiceFactory.CreateService<PageService>().GetPageByUrl(site.Id, path.TrimEnd('/'));
			FixedUrl fixedUrl = page == null ? null : new FixedUrl { SiteId = site.Id, Url = page.Url, ContentType = ContentType.Page, ContentId = page.Id };
			string contentKey;
			if (page == null)
			{
				// A content item's fixed URL, or its parameterized form "/pfu/{fixed URL id}/soids/{option ids}/{names}",
				// shows the page it names, with the item's id (and the options) under the keys its modules read.
				string[] segments = path.Split('/');
				int fixedUrlId = 0;
				bool parameterized = segments.Length > 4 && segments[1] == "pfu" && segments[3] == "soids" && int.TryParse(segments[2], out fixedUrlId);
				var fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
				fixedUrl = parameterized ? fixedUrlService.GetFixedUrl(fixedUrlId) : fixedUrlService.GetFixedUrl(path.TrimEnd('/'));
				if (fixedUrl != null && fixedUrl.SiteId == site.Id && ContentQueryKeys.TryGetValue(fixedUrl.ContentType, out contentKey))
				{
					page = ServiceFactory.CreateService<PageService>().GetPage(fixedUrl.PageId);
					siteContext.QueryString = contentKey + "=" + fixedUrl.ContentId + (parameterized ? "&soids=" + segments[4] : string.Empty) +
						(siteContext.QueryString.Length == 0 ? string.Empty : "&" + siteContext.QueryString);
				}
			}

			if (page == null)
			{
				throw new HttpException(404, "The page '" + path + "' does not exist.");
			}

			int lockedFixedUrlId = GetLockedFixedUrlId(request, site.Id, page.Url);
			if (lockedFixedUrlId != 0)
			{
				page = ServiceFactory.CreateService<SiteService>().GetPage(site.Id, "PasswordProtected");
				if (page == null)
				{
					throw new HttpException(403, "The page '" + path + "' is password protected.");
				}

				siteContext.QueryString = "fuid=" + lockedFixedUrlId;
			}

			siteContext.LoadPage(page.Id, page);
			siteContext.FixedUrl = fixedUrl;
			context.RewritePath("~/Default.aspx", string.Empty, siteContext.QueryString, false);
		}

		/// <summary>
		/// The id of the site's fixed URL of the page when it has a "Password" setting that the browser does not hold; 0 otherwise.
		/// The browser holds it as the password prompt's script keeps it: cookie "fuid_{id}", the password encrypted
		/// (SecurityManager.Encrypt, as AjaxService.AuthenticateFixedUrlPassword hands it out).
		/// </summary>
		private static int GetLockedFixedUrlId(HttpRequest request, int siteId, string url)
		{
			var fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
			FixedUrl fixedUrl = fixedUrlService.GetFixedUrl(url);
			FixedUrlSetting password = fixedUrl == null ? null : fixedUrlService.GetFixedUrlSettingByFixedUrlIdAndSettingKey(fixedUrl.Id, "Password", siteId);
			if (password == null)
			{
				return 0;
			}

			HttpCookie cookie = request.Cookies["fuid_" + fixedUrl.Id];
			try
			{
				System.Web.Security.FormsAuthenticationTicket ticket = cookie == null ? null : System.Web.Security.FormsAuthentication.Decrypt(cookie.Value);
				return ticket != null && !ticket.Expired && ticket.Name == password.FixedUrlSettingValue ? 0 : fixedUrl.Id;
			}
			catch (Exception)
			{
				return fixedUrl.Id;
			}
		}
	}
}
