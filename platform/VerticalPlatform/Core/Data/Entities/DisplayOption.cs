namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Where a specification or search group is shown (bit flags of DisplayOptions).</summary>
	public static class DisplayOption
	{
		public const int Matrix = 1;
		public const int Category = 1;
		public const int Vendor = 2;
	}
}
