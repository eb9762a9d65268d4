/*
 * Builds the settings the admin site shows from the assembly file, web.config sections and
 * environment variables. Environment variables win over web.config for Database and
 * ElasticSearchServerUrl.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Reflection;

namespace VerticalPlatform.Core.Constants
{
	/// <summary>Reads the program's settings from web.config and the environment (as ./start sets them).</summary>
	public static class Configuration
	{
		public static ConfigurationInformation GetConfiguration()
		{
			Assembly assembly = typeof(Configuration).Assembly;
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			// This is null when web.config has no connection string of that name; Database is then
			// null unless OBMEMEX_DB is set.
			ConnectionStringSettings connection = ConfigurationManager.ConnectionStrings[Data.Db.ConnectionName];
			// SmtpServer is the network host, or the pickup directory when no host is set.
			// InterceptionEnabled falls back to "False". LastModified is the assembly file's UTC
			// write time in the sortable "s" format.
			return new ConfigurationInformation
			{
				LastModified = File.GetLastWriteTimeUtc(assembly.Location).ToString("s"),
				Database = Environment.GetEnvironmentVariable("OBMEMEX_DB") ?? (connection == null ? null : connection.ConnectionString),
				Version = assembly.GetName().Version.ToString(),
				SmtpServer = string.IsNullOrEmpty(smtp.Network.Host) ? smtp.SpecifiedPickupDirectory.PickupDirectoryLocation : smtp.Network.Host,
				InterceptionEnabled = ConfigurationManager.AppSettings["InterceptionEnabled"] ?? bool.FalseString,
				ElasticSearchServerUrl = Environment.GetEnvironmentVariable("ElasticSearchServerUrl") ?? ConfigurationManager.AppSettings["ElasticSearchServerUrl"],
			};
		}
	}
}
