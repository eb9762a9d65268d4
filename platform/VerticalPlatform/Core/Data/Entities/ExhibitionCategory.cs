namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A category (tab) of an exhibition's exhibitors.</summary>
	public class ExhibitionCategory
	{
		public int Id { get; set; }
		public int ExhibitionId { get; set; }
		public string Name { get; set; }
		public int SortOrder { get; set; }
		public bool Enabled { get; set; }
	}
}
