namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A named preset of a search category.</summary>
	public class CategorySearchAspect
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public string AspectName { get; set; }
	}
}
