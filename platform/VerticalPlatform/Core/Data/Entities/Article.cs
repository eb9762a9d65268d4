namespace VerticalPlatform.Core.Data.Entities
{
	public class Article
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int ArticleTypeId { get; set; }
	}
}
