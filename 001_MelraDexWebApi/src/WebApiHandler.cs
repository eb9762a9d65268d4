namespace MelraDex.Web.Api
{
	using System;
	using System.Web;

	/// <summary>
	/// Serves the APIs under the application's /api/ path (registered for api/*/*/* in web.config).
	/// </summary>
	public class WebApiHandler : ApiHandler
	{
		protected override Uri GenerateBaseUri()
		{
			return new Uri(HttpContext.Current.Request.Url, VirtualPathUtility.ToAbsolute("~/api/"));
		}
	}
}
