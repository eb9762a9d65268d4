namespace VerticalPlatform.Core.Data.Entities
{
	public class ExhibitionVendor
	{
		public int Id { get; set; }
		public int VendorId { get; set; }
	}
}
