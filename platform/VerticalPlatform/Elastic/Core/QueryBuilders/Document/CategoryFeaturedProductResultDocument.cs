/*
 * Reads only the hits section of an Elasticsearch search answer.
 */
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class CategoryFeaturedProductResultDocument
	{
		[JsonProperty("hits")]
		public CategoryProductHitsDocument Hits { get; set; }
	}
}
