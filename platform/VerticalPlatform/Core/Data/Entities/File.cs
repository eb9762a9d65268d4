namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A stored file (document) of a site.</summary>
	public class File
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string FileName { get; set; }
	}
}
