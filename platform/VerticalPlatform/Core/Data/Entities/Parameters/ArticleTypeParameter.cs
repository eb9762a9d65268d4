/*
 * A typed string setting of an article type; it does not derive from BaseParameter.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	public class ArticleTypeParameter
	{
		public int Id { get; set; }
		public int ArticleTypeId { get; set; }
		public ParameterType ParameterType { get; set; }
		public string Value { get; set; }
	}
}
