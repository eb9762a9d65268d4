/*
 * Ties an action to a content item with four location flag words, shaped like those of Country and
 * GeoLocation.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ContentLeadActionLocation
	{
		public int Id { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int ActionId { get; set; }
		public long Flag1 { get; set; }
		public long Flag2 { get; set; }
		public long Flag3 { get; set; }
		public long Flag4 { get; set; }
	}
}
