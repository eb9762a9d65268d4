namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>How an article's multimedia gallery resource shows its items (its attribute MultimediaGalleryType).</summary>
	public enum MultimediaGalleryViewType
	{
		Slideshow = 1,
		Gallery = 2,
	}
}
