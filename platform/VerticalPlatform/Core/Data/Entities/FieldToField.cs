namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A subscription field that depends on another: choosing PrerequisiteFieldOptionId of PrerequisiteFieldId turns on DestinationFieldId's.</summary>
	public class FieldToField
	{
		public int Id { get; set; }
		public int DestinationFieldId { get; set; }
		public int? PrerequisiteFieldId { get; set; }
		public int? PrerequisiteFieldOptionId { get; set; }
	}
}
