namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An e-mail address of a contact.</summary>
	public class Email
	{
		public int Id { get; set; }
		public int ContactId { get; set; }
		public string EmailAddress { get; set; }
	}
}
