namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Tags a product with a search option.</summary>
	public class ProductSearchOption
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int SearchOptionId { get; set; }
	}
}
