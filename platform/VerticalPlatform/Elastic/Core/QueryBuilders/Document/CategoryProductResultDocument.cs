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
		[JsonProperty("took")]
		public int Took { get; set; }
		/// <summary>Timings and query texts the caller records for performance monitoring (not sent by the server).</summary>
		public int? AllProductsRequestTime { get; set; }
		public string AllProductsQuery { get; set; }
		public int? FeaturedProductsRequestTime { get; set; }
		public string FeaturedProductsQuery { get; set; }
	}
}
