namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The parts CategoryDetail shows, in the order its CategoryDescriptionDisplaySettings setting lists them ("1,2").</summary>
	public enum CategoryDescriptionDisplaySetting
	{
		Image = 1,
		Description = 2,
	}
}
