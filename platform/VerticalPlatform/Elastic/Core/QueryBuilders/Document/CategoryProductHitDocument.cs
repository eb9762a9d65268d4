/*
 * One search hit, whose _source JSON is read into the product's fields.
 */
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class CategoryProductHitDocument
	{
		[JsonProperty("_source")]
		public CategoryProductFieldsDocument Fields { get; set; }
	}
}
