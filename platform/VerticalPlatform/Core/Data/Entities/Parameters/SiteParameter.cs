/*
 * A typed setting that belongs to one site through SiteId.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	public class SiteParameter : BaseParameter
	{
		public int SiteId { get; set; }
	}
}
