using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>An Elasticsearch search answer on the category-product index.</summary>
	public class CategoryProductResultDocument
	{
		[JsonProperty("hits")]
		public CategoryProductHitsDocument Hits { get; set; }

		[JsonProperty("aggregations")]
		public CategoryProductAggregationsDocument Aggregations { get; set; }
	}
}
