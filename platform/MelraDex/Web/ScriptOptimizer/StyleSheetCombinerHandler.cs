/*
 * Serves one cached CSS response: the shared sheets from ~/Styles/, then the current site's from
 * ~/Media/{siteId}/Styles/, each group in ordinal name order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The common style sheets (~/Styles/*.css) followed by the site's own (~/Media/{siteId}/Styles/*.css).</summary>
	public class StyleSheetCombinerHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "text/css"; }
		}

		protected override bool CacheOutput
		{
			get { return true; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			// The site's sheets come last, so their rules override shared ones of equal
			// specificity.
			return FilesIn(context, "~/Styles/", ".css")
				.Concat(FilesIn(context, "~/Media/" + SiteContext.Current.Site.Id + "/Styles/", ".css"));
		}
	}
}
