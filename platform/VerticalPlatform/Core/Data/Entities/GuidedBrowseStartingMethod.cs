namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>How a guided browse starts: from an A–Z index of its first group's options (All), or from one
	/// option of its first group chosen from a list (Selected).</summary>
	public enum GuidedBrowseStartingMethod
	{
		All = 1,
		AlphabeticalIndex = 1,
		ByAlphabeticalIndex = 1,
		UnRanged = 1,
		Selected = 2,
		SearchOptions = 2,
		SearchOptionList = 2,
		Ranged = 2,
		SearchGroup = 3,
	}
}
