using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>A site-wide search: the site's index, the text, the visitor's country, the number of hits and the filters.</summary>
	public class SiteSearchInformation
	{
		public SiteSearchInformation()
		{
			ArticleTypes = new ArticleTypeCollection();
		}

		public string Index { get; set; }
		public string SearchText { get; set; }
		public Country Country { get; set; }
		public int Size { get; set; }
		/// <summary>Comma-separated vendor ids the hits must belong to; empty for all.</summary>
		public string VendorIds { get; set; }
		/// <summary>The field to sort by (newest first); empty for relevance.</summary>
		public string SortBy { get; set; }
		public ArticleTypeCollection ArticleTypes { get; set; }
		public int? SpecTypeId { get; set; }
	}
}
