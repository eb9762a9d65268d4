namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A kind of article (news, review, ...).</summary>
	public class ArticleType
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string ArticleTypeName { get; set; }

		/// <summary>Articles of the type are shown on the page of the content they are linked to.</summary>
		public bool ContentBased { get; set; }
	}
}
