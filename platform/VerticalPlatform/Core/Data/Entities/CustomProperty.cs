namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A property editors can give articles (e.g. "event date").</summary>
	public class CustomProperty
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string PropertyName { get; set; }
	}
}
