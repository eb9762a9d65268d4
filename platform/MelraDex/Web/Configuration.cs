using System.Configuration;

namespace MelraDex.Web
{
	/// <summary>The web layer's settings from web.config's appSettings.</summary>
	public static class Configuration
	{
		/// <summary>Web-analytics code is written only when this is on (and the site's WebAnalyticsEnabled parameter is "True").</summary>
		public static bool WebAnalyticsEnabled
		{
			get { return bool.Parse(ConfigurationManager.AppSettings["WebAnalyticsEnabled"] ?? "false"); }
		}

		public static bool SearchPerformanceMonitoringEnabled
		{
			get
			{
				bool enabled;
				return bool.TryParse(ConfigurationManager.AppSettings["SearchPerformanceMonitoringEnabled"], out enabled) && enabled;
			}
		}

		/// <summary>Ids of the two legacy sites whose lead forms merge into existing users (appSettings DCSiteId, OWebSiteId); 0 when unset.</summary>
		public static int DCSiteId
		{
			get { int id; return int.TryParse(ConfigurationManager.AppSettings["DCSiteId"], out id) ? id : 0; }
		}

		public static int OWebSiteId
		{
			get { int id; return int.TryParse(ConfigurationManager.AppSettings["OWebSiteId"], out id) ? id : 0; }
		}

		/// <summary>The video player account whose players and scripts the pages load.</summary>
		public static string BrightcoveAccountId
		{
			get { return ConfigurationManager.AppSettings["BrightcoveAccountId"]; }
		}

		/// <summary>The secret key of the HMAC that signs a request's access code (shown to a blocked visitor, quoted in feedback).</summary>
		public static string AccessCodeHMACSecretKey
		{
			get { return ConfigurationManager.AppSettings["AccessCodeHMACSecretKey"]; }
		}

		/// <summary>The reCAPTCHA site key (shown in the widget) and secret (sent to the verification service).</summary>
		public static string RecaptchaPublicKey
		{
			get { return ConfigurationManager.AppSettings["RecaptchaPublicKey"]; }
		}

		public static string RecaptchaPrivateKey
		{
			get { return ConfigurationManager.AppSettings["RecaptchaPrivateKey"]; }
		}

		/// <summary>The reCAPTCHA verification service (the environment variable of that name overrides the appSetting; Google's by default).</summary>
		public static string RecaptchaVerifyUrl
		{
			get { return System.Environment.GetEnvironmentVariable("RecaptchaVerifyUrl") ?? ConfigurationManager.AppSettings["RecaptchaVerifyUrl"] ?? "https://www.google.com/recaptcha/api/siteverify"; }
		}

		/// <summary>Pattern of the referrer origins ("https://host:port") the API answers with a CORS header.</summary>
		public static string AllowedApiDomainsRegex
		{
			get { return ConfigurationManager.AppSettings["AllowedApiDomainsRegex"]; }
		}
		/// <summary>When on, the search stand-in's hits are limited to the category's show-in-matrix products.</summary>
		public static bool ConsiderShowInMatrixSetting
		{
			get { return bool.Parse(ConfigurationManager.AppSettings["ConsiderShowInMatrixSetting"] ?? "false"); }
		}
	}
}
