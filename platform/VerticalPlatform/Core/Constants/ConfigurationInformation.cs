namespace VerticalPlatform.Core.Constants
{
	/// <summary>The program's settings that the admin site shows.</summary>
	public class ConfigurationInformation
	{
		public string LastModified { get; set; }
		public string Database { get; set; }
		public string Version { get; set; }
		public string SmtpServer { get; set; }
		public string InterceptionEnabled { get; set; }
		public string ElasticSearchServerUrl { get; set; }
	}
}
