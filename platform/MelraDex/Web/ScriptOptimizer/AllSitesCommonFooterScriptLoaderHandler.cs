using System.Collections.Generic;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The footer scripts shared by all sites: every .js file in ~/Scripts/AllSites/Footer/.</summary>
	public class AllSitesCommonFooterScriptLoaderHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "application/javascript"; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			return FilesIn(context, "~/Scripts/AllSites/Footer/", ".js");
		}
	}
}
