using System.Collections.Generic;
using VerticalPlatform.Elastic.Core.Data.Entities;

namespace VerticalPlatform.Elastic.Core.Data.CompositeEntities
{
	/// <summary>The vendors, or the options of one search group (ContentId), that still find products, with their product counts.</summary>
	public class ProgressiveFilterInformation
	{
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public Dictionary<int, int> ValidContents { get; } = new Dictionary<int, int>();
	}
}
