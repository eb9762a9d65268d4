using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class UserService
	{
		public CountryCollection GetEnabledCountries()
		{
			return Db.QueryInto<CountryCollection, Country>("SELECT * FROM Country WHERE Enabled = 1 ORDER BY Name");
		}

		public SalutationCollection GetSalutations()
		{
			return Db.QueryInto<SalutationCollection, Salutation>("SELECT * FROM Salutation ORDER BY Id");
		}
	}
}
