/*
 * Keeps one typed collection per kind of contact detail, each readable and replaceable through its
 * own property.
 */
using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A contact record with its addresses, phone numbers, e-mail addresses and websites.</summary>
	public class ContactInformation
	{
		/// <summary>
		/// All four collections start empty, so callers can add to a new contact at once without
		/// null checks; a setter can still swap one out.
		/// </summary>
		public ContactInformation()
		{
			Websites = new WebsiteInformationCollection();
			Addresses = new AddressInformationCollection();
			Phones = new PhoneInformationCollection();
			Emails = new EmailInformationCollection();
		}

		public WebsiteInformationCollection Websites { get; set; }
		public AddressInformationCollection Addresses { get; set; }
		public PhoneInformationCollection Phones { get; set; }
		public EmailInformationCollection Emails { get; set; }
	}
}
