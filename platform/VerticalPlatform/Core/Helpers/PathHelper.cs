using System.IO;
using System.Web.Hosting;

namespace VerticalPlatform.Core.Helpers
{
	public static class PathHelper
	{
		/// <summary>The URL with the file's last write time appended (?v=ticks), so browsers reload a changed file.</summary>
		public static string CacheBust(string url)
		{
			string path = string.IsNullOrEmpty(url) || !HostingEnvironment.IsHosted ? null : HostingEnvironment.MapPath(url);
			return path == null || !File.Exists(path) ? url : url + "?v=" + File.GetLastWriteTimeUtc(path).Ticks;
		}
	}
}
