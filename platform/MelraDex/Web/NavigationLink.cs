namespace MelraDex.Web
{
	/// <summary>A link of a breadcrumb trail.</summary>
	public class NavigationLink
	{
		public string DisplayName { get; set; }
		public string NavigateUrl { get; set; }
	}
}
