using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class FeaturedVendorArticleInformationCollection : VerticalPlatform.Core.Collections.Collection<FeaturedVendorArticleInformation>
	{
		/// <summary>All matching rows when the collection holds one page of them.</summary>
		public int? TotalCount { get; set; }
	}
}
