namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The URL of an action for one content item.</summary>
	public class ActionUrl
	{
		public int Id { get; set; }
		public int ActionId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public string Url { get; set; }
		public bool NewWindow { get; set; }
	}
}
