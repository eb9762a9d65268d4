using System.Collections.Generic;
using Newtonsoft.Json;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.UI
{
	/// <summary>Collects the products and actions of a page's click-through links for tracking, and writes them
	/// as a script that stores them per module instance in VP.ClickThroughTracking.</summary>
	public class ClickThroughTrackingCodeBuilder
	{
		private readonly List<object> _trackingObjects = new List<object>();
		private int _moduleInstanceId;
		private string _trackingCode;

		public void BeginTrackingScript(int moduleInstanceId)
		{
			_moduleInstanceId = moduleInstanceId;
			_trackingObjects.Clear();
			_trackingCode = null;
		}

		/// <summary>Starts the script of the page's own links (module instance 0).</summary>
		public void BeginTrackingScript()
		{
			BeginTrackingScript(0);
		}

		public void AddTrackingObject(Category category, Product product, Vendor vendor, int matrixPosition, Model model)
		{
			AddTrackingObject(category, product, vendor, matrixPosition, model, 0, false, 0);
		}

		public void AddTrackingObject(Action action)
		{
			AddTrackingObject(action, false, false);
		}

		public void AddTrackingObject(Category category, Product product, Vendor vendor, int matrixPosition, Model model, int vendorGroupPosition, bool featuredOutsideFeaturedBlock, int matrixVendorPosition)
		{
			_trackingObjects.Add(new { CategoryId = category?.Id, ProductId = product?.Id, VendorId = vendor?.Id, MatrixPosition = matrixPosition, ModelId = model?.Id, VendorGroupPosition = vendorGroupPosition, FeaturedOutsideFeaturedBlock = featuredOutsideFeaturedBlock, MatrixVendorPosition = matrixVendorPosition });
		}

		public void AddTrackingObject(Action action, bool isContactLink, bool isFeatured)
		{
			_trackingObjects.Add(new { ActionId = action.Id, action.ActionType, action.Title, IsContactLink = isContactLink, IsFeatured = isFeatured });
		}

		public void AddTrackingObject(Action action, bool isContactLink)
		{
			AddTrackingObject(action, isContactLink, false);
		}

		public void EndTrackingScript()
		{
			_trackingCode = "var VP = VP || {}; VP.ClickThroughTracking = VP.ClickThroughTracking || {}; VP.ClickThroughTracking[" + _moduleInstanceId + "] = " + JsonConvert.SerializeObject(_trackingObjects) + ";";
		}

		/// <summary>The script written by EndTrackingScript; null before it.</summary>
		public string GetTrackingCode()
		{
			return _trackingCode;
		}
	}
}
