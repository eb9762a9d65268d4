/*
 * A titled product group; its flags choose matrix display, a product count and expanded products.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ProductCompressionGroup
	{
		public int Id { get; set; }
		public string GroupTitle { get; set; }
		public bool ShowInMatrix { get; set; }
		public bool ShowProductCount { get; set; }
		public bool ExpandProducts { get; set; }
		public bool Enabled { get; set; }
	}
}
