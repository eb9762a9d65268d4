namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A kind of review a site's visitors can write, with its form (Form of ContentType Review and this id).</summary>
	public class ReviewType
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool HasImage { get; set; }
		public bool Enabled { get; set; }
	}
}
