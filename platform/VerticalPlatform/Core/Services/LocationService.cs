using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class LocationService
	{
		public Country GetCountryByIsoCode(string isoCode)
		{
			return new CountryDao().GetCountryByIsoCode(isoCode);
		}
	}
}
