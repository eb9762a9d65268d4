namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A product's placement in a category (a ProductCategoryLink row).</summary>
	public class ProductCategory
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int CategoryId { get; set; }
	}
}
