namespace VerticalPlatform.Core.Web.Providers
{
	/// <summary>A module that lists videos: which article's video the page plays first (0: none).</summary>
	public interface IVideoProvider
	{
		int GetFirstVideoArticleId();
	}
}
