using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ForumTopicCollection : VerticalPlatform.Core.Collections.Collection<ForumTopic>
	{
		/// <summary>The count of all the items of the query (of which this may be one page).</summary>
		public int? TotalCount { get; set; }
	}
}
