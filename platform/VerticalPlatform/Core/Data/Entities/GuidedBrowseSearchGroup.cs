namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A search group of a guided browse, at a navigation level; all of its options, or those linked to it
	/// (GuidedBrowseSearchGroupSearchOption).</summary>
	public class GuidedBrowseSearchGroup
	{
		public int Id { get; set; }
		public int GuidedBrowseId { get; set; }
		public GuidedBrowseType GuidedBrowseType { get; set; }
		public int SearchGroupId { get; set; }
		public NavigationLevel NavigationLevel { get; set; }
		public bool IncludeAllOptions { get; set; }
		public bool Enabled { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int SortOrder { get; set; }
		public ListType ListType { get; set; }
	}
}
