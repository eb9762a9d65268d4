/*
 * Settings of one specification type within one category: whether it shows in the vertical and
 * horizontal matrices, and its display length, width and name.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A specification type used by a category.</summary>
	public class CategorySpecificationType
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public int SpecificationTypeId { get; set; }
		public bool ShowInMatrix { get; set; }
		public int SpecDisplayLength { get; set; }
		public bool Enabled { get; set; }
		public double CssWidth { get; set; }
		public string DisplayName { get; set; }
		public bool ShowInHorizontalMatrix { get; set; }
	}
}
