/*
 * Links a user's custom field value to one of its chosen field options.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class PublicUserFieldOption
	{
		public int Id { get; set; }
		public int PublicUserFieldId { get; set; }
		public int FieldOptionId { get; set; }
		public bool Enabled { get; set; }
	}
}
