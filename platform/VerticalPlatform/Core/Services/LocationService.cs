using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data;

namespace VerticalPlatform.Core.Services
{
	public class LocationService
	{
		public Country GetCountryByIsoCode(string isoCode)
		{
			return new CountryDao().GetCountryByIsoCode(isoCode);
		}

		/// <summary>The country of that id; null when none.</summary>
		public Country GetCountry(int countryId)
		{
			return Db.Single<Country>("SELECT * FROM Country WHERE Id = @id", "@id", countryId);
		}

		/// <summary>The enabled countries, by name.</summary>
		public Data.Collections.CountryCollection GetCountries()
		{
			return Db.QueryInto<Data.Collections.CountryCollection, Country>("SELECT * FROM Country WHERE Enabled = 1 ORDER BY Name");
		}

		/// <summary>The currency's symbol ("$"); null when the currency is unknown.</summary>
		public string GetCurrencySymbol(int currencyId, int countryId)
		{
			return Db.Scalar("SELECT Symbol FROM Currency WHERE Id = @id", "@id", currencyId) as string;
		}

	}
}
