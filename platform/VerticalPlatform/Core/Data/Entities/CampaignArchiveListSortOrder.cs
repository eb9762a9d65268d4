/*
 * Sort direction for a campaign archive list; None is the zero default.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum CampaignArchiveListSortOrder
	{
		None = 0,
		Asc = 1,
		Desc = 2,
	}
}
