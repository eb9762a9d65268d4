/*
 * Holds all-content search results; the list starts empty, so results can be added without a null
 * check.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SiteSearchAllResultListDocument
	{
		public List<SiteSearchAllResultDocument> ResultList { get; set; } = new List<SiteSearchAllResultDocument>();
	}
}
