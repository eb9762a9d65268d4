namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A phone or fax number of a contact.</summary>
	public class Phone
	{
		public int Id { get; set; }
		public int ContactId { get; set; }
		public ContactType ContactType { get; set; }
		public string Number { get; set; }
	}
}
