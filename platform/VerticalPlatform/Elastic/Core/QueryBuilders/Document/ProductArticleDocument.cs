using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>The count of a product's articles of one article type.</summary>
	public class ProductArticleDocument
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("count")]
		public int Count { get; set; }
	}
}
