namespace VerticalPlatform.Core.Data.Entities
{
	public class ForumTopic
	{
		public int Id { get; set; }
		public string Title { get; set; }
	}
}
