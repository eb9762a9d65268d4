namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An article's value of a custom property.</summary>
	public class ArticleCustomProperty
	{
		public int Id { get; set; }
		public int ArticleId { get; set; }
		public int CustomPropertyId { get; set; }
		public string CustomPropertyValue { get; set; }

		/// <summary>The property's name, where it was read with it.</summary>
		public string CustomPropertyName { get; set; }
	}
}
