namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user's subscription to a forum thread: whether new posts are mailed to them.</summary>
	public class UserForumThread
	{
		public int Id { get; set; }
		public int UserId { get; set; }
		public int ForumThreadId { get; set; }
		public bool ReceiveEmailAlert { get; set; }
		public bool Enabled { get; set; }
	}
}
