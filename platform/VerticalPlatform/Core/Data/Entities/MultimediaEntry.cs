namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A media item (image or video) of the media library.</summary>
	public class MultimediaEntry
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string MediaItemName { get; set; }
		public string ThumbnailImageLink { get; set; }
		public string TargetLink { get; set; }
		public LinkType LinkType { get; set; }
		public MultimediaType MultimediaType { get; set; }
		public int SortOrder { get; set; }
	}
}
