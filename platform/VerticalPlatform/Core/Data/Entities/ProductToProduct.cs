namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A product linked to a main product (shown in its linked-products table).</summary>
	public class ProductToProduct
	{
		public int Id { get; set; }
		public int MainProductId { get; set; }
		public int ProductId { get; set; }
		public bool Enabled { get; set; }
		public int SortOrder { get; set; }
	}
}
