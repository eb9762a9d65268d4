/*
 * Holds four location flag words, set by either constructor and writable afterwards through the
 * public setters.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A visitor's location as country flags; World (all zero) means anywhere.</summary>
	public class GeoLocation
	{
		public static readonly GeoLocation World = new GeoLocation(0, 0, 0, 0, 0);

		public GeoLocation(long flag1, long flag2, long flag3, long flag4, long regionId)
		{
			Flag1 = flag1;
			Flag2 = flag2;
			Flag3 = flag3;
			Flag4 = flag4;
		}

		/// <summary>
		/// The four-argument form passes 0 as the fifth argument to the main constructor.
		/// </summary>
		public GeoLocation(long flag1, long flag2, long flag3, long flag4)
			: this(flag1, flag2, flag3, flag4, 0)
		{
		}

		public long Flag1 { get; set; }
		public long Flag2 { get; set; }
		public long Flag3 { get; set; }
		public long Flag4 { get; set; }
		/// <summary>
		/// The CountryFlag properties are read-only aliases that return Flag1 to Flag4.
		/// </summary>
		public long CountryFlag1 { get { return Flag1; } }
		public long CountryFlag2 { get { return Flag2; } }
		public long CountryFlag3 { get { return Flag3; } }
		public long CountryFlag4 { get { return Flag4; } }
	}
}
