using Newtonsoft.Json.Linq;

namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A node of a form definition (form, page, panel or field) with its child nodes.</summary>
	public abstract class FormElement
	{
		public FormElement[] Children { get; set; } = new FormElement[0];
		public string CssClass { get; set; }
		public FormElementSetting[] Settings { get; set; }

		/// <summary>Reads a node of a stored definition: its "Type" (Form, Page, Panel or Field) names its class,
		/// its other properties fill that class's, and "Children" holds its child nodes.</summary>
		internal static FormElement FromJson(JObject json)
		{
			JArray children = json["Children"] as JArray;
			json.Remove("Children");
			var element = (FormElement)json.ToObject(typeof(FormElement).Assembly.GetType(typeof(FormElement).Namespace + "." + (string)json["Type"], true));
			element.Children = new FormElement[children == null ? 0 : children.Count];
			for (int i = 0; i < element.Children.Length; i++)
			{
				element.Children[i] = FromJson((JObject)children[i]);
			}

			return element;
		}
	}
}
