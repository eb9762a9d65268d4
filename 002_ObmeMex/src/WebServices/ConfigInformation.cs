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
    }
}
