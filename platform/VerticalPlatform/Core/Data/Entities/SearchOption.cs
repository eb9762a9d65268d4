namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>One value of a search group.</summary>
	public class SearchOption
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int SearchGroupId { get; set; }
		public int SortOrder { get; set; }
		public bool Enabled { get; set; }
	}
}
