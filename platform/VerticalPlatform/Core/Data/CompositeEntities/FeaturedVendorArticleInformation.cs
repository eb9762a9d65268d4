using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A featured article with the vendor it features.</summary>
	public class FeaturedVendorArticleInformation
	{
		public Article Article { get; set; }
		public Vendor Vendor { get; set; }
	}
}
