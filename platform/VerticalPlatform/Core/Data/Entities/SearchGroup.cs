namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A group of search options (a facet).</summary>
	public class SearchGroup
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int? ParentSearchGroupId { get; set; }
	}
}
