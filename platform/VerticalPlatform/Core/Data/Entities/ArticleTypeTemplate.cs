namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A template of an article type; PageId: the page that shows articles of this template (null: any).</summary>
	public class ArticleTypeTemplate
	{
		public int Id { get; set; }
		public int ArticleTypeId { get; set; }
		public string Name { get; set; }
		public int? PageId { get; set; }
	}
}
