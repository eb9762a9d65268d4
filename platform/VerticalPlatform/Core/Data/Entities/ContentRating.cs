namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The votes on a content item: their count and average (Rating).</summary>
	public class ContentRating
	{
		public ContentType ContentTypeId { get; set; }
		public int ContentId { get; set; }
		public int RatingCount { get; set; }
		public double Rating { get; set; }
	}
}
