namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The columns a forum thread list can show; the number is what the settings store.</summary>
	public enum ForumThreadDisplaySetting
	{
		ThreadTitle = 1,
		ThreadAuthor = 2,
		ThreadLastPostDate = 3,
		ThreadTotalPosts = 4,
	}
}
