using System.Collections.Generic;

namespace MelraDex.Web.Providers
{
	/// <summary>A module's breadcrumb: its trail of links and how the current page shows with it.</summary>
	public class Breadcrumb
	{
		public List<NavigationLink> NavigationLinkList { get; } = new List<NavigationLink>();
		/// <summary>Site-map key (page name) of the page shown as the current page; null for the requested page.</summary>
		public string CurrentPage { get; set; }
		public string CurrentPageTitle { get; set; }
		public bool IsDisplayCurrentPageAtTheEnd { get; set; }
		public bool IsDisplayLastItemAsLink { get; set; }
		public bool IsHideCurrentPage { get; set; }
	}
}
