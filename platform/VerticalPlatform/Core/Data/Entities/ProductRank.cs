namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The featured values of Product.Rank (an int), under the names the callers use.</summary>
	public static class ProductRank
	{
		public const int Featured = 3;
		public const int BasicFeatured = 3;
		public const int Premium = 4;
		public const int PremiumFeatured = 4;
		public const int Optional = 4;
	}
}
