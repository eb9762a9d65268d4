using System.Collections.Generic;
using VerticalPlatform.BulkEmail.Interfaces;

namespace VerticalPlatform.BulkEmail
{
	/// <summary>Hands out the bulk e-mail provider of a list. The providers' own services cannot be had here: every provider
	/// name gets the site database's mailing lists (DatabaseMailingListManager), which keep what the provider would.</summary>
	public static class BulkEmailFactory
	{
		public static IBulkEmailProvider GetProvider(string provider, Dictionary<string, string> parameters)
		{
			return new DatabaseBulkEmailProvider(provider);
		}

		private class DatabaseBulkEmailProvider : IBulkEmailProvider
		{
			private readonly string _provider;

			public DatabaseBulkEmailProvider(string provider)
			{
				_provider = provider;
			}

			public IMailingListManager GetMailingListManager()
			{
				return new DatabaseMailingListManager(_provider);
			}
		}
	}
}
