namespace VerticalPlatform.Core.Web.Dto.GuidedBrowser
{
	/// <summary>A search-option refinement step of a guided browse.</summary>
	public class SearchOptionSegmentInformation
	{
		public int OptionSegmentKey { get; set; }
		public string Title { get; set; }
		public string NavigationUrl { get; set; }
	}
}
