/*
 * Holds a site search's product hits in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SiteSearchProductResultDocument
	{
		public List<SiteSearchCommonResultDocument> Products { get; set; } = new List<SiteSearchCommonResultDocument>();
	}
}
