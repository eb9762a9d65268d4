namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A site's mailing list at a bulk e-mail provider (Provider: its name, ProviderListId: the list's id there).</summary>
	public class BulkEmailList
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Provider { get; set; }
		public string ProviderListId { get; set; }
	}
}
