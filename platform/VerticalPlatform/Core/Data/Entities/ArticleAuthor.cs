namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Links an author to an article; Verified: the author confirmed the review from the e-mailed link.</summary>
	public class ArticleAuthor
	{
		public int Id { get; set; }
		public int ArticleId { get; set; }
		public int AuthorId { get; set; }
		public bool Verified { get; set; }
	}
}
