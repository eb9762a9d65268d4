namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A group of form elements, laid out in one or two columns.</summary>
	public class Panel : FormElement
	{
		public bool Collapsible { get; set; }
		public int Columns { get; set; }
		/// <summary>Shown to signed-in users only.</summary>
		public bool LoggedIn { get; set; }
	}
}
