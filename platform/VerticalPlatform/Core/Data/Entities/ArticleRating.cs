namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A reader's vote (1 to 5) on an article or one of its sections.</summary>
	public class ArticleRating
	{
		public int Id { get; set; }
		public int ArticleId { get; set; }
		public int? ArticleSectionId { get; set; }
		public int UserId { get; set; }
		public string IP { get; set; }
		public int Rating { get; set; }
		public bool Enabled { get; set; }
	}
}
