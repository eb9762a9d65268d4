/*
 * Serves every .js file in ~/Scripts/, in ordinal name order, as one combined script.
 */
using System.Collections.Generic;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The site's common scripts: every .js file in ~/Scripts/.</summary>
	public class CommonScriptCombinerHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "application/javascript"; }
		}

		/// <summary>
		/// On, so the combined output is kept in the server cache per site and query.
		/// </summary>
		protected override bool CacheOutput
		{
			get { return true; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			return FilesIn(context, "~/Scripts/", ".js");
		}
	}
}
