namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A search option that a search aspect filters by.</summary>
	public class CategorySearchAspectContent
	{
		public int Id { get; set; }
		public int SearchAspectId { get; set; }
		public int SearchOptionId { get; set; }
	}
}
