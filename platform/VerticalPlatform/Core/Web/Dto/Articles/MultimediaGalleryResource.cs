namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class MultimediaGalleryResource : Resource
	{
		/// <summary>
		/// ProductId is kept as text, so parse it before use.
		/// </summary>
		public string ProductId { get; set; }
		public string CustomCss { get; set; }
	}
}
