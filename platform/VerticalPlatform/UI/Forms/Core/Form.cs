using Newtonsoft.Json.Linq;

namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A form definition: its pages are its children.</summary>
	public class Form : FormElement
	{
		/// <summary>The form stored as JSON: {"Children": [{"Type": "Page", ..., "Children": [...]}]}.</summary>
		public static Form Deserialize(string definition)
		{
			JObject json = JObject.Parse(definition);
			json["Type"] = "Form";
			return (Form)FromJson(json);
		}
	}
}
