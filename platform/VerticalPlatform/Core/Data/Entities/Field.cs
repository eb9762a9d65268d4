namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A stored form field; PredefinedFieldId marks the built-in user fields (1 salutation, 8 country, 13, 18 password, 20 confirm password...).</summary>
	public class Field
	{
		public int Id { get; set; }
		public FieldType FieldType { get; set; }
		public string FieldText { get; set; }
		public int? PredefinedFieldId { get; set; }
		/// <summary>Whose data the field holds (ContentType.Users or ContentType.Leads).</summary>
		public ContentType? FieldContentType { get; set; }
		public string FieldDescription { get; set; }
		public bool Enabled { get; set; }
	}
}
