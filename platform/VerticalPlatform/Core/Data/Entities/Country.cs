/*
 * Each country carries an ISO code, a culture name and four flag words, like those of GeoLocation
 * and ContentLeadActionLocation.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A country with its location flags.</summary>
	public class Country
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string IsoCode { get; set; }
		public bool Enabled { get; set; }
		public long Flag1 { get; set; }
		public long Flag2 { get; set; }
		public long Flag3 { get; set; }
		public long Flag4 { get; set; }
		public string CultureName { get; set; }
	}
}
