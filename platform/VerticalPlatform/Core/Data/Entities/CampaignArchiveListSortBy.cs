/*
 * Columns a campaign archive list can sort by, with None as zero.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum CampaignArchiveListSortBy
	{
		None = 0,
		Campaign = 1,
		DateDeployed = 2,
	}
}
