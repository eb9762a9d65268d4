/*
 * Builds contact views for an entity from its Contact rows and their Address, Phone, Email,
 * Website and Url rows. GetContactInformationList returns one ContactInformation per contact.
 * GetVendorContactInformation takes that list and moves to the front the contacts whose first
 * address lies in the location's country. GetContactInformation instead merges the addresses,
 * phones and websites of all the entity's contacts into one object, without e-mails.
 * GetVendorContactAddressInformation returns that merged object only when the vendor has at least
 * one contact.
 */
using System.Linq;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Contact records of vendors with their addresses, phone numbers, e-mail addresses and websites.</summary>
	public class ContactService
	{
		/// <summary>The entity's contacts; those whose address lies in the location's country first (the local office), then the others.</summary>
		public ContactInformationCollection GetVendorContactInformation(ContactEntityType entityType, int entityId, GeoLocation location)
		{
			var collection = new ContactInformationCollection();
			// OrderBy is a stable sort, so each of the two groups keeps the stored contact order.
			collection.AddRange(GetContactInformationList(entityType, entityId).OrderBy(c => IsIn(c, location) ? 0 : 1).ToList());
			return collection;
		}

		private static bool IsIn(ContactInformation contact, GeoLocation location)
		{
			// Only the first address is checked; a contact with no address, or whose country
			// lookup returns null, sorts after the matches.
			Address address = contact.Addresses.Select(a => a.Address).FirstOrDefault();
			Country country = address == null ? null : new LocationService().GetCountry(address.Country);
			// The countries match only when all four Flag values are equal.
			return country != null && country.Flag1 == location.Flag1 && country.Flag2 == location.Flag2 && country.Flag3 == location.Flag3 && country.Flag4 == location.Flag4;
		}

		/// <summary>All the entity's contacts, in the order stored.</summary>
		public ContactInformationCollection GetContactInformationList(ContactEntityType entityType, int entityId)
		{
			var collection = new ContactInformationCollection();
			foreach (Contact contact in Db.Query<Contact>("SELECT * FROM Contact WHERE ContactEntityType = @type AND EntityId = @id ORDER BY Id", "@type", entityType, "@id", entityId))
			{
				var information = new ContactInformation();
				// Each contact costs four further queries, plus one Url lookup per website.
				foreach (Website website in Db.Query<Website>("SELECT * FROM Website WHERE ContactId = @id ORDER BY Id", "@id", contact.Id))
				{
					// Url is whatever Db.Single returns when no Url row has that id.
					information.Websites.Add(new WebsiteInformation { Website = website, Url = Db.Single<Url>("SELECT * FROM Url WHERE Id = @id", "@id", website.UrlId) });
				}

				information.Addresses.AddRange(Db.Query<Address>("SELECT * FROM Address WHERE ContactId = @id ORDER BY Id", "@id", contact.Id).Select(a => new AddressInformation { Address = a }).ToList());
				information.Phones.AddRange(Db.Query<Phone>("SELECT * FROM Phone WHERE ContactId = @id ORDER BY Id", "@id", contact.Id).Select(p => new PhoneInformation { Phone = p }).ToList());
				information.Emails.AddRange(Db.Query<Email>("SELECT * FROM Email WHERE ContactId = @id ORDER BY Id", "@id", contact.Id).Select(e => new EmailInformation { Email = e }).ToList());
				collection.Add(information);
			}

			return collection;
		}

		/// <summary>The addresses, phones and websites of all the entity's contacts.</summary>
		public ContactInformation GetContactInformation(ContactEntityType entityType, int entityId)
		{
			var information = new ContactInformation();
			const string contacts = "SELECT Id FROM Contact WHERE ContactEntityType = @type AND EntityId = @id";
			// The contacts subquery is pasted into each query, so @type and @id are bound again
			// every time.
			information.Addresses.AddRange(Db.Query<Address>("SELECT * FROM Address WHERE ContactId IN (" + contacts + ") ORDER BY Id", "@type", entityType, "@id", entityId).Select(a => new AddressInformation { Address = a }));
			information.Phones.AddRange(Db.Query<Phone>("SELECT * FROM Phone WHERE ContactId IN (" + contacts + ") ORDER BY Id", "@type", entityType, "@id", entityId).Select(p => new PhoneInformation { Phone = p }));
			// Websites are ordered by website id; these WebsiteInformation objects carry only the
			// Url, with no Website.
			information.Websites.AddRange(Db.Query<Url>("SELECT u.* FROM Url u JOIN Website w ON w.UrlId = u.Id WHERE w.ContactId IN (" + contacts + ") ORDER BY w.Id", "@type", entityType, "@id", entityId).Select(u => new WebsiteInformation { Url = u }));
			return information;
		}

		/// <summary>The vendor's contact information; null when the vendor has no contact.</summary>
		public ContactInformation GetVendorContactAddressInformation(int vendorId, GeoLocation location)
		{
			// Db.Scalar gives null when no contact row exists, and only then is null returned.
			return Db.Scalar("SELECT Id FROM Contact WHERE ContactEntityType = @type AND EntityId = @id", "@type", ContactEntityType.Vendor, "@id", vendorId) == null ? null : GetContactInformation(ContactEntityType.Vendor, vendorId);
		}
	}
}
