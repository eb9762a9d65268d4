namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A search result module's entry in the search header: its anchor (module instance id), link text and count.</summary>
	public class SearchResultData
	{
		public string ModuleInstanceId { get; set; }
		public string SearchResultModuleText { get; set; }
		public int SearchResultModuleCounts { get; set; }
	}
}
