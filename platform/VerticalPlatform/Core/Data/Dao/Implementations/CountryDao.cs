using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Dao.Implementations
{
	public class CountryDao
	{
		/// <summary>The country of that ISO code ("US"); null when none.</summary>
		public Country GetCountryByIsoCode(string isoCode)
		{
			return Db.Single<Country>("SELECT * FROM Country WHERE upper(IsoCode) = upper(@code)", "@code", isoCode);
		}
	}
}
