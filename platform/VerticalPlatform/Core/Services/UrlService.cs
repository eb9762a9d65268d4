/*
 * Reads URL data from the database: a Url row by its id, and the website address text found
 * through a vendor's contact records.
 */
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class UrlService
	{
		public Url GetUrlByUrlId(int urlId)
		{
			return Db.Single<Url>("SELECT * FROM Url WHERE Id = @id", "@id", urlId);
		}

		/// <summary>The first website of the vendor's contact records; null when it has none.</summary>
		public string GetProductWebsiteUrl(int productId, int vendorId, GeoLocation location)
		{
			// "First" means the lowest contact Id, then the lowest website Id; the as-cast also
			// gives null when UrlText is NULL.
			return Db.Scalar("SELECT u.UrlText FROM Url u JOIN Website w ON w.UrlId = u.Id JOIN Contact c ON c.Id = w.ContactId WHERE c.EntityId = @id AND c.ContactEntityType = @type ORDER BY c.Id, w.Id LIMIT 1",
				"@id", vendorId, "@type", ContactEntityType.Vendor) as string;
		}
	}
}
