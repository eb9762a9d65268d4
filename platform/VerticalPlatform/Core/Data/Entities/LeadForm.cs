namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A stored lead form: its definition (a VerticalPlatform.UI.Forms.Core.Form as JSON) and the thank-you message.</summary>
	public class LeadForm
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Title { get; set; }
		public string Definition { get; set; }
		public string ThankMsg { get; set; }
		public bool Enabled { get; set; }
	}
}
