/*
 * Pairs a product compression group with a count of products, held as a settable int.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class ProductCompressionGroupInformation
	{
		public ProductCompressionGroup CompressionGroup { get; set; }
		public int ProductCount { get; set; }
	}
}
