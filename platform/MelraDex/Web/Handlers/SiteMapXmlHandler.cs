/*
 * Writes the current site's sitemap.xml: one url entry per page that is the home page or has a
 * URL, placed under the request's host and application path.
 */
using System.Web;
using System.Xml;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

namespace MelraDex.Web.Handlers
{
	/// <summary>Serves the requested site's sitemap.xml: the absolute URL of each of its enabled pages.</summary>
	public class SiteMapXmlHandler : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			Site site = SiteContext.Current.Site;
			// An application at the server root has the path "/", which trims to empty, so the
			// root is just the scheme and host.
			string root = context.Request.Url.GetLeftPart(System.UriPartial.Authority) + context.Request.ApplicationPath.TrimEnd('/');
			context.Response.ContentType = "text/xml";
			using (XmlWriter writer = XmlWriter.Create(context.Response.Output))
			{
				writer.WriteStartElement("urlset", "http://www.sitemaps.org/schemas/sitemap/0.9");
				foreach (Page page in ServiceFactory.CreateService<PageService>().GetPagesBySiteId(site.Id))
				{
					if (page.Id == site.HomepageId || !string.IsNullOrEmpty(page.Url))
					{
						writer.WriteStartElement("url");
						// The home page is listed as the root plus "/", not by its own URL.
						writer.WriteElementString("loc", root + (page.Id == site.HomepageId ? "/" : page.Url));
						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();
			}
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
