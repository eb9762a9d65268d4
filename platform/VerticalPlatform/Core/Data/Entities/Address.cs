namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A postal address of a contact (Country is the country's id).</summary>
	public class Address
	{
		public int Id { get; set; }
		public int ContactId { get; set; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string PostalCode { get; set; }
		public int Country { get; set; }
	}
}
