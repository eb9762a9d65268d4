/*
 * One vendor of a product. Vendor filters match its contentId, the Vendor sort reads
 * vendors.name.raw, and the Price sort reads its prices, which start as an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class ProductVendorDocument
	{
		[JsonProperty("contentId")]
		public int ContentId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("keywords")]
		public string Keywords { get; set; }

		[JsonProperty("manufacturer")]
		public bool Manufacturer { get; set; }

		[JsonProperty("leadEnabled")]
		public bool LeadEnabled { get; set; }

		[JsonProperty("showGetQuote")]
		public bool ShowGetQuote { get; set; }
		[JsonProperty("parentVendorId")]
		public int? ParentVendorId { get; set; }
		[JsonProperty("hasImage")]
		public bool HasImage { get; set; }
		[JsonProperty("rank")]
		public int Rank { get; set; }
		[JsonProperty("prices")]
		public List<PriceDocument> Prices { get; set; } = new List<PriceDocument>();
	}
}
