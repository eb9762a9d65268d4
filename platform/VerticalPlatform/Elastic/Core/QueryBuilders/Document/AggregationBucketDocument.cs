/*
 * One terms-aggregation bucket from Elasticsearch: its key read as an int, and its document count.
 */
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class AggregationBucketDocument
	{
		[JsonProperty("key")]
		public int Term { get; set; }

		[JsonProperty("doc_count")]
		public int Count { get; set; }
	}
}
