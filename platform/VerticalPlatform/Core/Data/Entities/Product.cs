/*
 * A site's product row: names, ranks, content flags and modification time, with Clone for a copy.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A product.</summary>
	public class Product
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string CatalogNumber { get; set; }
		public int Rank { get; set; }
		public int SearchRank { get; set; }
		public bool HasImage { get; set; }
		public bool Enabled { get; set; }
		public int SiteId { get; set; }
		public string Keywords { get; set; }
		public bool HasModel { get; set; }
		public bool HasRelated { get; set; }
		public System.DateTime Modified { get; set; }
		public bool ShowDetailPage { get; set; }

		/// <summary>A shallow copy.</summary>
		public Product Clone()
		{
			// Every field is a value type or a string, so editing the copy never changes the
			// original.
			return (Product)MemberwiseClone();
		}
	}
}
