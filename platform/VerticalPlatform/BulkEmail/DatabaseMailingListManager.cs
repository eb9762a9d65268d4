/*
 * Keeps each list's subscribers as MailingListSubscriber rows, keyed by the provider name given at
 * construction, the list id and the e-mail. E-mails are compared in lower case, so "A@x" and "a@x"
 * match the same row. ChangeUserSubscription updates a matching row or inserts one.
 * UpdateSubscriberEmail only rewrites an existing row.
 */
using VerticalPlatform.BulkEmail.Interfaces;
using VerticalPlatform.Core.Data;

namespace VerticalPlatform.BulkEmail
{
	/// <summary>Stands in for a bulk e-mail provider's mailing lists: subscribers are rows of MailingListSubscriber (provider, list, e-mail).</summary>
	public class DatabaseMailingListManager : IMailingListManager
	{
		private readonly string _provider;

		public DatabaseMailingListManager(string provider)
		{
			_provider = provider;
		}

		public void ChangeUserSubscription(string listId, string email, string name, bool subscribe)
		{
			// Execute's result is compared with zero, so it is taken as the count of rows updated.
			// A first subscribe for a list finds no row and falls through to the insert. A later
			// call for the same e-mail updates Name and Subscribed.
			if (Db.Execute("UPDATE MailingListSubscriber SET Name = @name, Subscribed = @subscribed WHERE Provider = @provider AND ListId = @list AND lower(Email) = lower(@email)",
				"@name", name, "@subscribed", subscribe, "@provider", _provider, "@list", listId, "@email", email) == 0)
			{
				Db.Execute("INSERT INTO MailingListSubscriber (Provider, ListId, Email, Name, Subscribed) VALUES (@provider, @list, @email, @name, @subscribed)",
					"@provider", _provider, "@list", listId, "@email", email, "@name", name, "@subscribed", subscribe);
			}
		}

		public void UpdateSubscriberEmail(string listId, string oldEmail, string newEmail, string name)
		{
			// When no row matches the old e-mail, nothing changes and no row is inserted.
			Db.Execute("UPDATE MailingListSubscriber SET Email = @new, Name = @name WHERE Provider = @provider AND ListId = @list AND lower(Email) = lower(@old)",
				"@new", newEmail, "@name", name, "@provider", _provider, "@list", listId, "@old", oldEmail);
		}
	}
}
