namespace VerticalPlatform.Core.Data.Entities
{
	public class SubHome
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public bool Enabled { get; set; }
		/// <summary>The category whose children the sub-home shows.</summary>
		public int CategoryId { get; set; }
	}
}
