/*
 * Ties the shared parameter fields to one product by its id.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	/// <summary>A product setting.</summary>
	public class ProductParameter : BaseParameter
	{
		public int ProductId { get; set; }
	}
}
