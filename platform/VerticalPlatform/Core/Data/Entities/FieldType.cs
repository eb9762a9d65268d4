namespace VerticalPlatform.Core.Data.Entities
{
	public enum FieldType
	{
		Unknown = 0,
		None = 0,
		TextBox = 1,
		TextArea = 2,
		DropDownList = 3,
		CheckBoxList = 4,
		RadioButtonList = 5,
		CheckBox = 6,
		DatePicker = 7,
		DateTime = 7,
		Label = 8,
		FormField = 8,
		Description = 9,
		Html = 10,
		Button = 11,
		Break = 12,
		ContentBreak = 12,
		ContentBlock = 13,
		Placeholder = 14,
		FileUpload = 15,
		Rating = 16,
		ContentPicker = 17,
	}
}
