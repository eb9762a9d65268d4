namespace VerticalPlatform.Core.Data.Entities
{
	public class Article
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int TypeId { get; set; }
		public string Title { get; set; }
		public bool Published { get; set; }
	}
}
