/*
 * A lead's status as Lead.LeadStatus holds it, 0 or 1.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum LeadStatus
	{
		Disabled = 0,
		Enabled = 1,
	}
}
