namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A registered visitor of a site.</summary>
	public class PublicUser
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Email { get; set; }
		public bool Enabled { get; set; }
		/// <summary>The user asked for no more bulk e-mail.</summary>
		public bool EmailOptOut { get; set; }
	}
}
