using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ForumThreadInformationCollection : VerticalPlatform.Core.Collections.Collection<ForumThreadInformation>
	{
		/// <summary>The count of all the threads of the query (of which this is one page).</summary>
		public int? TotalCount { get; set; }
	}
}
