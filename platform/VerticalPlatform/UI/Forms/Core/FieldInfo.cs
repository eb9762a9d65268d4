namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A posted value of a form field: the text entered (or option chosen) and its value.</summary>
	public class FieldInfo
	{
		public VerticalPlatform.Core.Data.Entities.Field FieldEntity { get; set; }
		public string FieldText { get; set; }
		public string FieldValue { get; set; }
	}
}
