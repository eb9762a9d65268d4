using System.Web;

namespace MelraDex.Web.Providers
{
	/// <summary>A site-map node for one of the site's pages; its key is the page's name.</summary>
	public class VPSiteMapNode : SiteMapNode
	{
		public VPSiteMapNode(SiteMapProvider provider, string key, string url, string title) : base(provider, key, url, title)
		{
		}

		public int PageId { get; set; }
		public string NavigationTitle { get; set; }
		public bool Visible { get; set; }
		public bool LogIntoView { get; set; }
		public string NavigateUrl { get; set; }
	}
}
