using System.Collections.Generic;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>The article filter of the current request (vendor, product, category, author and article ids).</summary>
	public class ArticleFilterParameters
	{
		public List<int> VendorIdList { get; } = new List<int>();
		public List<int> ProductIdList { get; } = new List<int>();
		public List<int> CategoryIdList { get; } = new List<int>();
		public List<int> AuthorIdList { get; } = new List<int>();
		public List<int> ArticleIdList { get; } = new List<int>();
	}
}
