using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Click tracking: records are stored in the database.</summary>
	public class AnalyticsService
	{
		public void SavePageClickThrough(PageClickThrough clickThrough)
		{
			clickThrough.Id = Db.Insert("INSERT INTO PageClickThrough (SiteId, UrlId, VendorId, IP, IPNumeric) VALUES (@siteId, @urlId, @vendorId, @ip, @ipn)",
				"@siteId", clickThrough.SiteId, "@urlId", clickThrough.UrlId, "@vendorId", clickThrough.VendorId, "@ip", clickThrough.IP, "@ipn", clickThrough.IPNumeric);
		}
	}
}
