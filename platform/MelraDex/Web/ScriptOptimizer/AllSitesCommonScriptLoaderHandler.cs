using System.Collections.Generic;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The header scripts shared by all sites: every .js file in ~/Scripts/AllSites/.</summary>
	public class AllSitesCommonScriptLoaderHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "application/javascript"; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			return FilesIn(context, "~/Scripts/AllSites/", ".js");
		}
	}
}
