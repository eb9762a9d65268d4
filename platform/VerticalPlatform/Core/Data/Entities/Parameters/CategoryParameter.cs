/*
 * Adds the owning category's id to the shared parameter fields.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	/// <summary>A category setting.</summary>
	public class CategoryParameter : BaseParameter
	{
		public int CategoryId { get; set; }
	}
}
