using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace MelraDex.Web.ScriptOptimizer
{
	/// <summary>Serves the files a subclass names, one after another, under its content type.</summary>
	public abstract class FileCombinerHandler : IHttpHandler
	{
		protected abstract string ContentType { get; }

		/// <summary>App-relative paths of the files to combine, in order.</summary>
		protected abstract IEnumerable<string> GetFiles(HttpContext context);

		/// <summary>The app-relative paths of the files with the given extension in a folder, by name.</summary>
		protected static IEnumerable<string> FilesIn(HttpContext context, string folder, string extension)
		{
			string path = context.Server.MapPath(folder);
			if (!Directory.Exists(path))
			{
				return Enumerable.Empty<string>();
			}

			return Directory.GetFiles(path, "*" + extension).Select(Path.GetFileName)
				.OrderBy(name => name, System.StringComparer.Ordinal).Select(name => folder + name);
		}

		/// <summary>True where the server keeps the combined output (per host and query) until the admin site
		/// clears it (CacheService.ClearMinifierOutputCache).</summary>
		protected virtual bool CacheOutput
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = ContentType;
			if (CacheOutput)
			{
				context.Response.Cache.SetCacheability(HttpCacheability.Server);
				context.Response.Cache.SetExpires(System.DateTime.Now.AddDays(1));
				context.Response.Cache.VaryByParams["*"] = true;
				context.Response.Cache.SetVaryByCustom("SiteId");
				// Mono's output cache module stores only responses marked cached (its pages mark theirs), and replays
				// only the headers of the Headers collection.
				System.Reflection.PropertyInfo isCached = typeof(HttpResponse).GetProperty("IsCached", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				if (isCached != null)
				{
					isCached.SetValue(context.Response, true);
					context.Response.Headers.Add("Content-Type", ContentType);
				}
			}

			foreach (string file in GetFiles(context))
			{
				string path = context.Server.MapPath(file);
				if (File.Exists(path))
				{
					context.Response.Write("/* " + file + " */\n" + File.ReadAllText(path) + "\n");
				}
				else
				{
					context.Response.Write("/* not found: " + file + " */\n");
				}
			}
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
