namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A product's listing rank as stored in Product.Rank (3 and 4 are the featured ranks).</summary>
	public enum Rank
	{
		standard = 2,
		featured = 3,
		Featured = 3,
		elitefeatured = 4,
		Premium = 4,
		Recommended = 5,
	}
}
