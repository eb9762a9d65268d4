using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.UI.Articles.Parameters
{
	/// <summary>FixedProductIds ("1,2"): products shown besides the article's own; the parameter names are the
	/// query keys of lead-form links.</summary>
	public class RelatedProductRenderingParameters : RenderingParameters
	{
		public string ContentIdParameterName { get; set; }
		public string LeadTypeParameterName { get; set; }
		public string FixedProductIds { get; set; }
		public GeoLocation Location { get; set; }
	}
}
