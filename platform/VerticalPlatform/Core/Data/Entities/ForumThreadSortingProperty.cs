namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The columns a forum thread list can be sorted by; the number is what the settings store.</summary>
	public enum ForumThreadSortingProperty
	{
		Title = 1,
		Author = 2,
		LatestDate = 3,
		Post = 4,
	}
}
