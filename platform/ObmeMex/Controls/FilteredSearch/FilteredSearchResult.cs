using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.Controls.FilteredSearch
{
	/// <summary>One hit of a database search: the content it links to, the module's content type, its name and external URL.</summary>
	public class FilteredSearchResult
	{
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public ContentType ModuleContentType { get; set; }
		public string EntityName { get; set; }
		public bool? NewWindow { get; set; }
		public string ExternalUrl { get; set; }
	}
}
