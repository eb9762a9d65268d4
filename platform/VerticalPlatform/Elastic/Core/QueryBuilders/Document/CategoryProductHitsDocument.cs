/*
 * The hits section: total matches, the top score (null when the results are sorted by field rather
 * than score), and this page's hits.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class CategoryProductHitsDocument
	{
		[JsonProperty("total")]
		public int Total { get; set; }

		[JsonProperty("max_score")]
		public double? MaxScore { get; set; }

		[JsonProperty("hits")]
		public List<CategoryProductHitDocument> Hits { get; set; }
	}
}
