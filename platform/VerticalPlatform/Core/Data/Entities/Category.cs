namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A product category.</summary>
	public class Category
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public bool IsSearchCategory { get; set; }
		public bool Enabled { get; set; }
		public int SiteId { get; set; }
		public CategoryType Type { get; set; }
		public MatrixType MatrixType { get; set; }
		public int? UrlId { get; set; }
		public bool Hidden { get; set; }
		public string Description { get; set; }
		public bool HasImage { get; set; }
	}
}
