using System.Collections.Generic;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Which enabled threads to list: of the topics or the listed threads, sorted ("title", "user", "post", "date"; "asc"/"desc"),
	/// rows StartIndex..EndIndex (1-based), at most MaximumThreads (0: all).</summary>
	public class ForumThreadListQueryParameter
	{
		public int SiteId { get; set; }
		public List<int> ForumTopicIds { get; set; } = new List<int>();
		public List<int> ManualListingForumThreadIds { get; set; } = new List<int>();
		public string SortBy { get; set; }
		public string SortOrder { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public int MaximumThreads { get; set; }
	}
}
