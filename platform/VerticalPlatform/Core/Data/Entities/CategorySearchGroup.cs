namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A search group offered by a category.</summary>
	public class CategorySearchGroup
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public int SearchGroupId { get; set; }
		public bool Enabled { get; set; }
		public bool Searchable { get; set; }
		public int SearchSortOrder { get; set; }
		public bool SendToMatrix { get; set; }
		public double CssWidth { get; set; }
		/// <summary>The category offers all options of the group; else only those linked to it (CategorySearchGroupSearchOption).</summary>
		public bool IncludeAllOptions { get; set; }
		public string DisplayName { get; set; }
		public bool FilterSearchOptions { get; set; }
		public bool ExpandOnLoad { get; set; }
	}
}
