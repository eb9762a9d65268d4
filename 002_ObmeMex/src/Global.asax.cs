/*
 * Handles application-wide errors and per-site output caching. Application_Error finds the current
 * site from the site context or, failing that, from the URL rewriter. Site-not-found errors go to
 * a warning log, HTTP errors to LogHttpExceptions and all others to the site's unhandled-error
 * page. Without a resolved site, errors are logged but the server error is not cleared.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;

using VerticalPlatform.Core;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.Rewriter;

namespace ObmeMex
{
	public class Global : System.Web.HttpApplication
	{
		public override string GetVaryByCustomString(HttpContext context, string custom)
		{
			// A cache entry varying by "SiteId" is keyed by the current site's id, so sites
			// sharing a page get separate cached copies.
			if (custom == "SiteId")
				return SiteContext.Current.Site.Id.ToString(CultureInfo.InvariantCulture);
			else
				return base.GetVaryByCustomString(context, custom);
		}

		protected void Application_Error(Object sender, EventArgs e)
		{
			Exception exception = Server.GetLastError().GetBaseException();
			Site currentSite = null;
			bool isHandled = false;

			// The error can occur before a site context is set, so the site is resolved from the
			// request URL; a data failure there leaves the site null.
			if (SiteContext.Current == null)
			{
				try
				{
					SiteInformation siteInformation = UrlRewriter.GetCurrentSiteInformation();

					if (siteInformation != null && siteInformation.Site != null)
						currentSite = siteInformation.Site;
				}
				catch (DataException dataException)
				{
					Log.Error(dataException);
				}
			}
			else
				currentSite = SiteContext.Current.Site;

			//Ignore SiteNotFoundExceptions.
			if (exception is SiteNotFoundException)
			{
				Log.Warn(exception.ToString());
				isHandled = true;
			}
			else
			{
				HttpException httpException = exception as HttpException;

				if (httpException != null)
					isHandled = LogHttpExceptions(httpException, currentSite);
			}

			if (!isHandled)
			{
				Log.Error(exception);
				isHandled = RedirectToUnhandledErrorPage(currentSite);
			}
		}

		private bool LogHttpExceptions(HttpException httpException, Site site)
		{
			bool isHandled = false;
			bool isMediaLocationNotFoundError = false;

			Log.Warn(httpException.ToString());

			if (site != null)
			{
				bool exceptionOccurred = false;

				// Either a 404 code or a message containing "does not exist" counts as a missing
				// page.
				if (httpException.ErrorCode == 404 || httpException.Message.ToLowerInvariant().Contains("does not exist"))
				{
					string navigateUrl = string.Empty;

					try
					{
						// Missing files under /Media/ get a 404 with the placeholder image, if it
						// exists, instead of a redirect to an HTML page.
						if (Request.RawUrl.Contains("/Media/"))
						{
							Server.ClearError();
							Response.StatusCode = 404;

							if (System.IO.File.Exists(Server.MapPath("~/MediaNotFound.jpg")))
							{
								Response.ContentType = "image/JPEG";
								Response.WriteFile("~/MediaNotFound.jpg");
							}

							Response.End();
							isMediaLocationNotFoundError = true;
							isHandled = true;
						}
						else
							navigateUrl = UrlProvider.GenerateNavigateUrl(site.Id, "PageNotFoundError", null);
					}
					catch (DataException dataException)
					{
						Log.Error(dataException);
						exceptionOccurred = true;
					}

					// The redirect runs only when the not-found URL was generated; after a data
					// failure isHandled stays false, so the caller logs the error and tries the
					// unhandled-error page.
					if (!exceptionOccurred && !isMediaLocationNotFoundError)
					{
						Server.ClearError();
						Response.Redirect(navigateUrl);
						isHandled = true;
					}
				}
				else if (httpException.ErrorCode == 403 || httpException.Message.ToLowerInvariant().Contains("forbidden access"))
				{
					Server.ClearError();
					Response.Redirect(UrlProvider.GenerateNavigateUrl(site.Id, "ForbiddenAccess", null));
					isHandled = true;
				}
				else if (httpException.ErrorCode == 500)
				{
					Server.ClearError();
					// The static page sits under the site's media folder, e.g. site 7 redirects to
					// ~/Media/7/ErrorPages/InternalServerError.htm.
					Response.Redirect("~/Media/" + site.Id.ToString(CultureInfo.InvariantCulture) + "/ErrorPages/InternalServerError.htm");
					isHandled = true;
				}
				else
				{
					Server.ClearError();
					// Other HTTP errors keep their status code and send only the encoded message
					// as the body.
					Response.StatusCode = httpException.GetHttpCode();
					Response.Write(HttpUtility.HtmlEncode(httpException.Message));
					Response.End();
					isHandled = true;
				}
			}

			return isHandled;
		}

		private bool RedirectToUnhandledErrorPage(Site site)
		{
			bool isHandled = false;
			bool canRedirect = false;
			string navigateUrl = string.Empty;

			if (site != null)
			{
				try
				{
					// A data failure here leaves canRedirect false, so the method returns false
					// and the error is not cleared.
					navigateUrl = UrlProvider.GenerateNavigateUrl(site.Id, "UnhandledError", null);
					canRedirect = true;
				}
				catch (DataException dataException)
				{
					Log.Error(dataException);
				}
			}

			if (canRedirect)
			{
				Server.ClearError();
				Response.Redirect(navigateUrl);
				isHandled = true;
			}

			return isHandled;
		}
	}
}
