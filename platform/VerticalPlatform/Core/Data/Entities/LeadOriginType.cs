namespace VerticalPlatform.Core.Data.Entities
{
	public enum LeadOriginType
	{
	}
}
