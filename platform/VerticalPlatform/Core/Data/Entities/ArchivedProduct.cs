using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>What is kept of a product that is gone (its page then shows the archived view).</summary>
	public class ArchivedProduct
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public string ProductName { get; set; }
		public string CatalogNumber { get; set; }
		public int VendorId { get; set; }
		public DateTime Modified { get; set; }
	}
}
