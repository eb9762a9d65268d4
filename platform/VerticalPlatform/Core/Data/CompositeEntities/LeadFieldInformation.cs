using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A lead field with its chosen options.</summary>
	public class LeadFieldInformation
	{
		public LeadField LeadField { get; set; }
		public LeadFieldOptionCollection LeadOptions { get; } = new LeadFieldOptionCollection();
	}
}
