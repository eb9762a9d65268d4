using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A vendor exhibiting in an exhibition category, with its booth, logo and article.</summary>
	public class ExhibitionVendor
	{
		public int Id { get; set; }
		public int VendorId { get; set; }
		public int ExhibitionCategoryId { get; set; }
		/// <summary>The exhibition of the vendor's exhibition category (read with the vendor by id).</summary>
		public int ExhibitionId { get; set; }
		public int? ArticleId { get; set; }
		public string Booth { get; set; }
		public string LogoName { get; set; }
		public DateTime Created { get; set; }
		public bool Enabled { get; set; }
	}
}
