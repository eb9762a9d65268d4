using System.IO;
using System.Web;

namespace MelraDex.Web.Handlers
{
	/// <summary>Serves the requested site's robots.txt: ~/Media/{siteId}/robots.txt when the site has one, else allow-all with the sitemap's URL.</summary>
	public class RobotsTxtHandler : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = "text/plain";
			string path = context.Server.MapPath("~/Media/" + SiteContext.Current.Site.Id + "/robots.txt");
			if (File.Exists(path))
			{
				context.Response.WriteFile(path);
				return;
			}

			string root = context.Request.Url.GetLeftPart(System.UriPartial.Authority) + context.Request.ApplicationPath.TrimEnd('/');
			context.Response.Write("User-agent: *\nDisallow:\nSitemap: " + root + "/sitemap.xml\n");
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
