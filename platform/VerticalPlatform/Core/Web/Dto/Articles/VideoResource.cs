/*
 * A resource's video settings: the video id, autoplay, and the width and height held as text.
 */
namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class VideoResource : Resource
	{
		public string VideoId { get; set; }
		public string Width { get; set; }
		public string Height { get; set; }
		public bool IsAutoPlay { get; set; }
	}
}
