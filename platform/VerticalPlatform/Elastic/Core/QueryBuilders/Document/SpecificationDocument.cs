/*
 * A specification serialized with Newtonsoft.Json: each property maps to the camel-case JSON name
 * in its attribute, and Enabled is nullable, so the value can be absent.
 */
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SpecificationDocument
	{
		[JsonProperty("specificationId")]
		public int SpecificationId { get; set; }

		[JsonProperty("specTypeId")]
		public int SpecTypeId { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }

		[JsonProperty("enabled")]
		public bool? Enabled { get; set; }

		[JsonProperty("displayOptions")]
		public int DisplayOptions { get; set; }
	}
}
