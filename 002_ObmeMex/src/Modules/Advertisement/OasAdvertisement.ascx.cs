using System.Linq;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web.UI;
using MelraDex.Web.Providers;
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ObmeMex.Modules.Advertisement
{
	/// <summary>
	/// Displays and OAS advertisement, with a postion set as a module setting
	/// </summary>
	public class OasAdvertisement : ModuleBase, IAdvertisementProvider
	{
		#region Controls

		protected PlaceHolder phAdvertisement;

		#endregion


		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Without a configured position no script is emitted.
			string advertisementPosition = GetSetting("OasAdvertisementPosition", string.Empty);
			if (!string.IsNullOrEmpty(advertisementPosition))
			{ 
				//get site enable flag   and toggle advertisment display if necessary
				SiteService siteService = ServiceFactory.CreateService<SiteService>();
				SiteParameter siteParameter = siteService.GetSiteParameter(SiteId, ParameterType.AdvertisingEnabled);

				// Any non-empty AdvertisingEnabled value turns ads on; the value itself is not
				// checked.
				if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
				{
					// The position is placed unencoded inside a quoted script argument, so it must
					// not contain a quote.
					string advertisement = string.Format(CultureInfo.InvariantCulture, "<script type=\"text/javascript\">OAS_AD('{0}')</script>", advertisementPosition);
					phAdvertisement.Controls.Add(new LiteralControl(advertisement));
				}
			}
		}

		#endregion


        /// <summary>
        /// Gets the positions used by the Advertisement Inforamtion
        /// </summary>
        public string GetAdvertisementPositions()
        {
            ModuleService moduleService = ServiceFactory.CreateService<ModuleService>();
            var setting = moduleService.GetModuleInstanceSettings(this.ModuleInstanceId).SingleOrDefault(s => s.Name == "OasAdvertisementPosition");
            if (setting != null)
            {
                return setting.Value;

            }

            return string.Empty;
        }
	}
}
