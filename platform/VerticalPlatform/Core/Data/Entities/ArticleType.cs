namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A kind of article (news, review, ...).</summary>
	public class ArticleType
	{
		public int Id { get; set; }
		public string ArticleTypeName { get; set; }
	}
}
