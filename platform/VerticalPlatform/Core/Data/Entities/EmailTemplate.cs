namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An e-mail body template.</summary>
	public class EmailTemplate
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Body { get; set; }
	}
}
