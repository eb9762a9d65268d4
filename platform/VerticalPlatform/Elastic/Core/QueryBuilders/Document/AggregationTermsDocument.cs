/*
 * Reads a terms aggregation's buckets. Terms returns the same list under another name, and
 * JsonIgnore keeps it out of serialized JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>The buckets of a terms aggregation.</summary>
	public class AggregationTermsDocument
	{
		[JsonProperty("buckets")]
		public List<AggregationBucketDocument> Buckets { get; set; }

		[JsonIgnore]
		public List<AggregationBucketDocument> Terms
		{
			get { return Buckets; }
		}
	}
}
