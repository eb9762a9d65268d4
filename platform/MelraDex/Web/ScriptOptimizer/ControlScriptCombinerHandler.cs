/*
 * Combines the scripts a page lists in the query's f parameter into one cached JavaScript
 * response, in the listed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>The control scripts a page names in the query (f=~/a.js,~/b.js), as PageBase.AddControlJavaScript collects them.</summary>
	public class ControlScriptCombinerHandler : FileCombinerHandler
	{
		protected override string ContentType
		{
			get { return "application/javascript"; }
		}

		protected override bool CacheOutput
		{
			get { return true; }
		}

		protected override IEnumerable<string> GetFiles(HttpContext context)
		{
			// Only app-relative .js paths pass, so "~/a.js,,/b.js,~/c.css" yields just ~/a.js; an
			// absent f gives an empty response, and a path listed twice is written twice.
			return (context.Request.QueryString["f"] ?? string.Empty)
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Where(file => file.StartsWith("~/", StringComparison.Ordinal) && file.EndsWith(".js", StringComparison.OrdinalIgnoreCase));
		}
	}
}
