/*
 * One site search hit, the item type of the article, category, forum thread, product and vendor
 * result lists: id, name, links, display flags, synopsis and score.
 */
namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>One hit of a site-wide search.</summary>
	public class SiteSearchCommonResultDocument
	{
		public int Id { get; set; }
		public string ContentName { get; set; }
		public string FixedUrl { get; set; }
		public string ExternalUrl { get; set; }
		public bool NewWindow { get; set; }
		public bool HasImage { get; set; }
		public string Synopsis { get; set; }
		public double Score { get; set; }
	}
}
