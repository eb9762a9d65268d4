using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class CategoryProductHitDocument
	{
		[JsonProperty("_score")]
		public double? Score { get; set; }

		[JsonProperty("_source")]
		public CategoryProductFieldsDocument Fields { get; set; }
	}
}
