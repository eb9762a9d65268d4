namespace VerticalPlatform.Core.Services.Request
{
	/// <summary>A search for the featured products that score at least MinScore.</summary>
	public class CategorySearchFeaturedProductInformation : CategorySearchCriteria
	{
		public double MinScore { get; set; }
	}
}
