/*
 * A named attribute value of one article resource, found by the resource's id.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ArticleResourceAttribute
	{
		public int Id { get; set; }
		public int ArticleResourceId { get; set; }
		public string ArticleResourceAttributeName { get; set; }
		public string ArticleResourceAttributeValue { get; set; }
	}
}
