/*
 * Keyed by ContentType plus ContentId and typed by SpecificationTypeId.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A specification value of a content item.</summary>
	public class Specification
	{
		public int Id { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int SpecificationTypeId { get; set; }
		public string SpecificationValue { get; set; }
		public bool Enabled { get; set; }
		/// <summary>
		/// Bits of SpecificationDisplayOption; 3 means ProductDetail (1) plus Trade (2).
		/// </summary>
		public int DisplayOptions { get; set; }
	}
}
