namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The kinds of guided browse a guided browse search group belongs to; the number is what the tables store.</summary>
	public enum GuidedBrowseType
	{
		Show = 1,
		Prebuilt = 1,
		PrebuiltRanged = 1,
		Fixed = 2,
		Default = 2,
	}
}
