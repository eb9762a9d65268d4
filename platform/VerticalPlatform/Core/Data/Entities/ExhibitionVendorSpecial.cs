namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A show special offered by an exhibition vendor.</summary>
	public class ExhibitionVendorSpecial
	{
		public int Id { get; set; }
		public int ExhibitionVendorId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; }
		/// <summary>The special's image file under the site's ExhibitionVendorSpecials media folder.</summary>
		public string ImageName { get; set; }
	}
}
