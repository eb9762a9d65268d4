namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor price with the country flags it applies to.</summary>
	public class ProductVendorPrice : ProductPrice
	{
		public long CountryFlag1 { get; set; }
		public long CountryFlag2 { get; set; }
		public long CountryFlag3 { get; set; }
		public long CountryFlag4 { get; set; }
	}
}
