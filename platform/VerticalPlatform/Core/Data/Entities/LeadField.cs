namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A lead's value of a lead field; IsFieldOption when the value is a choice of options.</summary>
	public class LeadField
	{
		public int Id { get; set; }
		public int LeadId { get; set; }
		public int FieldId { get; set; }
		public string FieldValue { get; set; }
		public bool IsFieldOption { get; set; }
		public bool Enabled { get; set; }
	}
}
