namespace VerticalPlatform.Core.Data.Entities
{
	public class ForumThreadPost
	{
		public int Id { get; set; }
		public string Subject { get; set; }
	}
}
