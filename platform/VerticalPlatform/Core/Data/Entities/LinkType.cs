namespace VerticalPlatform.Core.Data.Entities
{
	public enum LinkType
	{
		Regular = 0,
		Popup = 1,
	}
}
