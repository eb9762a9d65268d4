namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A row of a category's element grid.</summary>
	public class CategoryMatrixElement
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public string Information { get; set; }
		public int SortOrder { get; set; }
	}
}
