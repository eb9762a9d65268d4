namespace VerticalPlatform.Core.Web.Dto.Articles
{
	/// <summary>A review rating: the names of the custom properties (comma-separated) that hold the scores.</summary>
	public class RatingResource : Resource
	{
		public string RatingCustomPropertyName { get; set; }
	}
}
