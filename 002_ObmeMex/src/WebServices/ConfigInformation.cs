/*
 * Holds configuration details as strings for the web services to return. Its implicit conversion
 * copies all six values from the platform's ConfigurationInformation, so that object can be
 * assigned wherever this type is expected.
 */
namespace ObmeMex.WebServices
{
    public class ConfigInformation
    {
        public string LastModified { get; set; }
        public string Database { get; set; }
        public string Version { get; set; }
        public string SmtpServer { get; set; }
        public string InterceptionEnabled { get; set; }
        public string ElasticSearchServerUrl { get; set; }

        /// <summary>
        /// A null argument throws on the first member read.
        /// </summary>
        public static implicit operator ConfigInformation(VerticalPlatform.Core.Constants.ConfigurationInformation configuration)
        {
            return new ConfigInformation
            {
                LastModified = configuration.LastModified, Database = configuration.Database, Version = configuration.Version,
                SmtpServer = configuration.SmtpServer, InterceptionEnabled = configuration.InterceptionEnabled,
                ElasticSearchServerUrl = configuration.ElasticSearchServerUrl,
            };
        }
    }
}
