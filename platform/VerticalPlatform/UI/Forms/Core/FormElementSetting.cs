namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A named setting of a form element (e.g. a country list's "region").</summary>
	public class FormElementSetting
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
