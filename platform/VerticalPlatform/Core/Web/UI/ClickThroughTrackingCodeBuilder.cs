using System.Collections.Generic;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.UI
{
	/// <summary>Collects the products and actions of a page's click-through links for tracking.</summary>
	public class ClickThroughTrackingCodeBuilder
	{
		private readonly List<object> _trackingObjects = new List<object>();

		public void AddTrackingObject(Category category, Product product, Vendor vendor, int matrixPosition, Article article, int vendorGroupPosition, bool featuredOutsideFeaturedBlock, int matrixVendorPosition)
		{
			_trackingObjects.Add(new { Category = category, Product = product, Vendor = vendor, MatrixPosition = matrixPosition, Article = article, VendorGroupPosition = vendorGroupPosition, FeaturedOutsideFeaturedBlock = featuredOutsideFeaturedBlock, MatrixVendorPosition = matrixVendorPosition });
		}

		public void AddTrackingObject(Action action, bool isContactLink, bool isFeatured)
		{
			_trackingObjects.Add(new { Action = action, IsContactLink = isContactLink, IsFeatured = isFeatured });
		}
	}
}
