/*
 * Holds a site-wide search's article hits as a list of per-article-type groups, which starts empty
 * rather than null.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>Article hits grouped by article type.</summary>
	public class SiteSearchArticleResultDocument
	{
		public List<SiteSearchArticleTypeResultDocument> ArticleTypes { get; set; } = new List<SiteSearchArticleTypeResultDocument>();
	}
}
