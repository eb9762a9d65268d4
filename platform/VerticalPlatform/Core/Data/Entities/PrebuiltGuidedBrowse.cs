namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>One segment of a prebuilt guided browse: a page of the segmented group's options that start with a character.</summary>
	public class PrebuiltGuidedBrowse
	{
		public string StartCharacter { get; set; }
		public int RangeIndex { get; set; }
		public int StartSearchOptionId { get; set; }
		public string StartSearchOptionName { get; set; }
		public int EndSearchOptionId { get; set; }
		public string EndSearchOptionName { get; set; }
		public string AllSearchOptionIds { get; set; }
	}
}
