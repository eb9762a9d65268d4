using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>The aggregations a category search asks for: product ids (hit) and vendors.</summary>
	public class CategoryProductAggregationsDocument
	{
		[JsonProperty("hit")]
		public AggregationTermsDocument Hit { get; set; }

		[JsonProperty("vendors")]
		public AggregationTermsDocument Vendors { get; set; }
		[JsonProperty("reviews")]
		public AggregationTermsDocument Reviews { get; set; }
	}
}
