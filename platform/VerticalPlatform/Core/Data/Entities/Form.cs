namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A stored form definition (JSON, see VerticalPlatform.UI.Forms.Core.Form) of a content item.</summary>
	public class Form
	{
		public int Id { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public string Definition { get; set; }
	}
}
