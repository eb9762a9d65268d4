namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A node of a form definition (form, page, panel or field) with its child nodes.</summary>
	public abstract class FormElement
	{
		public FormElement[] Children { get; set; } = new FormElement[0];
		public string CssClass { get; set; }
	}
}
