namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Places a product in a category.</summary>
	public class ProductCategoryLink
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int CategoryId { get; set; }
	}
}
