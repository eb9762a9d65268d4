/*
 * Links a lead's field value to one of its chosen field options.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class LeadFieldOption
	{
		public int Id { get; set; }
		public int LeadFieldId { get; set; }
		public int FieldOptionId { get; set; }
		public bool Enabled { get; set; }
	}
}
