namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A switch that may defer to the level above.</summary>
	public enum DisplayStatus
	{
		Off = 0,
		On = 1,
		Inherit = 2,
		Enabled = 1,
		Display = 1,
		ShowItem = 1,
		Enable = 1,
		Show = 1,
		Hide = 0,
		Yes = 1,
	}
}
