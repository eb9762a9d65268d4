using System.Web;

namespace MelraDex.Web
{
	/// <summary>The signed-in user of the current request.</summary>
	public class SecurityManager
	{
		/// <summary>The signed-in user's id (the identity's name); 0 when signed out.</summary>
		public int UserId
		{
			get { int id; return IsAuthenticated && int.TryParse(HttpContext.Current.User.Identity.Name, out id) ? id : 0; }
		}

		public bool IsAuthenticated
		{
			get { return HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated; }
		}
	}
}
