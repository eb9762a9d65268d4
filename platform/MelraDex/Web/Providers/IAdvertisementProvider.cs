namespace MelraDex.Web.Providers
{
	/// <summary>A module that names the OAS advertisement positions the page's ad code lists.</summary>
	public interface IAdvertisementProvider
	{
		string GetAdvertisementPositions();
	}
}
