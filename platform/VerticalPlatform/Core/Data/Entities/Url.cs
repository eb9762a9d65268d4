/*
 * Link text and name, with flags for opening in a new window and being enabled.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A stored URL.</summary>
	public class Url
	{
		public int Id { get; set; }
		public string UrlText { get; set; }
		public string UrlName { get; set; }
		public bool NewWindow { get; set; }
		public bool Enabled { get; set; }
	}
}
