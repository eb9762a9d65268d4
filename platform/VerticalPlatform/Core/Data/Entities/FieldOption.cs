/*
 * One choice of a form field, ordered among the field's other choices by SortOrder.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class FieldOption
	{
		public int Id { get; set; }
		public int FieldId { get; set; }
		public string FieldOptionValue { get; set; }
		public int SortOrder { get; set; }
	}
}
