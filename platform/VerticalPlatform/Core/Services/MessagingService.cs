using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The platform's message queue: messages are stored in the database.</summary>
	public class MessagingService
	{
		public void QueueContentPageViewDetails(ContentPageView pageView)
		{
			pageView.Id = Db.Insert("INSERT INTO ContentPageView (SiteId, ContentTypeId, ContentId, PageId, VendorId, IP, IPNumeric) VALUES (@siteId, @ct, @cid, @pageId, @vendorId, @ip, @ipn)",
				"@siteId", pageView.SiteId, "@ct", pageView.ContentTypeId, "@cid", pageView.ContentId, "@pageId", pageView.PageId, "@vendorId", pageView.VendorId, "@ip", pageView.IP, "@ipn", pageView.IPNumeric);
		}

		public void QueueSearchPerformanceMessage(SearchPerformance entity)
		{
			Db.Execute("INSERT INTO SearchPerformance (AllProductsQueryTime, AllProductsRequestTime, FeaturedProductsQueryTime, FeaturedProductsRequestTime, TotalRenderingTime, AllProductsQuery, FeaturedProductsQuery, AdditionalParameters, Timestamp) VALUES (@apqt, @aprt, @fpqt, @fprt, @trt, @apq, @fpq, @ap, @ts)",
				"@apqt", entity.AllProductsQueryTime, "@aprt", entity.AllProductsRequestTime, "@fpqt", entity.FeaturedProductsQueryTime,
				"@fprt", entity.FeaturedProductsRequestTime, "@trt", entity.TotalRenderingTime, "@apq", entity.AllProductsQuery,
				"@fpq", entity.FeaturedProductsQuery, "@ap", entity.AdditionalParameters, "@ts", entity.Timestamp.ToString("s"));
		}
	}
}
