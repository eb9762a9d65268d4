using System;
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
	/// friendly URL ("/" for the home page) to ~/Default.aspx. Paths with an extension (files, handlers,
	/// .aspx/.asmx/.ashx) and api/ keep theirs.
	/// </summary>
	public class UrlRewriter : IHttpModule
	{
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
				QueryString = request.QueryString.ToString(),
			};
			SiteContext.Current = siteContext;
			if (!isPageUrl)
			{
				return;
			}

			Page page = path == "/"
				? ServiceFactory.CreateService<PageService>().GetPage(site.HomepageId ?? 0)
				: ServiceFactory.CreateService<PageService>().GetPageByUrl(site.Id, path.TrimEnd('/'));
			if (page == null)
			{
				throw new HttpException(404, "The page '" + path + "' does not exist.");
			}

			siteContext.LoadPage(page.Id, page);
			siteContext.FixedUrl = new FixedUrl { SiteId = site.Id, Url = page.Url, ContentType = ContentType.Page, ContentId = page.Id };
			context.RewritePath("~/Default.aspx", string.Empty, siteContext.QueryString, false);
		}
	}
}
