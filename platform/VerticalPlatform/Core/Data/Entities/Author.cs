namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An article author (or speaker, critic...); HasImage: an image of the author is in the site's media.</summary>
	public class Author
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string Degree { get; set; }
		public string Position { get; set; }
		public string Department { get; set; }
		public string Organization { get; set; }
		public string ProfileHtml { get; set; }
		public string SpeakerTitle { get; set; }
		public AuthorType AuthorType { get; set; }
		public bool HasImage { get; set; }
		public bool Enabled { get; set; }

		public string FullName
		{
			get { return FirstName + " " + LastName; }
		}
		public string Title { get; set; }
		public int? CountryId { get; set; }
	}
}
