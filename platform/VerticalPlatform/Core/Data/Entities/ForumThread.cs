namespace VerticalPlatform.Core.Data.Entities
{
	public class ForumThread
	{
		public int Id { get; set; }
		public string Title { get; set; }
	}
}
