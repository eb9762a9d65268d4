/*
 * Holds a site search's vendor hits in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	public class SiteSearchVendorResultDocument
	{
		public List<SiteSearchCommonResultDocument> Vendors { get; set; } = new List<SiteSearchCommonResultDocument>();
	}
}
