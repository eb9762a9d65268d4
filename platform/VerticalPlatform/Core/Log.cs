using System;
using System.IO;
using System.Web.Hosting;

namespace VerticalPlatform.Core
{
	/// <summary>Writes log lines to the file beside the database (OBMEMEX_DB, else App_Data/obmemex.db) named *.log.</summary>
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

		public static void Error(string message)
		{
			Write("ERROR", message);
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
			string database = Environment.GetEnvironmentVariable("OBMEMEX_DB") ?? HostingEnvironment.MapPath("~/App_Data/obmemex.db");
			lock (Lock)
			{
				File.AppendAllText(Path.ChangeExtension(database, ".log"), DateTime.UtcNow.ToString("s") + " " + level + " " + message + Environment.NewLine);
			}
		}
	}
}
