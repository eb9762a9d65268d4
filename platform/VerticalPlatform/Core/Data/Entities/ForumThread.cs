namespace VerticalPlatform.Core.Data.Entities
{
	public class ForumThread
	{
		public int Id { get; set; }
		public int ForumTopicId { get; set; }
		public string Title { get; set; }
	}
}
