using System.Collections.Generic;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Which reviews a review list shows: those of the products, vendors or articles listed (all of the site's when none is), one page of them.</summary>
	public class ReviewListQueryParameter
	{
		public int SiteId { get; set; }
		public int CategoryId { get; set; }
		public GeoLocation GeoLocation { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public Dictionary<string, string> ModuleSettings { get; set; }
		public List<int> ProductIdList { get; } = new List<int>();
		public List<int> VendorIdList { get; } = new List<int>();
		public List<int> ArticleIdList { get; } = new List<int>();
	}
}
