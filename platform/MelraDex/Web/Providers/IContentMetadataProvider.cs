namespace MelraDex.Web.Providers
{
	/// <summary>A module that offers the SEO metadata (keywords, description, title) of the content it shows.</summary>
	public interface IContentMetadataProvider
	{
		ContentMetadata GetContentMetadata();
	}
}
