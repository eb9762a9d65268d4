using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>Leads submitted together with the lead field values they share.</summary>
	public class LeadInformation
	{
		public LeadCollection Leads { get; } = new LeadCollection();
		public LeadFieldInformationCollection Fields { get; } = new LeadFieldInformationCollection();
	}
}
