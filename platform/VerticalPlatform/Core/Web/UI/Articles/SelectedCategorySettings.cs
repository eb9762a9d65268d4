namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>A category an editor picked, with the name to show for it.</summary>
	public class SelectedCategorySettings
	{
		public int CategoryId { get; set; }
		public string DisplayName { get; set; }
	}
}
