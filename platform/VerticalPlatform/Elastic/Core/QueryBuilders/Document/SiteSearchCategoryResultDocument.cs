/*
 * Holds a site search's category hits in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SiteSearchCategoryResultDocument
	{
		public List<SiteSearchCommonResultDocument> Categories { get; set; } = new List<SiteSearchCommonResultDocument>();
	}
}
