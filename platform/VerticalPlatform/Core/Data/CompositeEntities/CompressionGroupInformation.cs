using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A compression group with one of its child products.</summary>
	public class CompressionGroupInformation
	{
		public ProductCompressionGroup CompressionGroup { get; set; }
		public int ProductId { get; set; }
	}
}
