/*
 * Shows one randomly chosen advertisement in an IFRAME. The advertisement type comes from the
 * module's "AdvertisementType" setting, which also sets the frame's pixel width and height.
 */
using VerticalPlatform.Core.Services;
using MelraDex.Web.UI;
using System;
using System.Globalization;
using System.Web.UI.HtmlControls;

namespace ObmeMex.Modules.Advertisement
{
	/// <summary>
	/// Displays an advertisement
	/// </summary>
	public class Advertisement : ModuleBase
	{
		#region Controls

		protected HtmlGenericControl ifrmAds;
		#endregion

		#region Fields

		private AdvertisementService _adService = ServiceFactory.CreateService<AdvertisementService>();

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{  
			base.OnLoad(e);

			string advertisementTypeId = GetSetting("AdvertisementType");
			int adTypeId = 0;

			// If the setting is missing or not an integer, no attributes are added and the frame
			// is left as declared in markup.
			if (!string.IsNullOrEmpty(advertisementTypeId) && int.TryParse(advertisementTypeId, out adTypeId))
			{
				VerticalPlatform.Core.Data.Entities.AdvertisementType adType = _adService.GetAdvertisementType(adTypeId);
				if (adType != null)
				{
					// Set the IFRAME width and height based off the advertisement type
					int width = adType.Width;
					int height = adType.Height;

					ifrmAds.Attributes.Add("width", width.ToString(CultureInfo.InvariantCulture) + "px");
					ifrmAds.Attributes.Add("height", height.ToString(CultureInfo.InvariantCulture) + "px");

                  
                    // A random advertisement is only looked up after the type is found, so the
                    // frame size is always set before its source.
                    VerticalPlatform.Core.Data.CompositeEntities.AdvertisementInformation adInfo = _adService.GetRandomAdvertisement(adTypeId);

                    if (adInfo != null)
                    {
                        // The frame gets a "src" only when an advertisement and its URL exist.
                        // Otherwise it keeps its size but has no source.
                        if (adInfo.AdUrl != null)
                            ifrmAds.Attributes.Add("src", adInfo.AdUrl.UrlText);
                    }
				}
			}
		}

		#endregion

	}
}
