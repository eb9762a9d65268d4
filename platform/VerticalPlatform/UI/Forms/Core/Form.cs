namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A form definition: its pages are its children.</summary>
	public class Form : FormElement
	{
	}
}
