/*
 * Ties the shared parameter fields to one vendor through VendorId.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	/// <summary>A vendor setting.</summary>
	public class VendorParameter : BaseParameter
	{
		public int VendorId { get; set; }
	}
}
