namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A category's fixed guided browse: pages of search options in groups (GuidedBrowseSearchGroup, type Fixed).</summary>
	public class FixedGuidedBrowse
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public bool IsDynamic { get; set; }
		public bool IsClean { get; set; }
		public bool Prebuilt { get; set; }
		public bool ExcludePrimaryOptions { get; set; }
		public string NamingRule { get; set; }
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public int? SegmentSize { get; set; }
	}
}
