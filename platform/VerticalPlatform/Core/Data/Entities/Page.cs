namespace VerticalPlatform.Core.Data.Entities
{
	public class Page
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		/// <summary>The page's friendly URL: an absolute path with a leading slash.</summary>
		public string Url { get; set; }
		public string Template { get; set; }
		public string TitlePrefix { get; set; }
		public string TitleSuffix { get; set; }
		public string DefaultTitlePrefix { get; set; }
		public string DescriptionPrefix { get; set; }
		public string DescriptionSuffix { get; set; }
		public bool LogIntoView { get; set; }
		public int? PredefinedPageId { get; set; }
		public bool Enabled { get; set; }
		/// <summary>Site map: the parent page (null at the top), the menu's title, whether it shows in the menu, its order.</summary>
		public int? ParentPageId { get; set; }
		public string NavigationTitle { get; set; }
		public bool Visible { get; set; }
		public int SortOrder { get; set; }
	}
}
