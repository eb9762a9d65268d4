/*
 * A product's model with its own name and catalog number, linked by ProductId.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class Model
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public string Name { get; set; }
		public string CatalogNumber { get; set; }
		public bool Enabled { get; set; }
	}
}
