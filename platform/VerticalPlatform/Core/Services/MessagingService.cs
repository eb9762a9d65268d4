/*
 * Records page views, real-time lead API requests and search timings by inserting one row per call
 * into the ContentPageView, RealTimeLeadApiMessage and SearchPerformance tables through Db. Each
 * method writes at once; nothing is batched or held here, and the methods share no state, so they
 * may be called in any order.
 */
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The platform's message queue: messages are stored in the database.</summary>
	public class MessagingService
	{
		public void QueueContentPageViewDetails(ContentPageView pageView)
		{
			// The value Db.Insert returns is written back to pageView.Id, so the caller's object
			// holds it after the call.
			pageView.Id = Db.Insert("INSERT INTO ContentPageView (SiteId, ContentTypeId, ContentId, PageId, VendorId, IP, IPNumeric) VALUES (@siteId, @ct, @cid, @pageId, @vendorId, @ip, @ipn)",
				"@siteId", pageView.SiteId, "@ct", pageView.ContentTypeId, "@cid", pageView.ContentId, "@pageId", pageView.PageId, "@vendorId", pageView.VendorId, "@ip", pageView.IP, "@ipn", pageView.IPNumeric);
		}

		/// <summary>Queues the lead for its vendor's lead API.</summary>
		public void QueueRealTimeLeadDeploy(VerticalPlatform.Messaging.Models.RealTimeLeadApiMessage message)
		{
			// Db.Execute is used here, so the message object gets no id back.
			Db.Execute("INSERT INTO RealTimeLeadApiMessage (VendorId, SiteId, LeadId, RefererUrl, VendorLeadApiUrl, VisitorKey, VendorApiType) VALUES (@v, @s, @l, @r, @u, @k, @t)",
				"@v", message.VendorId, "@s", message.SiteId, "@l", message.LeadId, "@r", message.RefererUrl, "@u", message.VendorLeadApiUrl, "@k", message.VisitorKey, "@t", message.VendorApiType);
		}

		public void QueueSearchPerformanceMessage(SearchPerformance entity)
		{
			// The "s" format writes the timestamp as sortable text (yyyy-MM-ddTHH:mm:ss, no
			// fraction or zone), so stored values compare in time order as strings.
			Db.Execute("INSERT INTO SearchPerformance (AllProductsQueryTime, AllProductsRequestTime, FeaturedProductsQueryTime, FeaturedProductsRequestTime, TotalRenderingTime, AllProductsQuery, FeaturedProductsQuery, AdditionalParameters, Timestamp) VALUES (@apqt, @aprt, @fpqt, @fprt, @trt, @apq, @fpq, @ap, @ts)",
				"@apqt", entity.AllProductsQueryTime, "@aprt", entity.AllProductsRequestTime, "@fpqt", entity.FeaturedProductsQueryTime,
				"@fprt", entity.FeaturedProductsRequestTime, "@trt", entity.TotalRenderingTime, "@apq", entity.AllProductsQuery,
				"@fpq", entity.FeaturedProductsQuery, "@ap", entity.AdditionalParameters, "@ts", entity.Timestamp.ToString("s"));
		}
	}
}
