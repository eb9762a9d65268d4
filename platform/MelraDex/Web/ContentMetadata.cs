/*
 * Holds the SEO metadata a module hands to the page's head: keywords, description, title, no-index
 * value and referrer policy, for one content item of one site.
 */
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web
{
	/// <summary>SEO metadata a module offers for the page's head.</summary>
	public class ContentMetadata
	{
		public string Keywords { get; set; }
		public string Description { get; set; }
		public string Title { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public string NoIndex { get; set; }
		public MetaReferrerPolicyType ReferrerType { get; set; }
		public int SiteId { get; set; }
		public bool Enabled { get; set; }
	}
}
