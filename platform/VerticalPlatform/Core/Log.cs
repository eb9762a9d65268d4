using System;
using System.IO;
using System.Web.Hosting;

namespace VerticalPlatform.Core
{
	/// <summary>Writes log lines to App_Data/obmemex.log of the hosted site (standard error elsewhere).</summary>
	public static class Log
	{
		private static readonly object Lock = new object();

		public static void Error(Exception exception)
		{
			Write("ERROR", exception.ToString());
		}

		public static void Error(Exception exception, string message)
		{
			Write("ERROR", message + Environment.NewLine + exception);
		}

		public static void Warn(string message)
		{
			Write("WARN", message);
		}

		public static void Information(string message)
		{
			Write("INFO", message);
		}

		private static void Write(string level, string message)
		{
			string line = DateTime.UtcNow.ToString("s") + " " + level + " " + message + Environment.NewLine;
			if (!HostingEnvironment.IsHosted)
			{
				Console.Error.Write(line);
				return;
			}

			lock (Lock)
			{
				File.AppendAllText(HostingEnvironment.MapPath("~/App_Data/obmemex.log"), line);
			}
		}
	}
}
