namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A bulk e-mail campaign; its HTML and text bodies are EmailTemplate rows.</summary>
	public class Campaign
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Name { get; set; }
		public int? HtmlTemplateId { get; set; }
		public int? TextTemplateId { get; set; }
		public int CampaignTypeId { get; set; }
		/// <summary>When the campaign was sent; null while it is not.</summary>
		public System.DateTime? CampaignDeployedDate { get; set; }
	}
}
