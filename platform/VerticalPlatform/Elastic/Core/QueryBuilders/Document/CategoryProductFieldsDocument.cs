/*
 * The _source fields of one indexed product, mapped to the JSON names the query builder filters
 * and sorts on, such as contentId, rank, searchRank, name and vendors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>The indexed fields of one product of a category.</summary>
	public class CategoryProductFieldsDocument
	{
		/// <summary>
		/// The lists and the specifications object start out non-null, so a source without those
		/// keys leaves them empty instead of null.
		/// </summary>
		public CategoryProductFieldsDocument()
		{
			Articles = new List<ProductArticleDocument>();
			Vendors = new List<ProductVendorDocument>();
			Specifications = new ProductSpecificationsDocument();
		}

		[JsonProperty("contentId")]
		public int ContentId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("catalog")]
		public string Catalog { get; set; }

		[JsonProperty("rank")]
		public int Rank { get; set; }

		[JsonProperty("searchRank")]
		public int SearchRank { get; set; }

		[JsonProperty("hasImage")]
		public bool HasImage { get; set; }

		[JsonProperty("articles")]
		public List<ProductArticleDocument> Articles { get; set; }

		[JsonProperty("vendors")]
		public List<ProductVendorDocument> Vendors { get; set; }

		[JsonProperty("specifications")]
		public ProductSpecificationsDocument Specifications { get; set; }
		[JsonProperty("manufacturerId")]
		public int ManufacturerId { get; set; }
	}
}
