/*
 * Records a click on a stored external link and redirects to it. The uid query value picks the
 * URL, and a click-through with the site, optional vendor and client IP is saved. When both ctid
 * and cid are given, a content page view is also queued for the site that owns that content. Any
 * failure is logged and rethrown, so no redirect happens.
 */
using System;
using System.Globalization;

using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex
{
	public class ExternalLink : PageBase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (!string.IsNullOrEmpty(Request.QueryString["uid"]))
			{
				string url = string.Empty;
				bool generateLinkFromId = false;

				try
				{
					AnalyticsService analyticsService = ServiceFactory.CreateService<AnalyticsService>();
					MessagingService messagingService = ServiceFactory.CreateService<MessagingService>();
					UrlService urlService = ServiceFactory.CreateService<UrlService>();
					// A non-numeric uid makes int.Parse throw, which reaches the catch below and
					// is rethrown.
					Url externalLink = urlService.GetUrlByUrlId(int.Parse(Request.QueryString["uid"], CultureInfo.InvariantCulture));

					// An unknown id ends handling here with no click saved and no redirect.
					if (externalLink == null)
						return;

					PageClickThrough clickThrough = new PageClickThrough();

					clickThrough.SiteId = SiteContext.Current.Site.Id;
					clickThrough.UrlId = externalLink.Id;

					if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
						clickThrough.VendorId = int.Parse(Request.QueryString["vendor"], CultureInfo.InvariantCulture);

					clickThrough.IP = IPAddressHelper.GetRequestIP(this.Request);
					clickThrough.IPNumeric = IPAddressHelper.IPAddressToNumber(clickThrough.IP);

					analyticsService.SavePageClickThrough(clickThrough);

					url = externalLink.UrlText;

					if (!string.IsNullOrEmpty(Request.QueryString["ctid"]) && !string.IsNullOrEmpty(Request.QueryString["cid"]))
					{
						int contentTypeId = int.Parse(Request.QueryString["ctid"], CultureInfo.InvariantCulture);
						int contentId = int.Parse(Request.QueryString["cid"], CultureInfo.InvariantCulture);
						// The page view defaults to the current site; products and articles use
						// the site that owns them, e.g. when ctid casts to ContentType.Article and
						// cid is 12, article 12's SiteId is used.
						int siteId = SiteContext.Current.Site.Id;

						switch ((ContentType)contentTypeId)
						{
							case VerticalPlatform.Core.Data.Entities.ContentType.Product:
								siteId = ServiceFactory.CreateService<ProductService>().GetProduct(contentId).SiteId;
								break;
							case VerticalPlatform.Core.Data.Entities.ContentType.Article:
								siteId = ServiceFactory.CreateService<ArticleService>().GetArticle(contentId).SiteId;
								break;
						}

						ContentPageView pageView = new ContentPageView();

						pageView.ContentId = contentId;
						pageView.ContentTypeId = (ContentType)contentTypeId;
						pageView.SiteId = siteId;
						// No page or vendor is tied to this view, so PageId is 0 and VendorId is
						// null.
						pageView.PageId = 0;
						pageView.VendorId = null;
						pageView.IP = IPAddressHelper.GetRequestIP(this.Request);
						pageView.IPNumeric = IPAddressHelper.IPAddressToNumber(pageView.IP);

						messagingService.QueueContentPageViewDetails(pageView);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
					generateLinkFromId = true;
					throw;
				}

				if (!generateLinkFromId)
					Response.Redirect(url);
			}
		}
	}
}
