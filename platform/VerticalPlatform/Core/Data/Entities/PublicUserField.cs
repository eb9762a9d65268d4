namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user's value of a custom user field; IsFieldOption when the value is a choice of options.</summary>
	public class PublicUserField
	{
		public int Id { get; set; }
		public int PublicUserId { get; set; }
		public int FieldId { get; set; }
		public string FieldValue { get; set; }
		public bool IsFieldOption { get; set; }
		public bool Enabled { get; set; }
	}
}
