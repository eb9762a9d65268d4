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
		public string ShortName { get; set; }

		/// <summary>The count of enabled products in the category (filled by the child-category listings).</summary>
		public int ProductCount { get; set; }

		public bool IsTrunk()
		{
			return Type == CategoryType.Trunk;
		}

		/// <summary>Whether the category has no subcategories.</summary>
		public bool IsLeaf()
		{
			return System.Convert.ToInt32(VerticalPlatform.Core.Data.Db.Scalar("SELECT COUNT(*) FROM CategoryParent WHERE CategoryId = @id", "@id", Id)) == 0;
		}
		public bool Hidden { get; set; }
		public string Description { get; set; }
		public bool HasImage { get; set; }
	}
}
