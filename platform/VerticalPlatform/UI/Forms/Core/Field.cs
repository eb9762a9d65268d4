using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.UI.Forms.Core
{
	/// <summary>A field placed on a form; Id is the stored field's (VerticalPlatform.Core.Data.Entities.Field) id.</summary>
	public class Field : FormElement
	{
		public int Id { get; set; }
		public FieldType FieldType { get; set; }
		public string FieldText { get; set; }
		public string FieldTitle { get; set; }
		public bool IsRequired { get; set; }
		public string MaxLength { get; set; }
		public int Columns { get; set; }
		public string RequiredErrorMessage { get; set; }
		public string RegularExpression { get; set; }
		public string RegularExpressionMessage { get; set; }
		public string PlaceHolder { get; set; }
		public int ContentTypeId { get; set; }

		/// <summary>The field's definition for client script; isDynamic marks an input added beside it (an "other" box).</summary>
		public string ToJson(bool isDynamic)
		{
			JObject json = JObject.FromObject(this);
			json.Remove("Children");
			json["IsDynamic"] = isDynamic;
			return json.ToString(Formatting.None);
		}
	}
}
