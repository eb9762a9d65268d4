namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A host name a site answers to.</summary>
	public class HttpAlias
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string HttpAliasName { get; set; }
		public bool IsPrimary { get; set; }
	}
}
