namespace MelraDex.Web.Providers
{
	/// <summary>A module that supplies the page's breadcrumb trail.</summary>
	public interface IBreadcrumbProvider
	{
		Breadcrumb GetBreadcrumb();
	}
}
