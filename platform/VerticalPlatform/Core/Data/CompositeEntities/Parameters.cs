using System;
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>The parameters of a site, categories, products and vendors (filled by the services' Set...Parameters), read
	/// level by level: a value at a level wins over the level above it; a display status of Inherit passes up.</summary>
	public class Parameters
	{
		public List<SiteParameter> SiteParameters { get; } = new List<SiteParameter>();
		public List<CategoryParameter> CategoryParameters { get; } = new List<CategoryParameter>();
		public List<ProductParameter> ProductParameters { get; } = new List<ProductParameter>();
		public List<VendorParameter> VendorParameters { get; } = new List<VendorParameter>();

		public string GetParameterValueAtSiteLevel(int siteId, ParameterType parameterType)
		{
			SiteParameter parameter = SiteParameters.FirstOrDefault(p => p.SiteId == siteId && p.ParameterType == parameterType);
			return parameter == null ? null : parameter.ParameterValue;
		}

		/// <summary>The category's value, else the site's; null when neither has one.</summary>
		public string GetParameterValue(int siteId, int categoryId, ParameterType parameterType)
		{
			CategoryParameter parameter = CategoryParameters.FirstOrDefault(p => p.CategoryId == categoryId && p.ParameterType == parameterType);
			return parameter != null ? parameter.ParameterValue : GetParameterValueAtSiteLevel(siteId, parameterType);
		}

		/// <summary>The category's display status, else the site's (Inherit when neither sets one).</summary>
		public DisplayStatus GetDisplayStatusAtCategoryLevel(int categoryId, ParameterType parameterType)
		{
			DisplayStatus status = ToDisplayStatus(CategoryParameters.FirstOrDefault(p => p.CategoryId == categoryId && p.ParameterType == parameterType));
			return status != DisplayStatus.Inherit ? status : ToDisplayStatus(SiteParameters.FirstOrDefault(p => p.ParameterType == parameterType));
		}

		/// <summary>The product's display status, else the vendor's (Inherit when neither sets one).</summary>
		public DisplayStatus GetDisplayStatusAtVendorLevel(int productId, int vendorId, ParameterType parameterType)
		{
			DisplayStatus status = ToDisplayStatus(ProductParameters.FirstOrDefault(p => p.ProductId == productId && p.ParameterType == parameterType));
			return status != DisplayStatus.Inherit ? status : ToDisplayStatus(VendorParameters.FirstOrDefault(p => p.VendorId == vendorId && p.ParameterType == parameterType));
		}

		private static DisplayStatus ToDisplayStatus(BaseParameter parameter)
		{
			return parameter == null || string.IsNullOrEmpty(parameter.ParameterValue) ? DisplayStatus.Inherit : (DisplayStatus)Enum.Parse(typeof(DisplayStatus), parameter.ParameterValue);
		}
	}
}
