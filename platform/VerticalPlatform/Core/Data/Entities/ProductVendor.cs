namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Links a product to a vendor that makes or sells it.</summary>
	public class ProductVendor
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int VendorId { get; set; }
		public bool IsManufacturer { get; set; }
		public bool IsSeller { get; set; }
		public bool LeadEnabled { get; set; }
		public bool ShowGetQuote { get; set; }
		public bool Enabled { get; set; }
		public bool QuestionnaireLeadEnabled { get; set; }
	}
}
