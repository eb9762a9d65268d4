namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A browse of a category's products by the options of its search groups, level by level.</summary>
	public class GuidedBrowse
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public string Name { get; set; }
		public GuidedBrowseStartingMethod StartingMethod { get; set; }
		public int PageSize { get; set; }
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public bool Enabled { get; set; }
		public bool Prebuilt { get; set; }
	}
}
