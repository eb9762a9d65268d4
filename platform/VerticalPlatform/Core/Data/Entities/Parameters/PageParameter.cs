/*
 * A typed setting of one page, tied to it by PageId.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	public class PageParameter : BaseParameter
	{
		public int PageId { get; set; }
	}
}
