/*
 * One price entry in a vendor's prices. The query builder sorts on its price field, and the four
 * flag values are read as they stand.
 */
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class PriceDocument
	{
		[JsonProperty("flag1")]
		public long Flag1 { get; set; }
		[JsonProperty("flag2")]
		public long Flag2 { get; set; }
		[JsonProperty("flag3")]
		public long Flag3 { get; set; }
		[JsonProperty("flag4")]
		public long Flag4 { get; set; }
		[JsonProperty("price")]
		public decimal Price { get; set; }
		[JsonProperty("currency")]
		public int Currency { get; set; }
	}
}
