using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ForumThreadPostCollection : VerticalPlatform.Core.Collections.Collection<ForumThreadPost>
	{
		/// <summary>The count of all the items of the query (of which this may be one page).</summary>
		public int? TotalCount { get; set; }
	}
}
