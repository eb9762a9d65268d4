namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A contact record of a vendor.</summary>
	public class Contact
	{
		public int Id { get; set; }
		public ContactEntityType ContactEntityType { get; set; }
		public int EntityId { get; set; }
	}
}
