using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

namespace MelraDex.Web
{
	/// <summary>The current visitor as the site sees them.</summary>
	public class User
	{
		private string _displayName;
		private Country _country;

		public GeoLocation Location { get; set; } = GeoLocation.World;
		public bool Authenticated
		{
			get { return new SecurityManager().IsAuthenticated; }
		}

		public bool PartiallyAuthenticated { get; set; }

		/// <summary>The signed-in user's id; 0 for a visitor who is not signed in.</summary>
		public int UserId
		{
			get { return new SecurityManager().UserId; }
		}

		/// <summary>The name the signed-in user is greeted by (kept in the sign-in).</summary>
		public string DisplayName
		{
			get { return _displayName ?? new SecurityManager().DisplayName; }
			set { _displayName = value; }
		}

		/// <summary>The visitor's country: a signed-in user's profile country; Id 0 while unknown.</summary>
		public Country Country
		{
			get
			{
				if (_country == null)
				{
					int userId = new SecurityManager().UserId;
					PublicUserProfile profile = userId == 0 ? null : ServiceFactory.CreateService<UserService>().GetUserProfile(userId);
					_country = (profile != null && profile.CountryId.HasValue ? ServiceFactory.CreateService<LocationService>().GetCountry(profile.CountryId.Value) : null) ?? new Country();
				}

				return _country;
			}

			set { _country = value; }
		}
	}
}
