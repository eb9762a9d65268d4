/*
 * Holds a site search's forum thread hits in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SiteSearchForumThreadResultDocument
	{
		public List<SiteSearchCommonResultDocument> ForumThreads { get; set; } = new List<SiteSearchCommonResultDocument>();
	}
}
