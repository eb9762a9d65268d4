namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>A video of a playlist setting: its player id, name and thumbnail file.</summary>
	public class VideoPlayListVideo
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Image { get; set; }
	}
}
