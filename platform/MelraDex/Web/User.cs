using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web
{
	/// <summary>The current visitor as the site sees them.</summary>
	public class User
	{
		public GeoLocation Location { get; set; } = GeoLocation.World;
		public bool Authenticated
		{
			get { return new SecurityManager().IsAuthenticated; }
		}

		public bool PartiallyAuthenticated { get; set; }
		public string DisplayName { get; set; }
		/// <summary>The visitor's country; Id 0 while unknown.</summary>
		public Country Country { get; set; } = new Country();
	}
}
