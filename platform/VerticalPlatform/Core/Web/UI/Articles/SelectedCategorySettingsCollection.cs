namespace VerticalPlatform.Core.Web.UI.Articles
{
	public class SelectedCategorySettingsCollection : VerticalPlatform.Core.Collections.Collection<SelectedCategorySettings>
	{
	}
}
