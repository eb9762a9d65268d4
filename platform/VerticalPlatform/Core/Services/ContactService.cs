using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Contact records of vendors with their websites.</summary>
	public class ContactService
	{
		public ContactInformationCollection GetVendorContactInformation(ContactEntityType entityType, int entityId, GeoLocation location)
		{
			var collection = new ContactInformationCollection();
			foreach (Contact contact in Db.Query<Contact>("SELECT * FROM Contact WHERE ContactEntityType = @type AND EntityId = @id ORDER BY Id", "@type", entityType, "@id", entityId))
			{
				var information = new ContactInformation();
				foreach (Website website in Db.Query<Website>("SELECT * FROM Website WHERE ContactId = @id ORDER BY Id", "@id", contact.Id))
				{
					information.Websites.Add(new WebsiteInformation { Url = Db.Single<Url>("SELECT * FROM Url WHERE Id = @id", "@id", website.UrlId) });
				}

				collection.Add(information);
			}

			return collection;
		}
	}
}
