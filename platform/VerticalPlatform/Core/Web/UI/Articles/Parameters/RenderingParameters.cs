namespace VerticalPlatform.Core.Web.UI.Articles.Parameters
{
	/// <summary>What the page tells the rendering engine about where a resource is shown.</summary>
	public class RenderingParameters
	{
		public int CurrentSiteId { get; set; }
	}
}
