namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor's price of a product in a country.</summary>
	public class ProductPrice
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int VendorId { get; set; }
		public int CountryId { get; set; }
		public decimal Price { get; set; }
		public int CurrencyId { get; set; }
	}
}
