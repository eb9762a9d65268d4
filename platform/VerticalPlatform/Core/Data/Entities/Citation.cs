/*
 * Holds one literature citation of a product, with its journal, authors and publication date, and
 * two links: a PubMed page and the article.
 */
using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A literature citation of a product.</summary>
	public class Citation
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public string Title { get; set; }
		public string JournalName { get; set; }
		public string Authors { get; set; }
		public DateTime PublishedDate { get; set; }
		public string PubmedUrl { get; set; }
		public string ArticleUrl { get; set; }
	}
}
