namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A page of a form.</summary>
	public class Page : FormElement
	{
		public string Title { get; set; }
		public string ErrorMessage { get; set; }
	}
}
