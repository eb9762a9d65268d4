namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	/// <summary>Values of the ShowManufacturerLogo category parameter (the site's parameter holds Hide or not).</summary>
	public enum ShowManufacturerLogoParameter
	{
		UseSiteSetting = 1,
		Hide = 2,
	}
}
