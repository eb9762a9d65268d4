namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A web address of a contact.</summary>
	public class Website
	{
		public int Id { get; set; }
		public int ContactId { get; set; }
		public int? UrlId { get; set; }
		public ContactType ContactType { get; set; }
	}
}
