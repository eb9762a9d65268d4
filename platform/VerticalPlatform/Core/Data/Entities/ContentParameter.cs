namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A named setting of a content item.</summary>
	public class ContentParameter
	{
		public int Id { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public string ContentParameterType { get; set; }
		public string ContentParameterValue { get; set; }
	}
}
