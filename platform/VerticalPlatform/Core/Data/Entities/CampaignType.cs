namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A kind of campaign of a bulk e-mail type; EmailProvider: the number of the provider that sends it.</summary>
	public class CampaignType
	{
		public int Id { get; set; }
		public int BulkEmailTypeId { get; set; }
		public string Name { get; set; }
		public int EmailProvider { get; set; }
	}
}
