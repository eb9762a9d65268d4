namespace VerticalPlatform.Core.Search
{
	/// <summary>A search seed (imported by FeaturedVendors, which takes nothing from it).</summary>
	public class Seed
	{
	}
}
