using MelraDex.Web;

namespace VerticalPlatform.Core.Web.Providers
{
	/// <summary>A module that contributes values to the page's web-analytics code.</summary>
	public interface IWebAnalyticsProvider
	{
		WebAnalytics GetWebAnalytics();
	}
}
