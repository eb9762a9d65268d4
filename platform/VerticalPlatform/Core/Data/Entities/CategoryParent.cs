namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A link in the category hierarchy: CategoryId is a parent of SubcategoryId.</summary>
	public class CategoryParent
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public int SubcategoryId { get; set; }
		/// <summary>Filled by callers walking the hierarchy: the parent of CategoryId on the chosen path.</summary>
		public int? ParentCategoryId { get; set; }
		/// <summary>The type of the parent category (CategoryId).</summary>
		public CategoryType CategoryType { get; set; }
	}
}
