using System.Collections.Generic;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The requested site's own scripts: every .js file in ~/Media/{siteId}/Scripts/.</summary>
	public class SiteSpecificHeaderScriptHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "application/javascript"; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			return FilesIn(context, "~/Media/" + SiteContext.Current.Site.Id + "/Scripts/", ".js");
		}
	}
}
