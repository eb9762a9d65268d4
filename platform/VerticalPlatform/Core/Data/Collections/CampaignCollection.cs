using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	/// <summary>A page of campaigns; TotalCount: how many there are in all (null when not counted).</summary>
	public class CampaignCollection : VerticalPlatform.Core.Collections.Collection<Campaign>
	{
		public int? TotalCount { get; set; }
	}
}
