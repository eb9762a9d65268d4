/*
 * One article type's group of site search hits: the type's id and name, and its hit list, which
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>The article hits of one article type.</summary>
	public class SiteSearchArticleTypeResultDocument
	{
		public int ArticleTypeId { get; set; }
		public string ArticleTypeName { get; set; }
		public List<SiteSearchCommonResultDocument> Articles { get; set; } = new List<SiteSearchCommonResultDocument>();
	}
}
