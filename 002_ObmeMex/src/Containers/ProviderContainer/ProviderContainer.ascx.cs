/*
 * Hosts modules and placeholders directly in divContainer, and during init copies this container's
 * settings into provider flags on the shared Settings object. Both add methods drop their input
 * when divContainer cannot be found.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using MelraDex.Web.UI;
using MelraDex.Web;

namespace ObmeMex.Containers.ProviderContainer
{
    public partial class ProviderContainer : ContainerBase
    {
        protected override void AddControl(ModuleBase control)
        {
            Control divContainer = FindControl("divContainer");

            if (divContainer != null)
            {
                base.AddControl(divContainer, control);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Only the exact string "True" enables each flag; a missing setting falls back to
            // "False", which turns it off.
            bool enableAnalytics = GetSetting("IsAnalyticProviderContainer", "False") == "True";
            Settings.IsWebnalyticsEnabled = enableAnalytics;

            bool enableTitle = GetSetting("IsTitleProviderContainer", "False") == "True";
            Settings.IsTitleProviderContainer = enableTitle;

            // Set on every init of this container, whatever its settings say.
            Settings.IsProviderContainer = true;
        }

        protected override void AddPlaceholder(PlaceHolder placeHolder)
        {

            Control divContainer = FindControl("divContainer");

            if (divContainer != null)
            {
                divContainer.Controls.Add(placeHolder);
            }
        }
    }
}
