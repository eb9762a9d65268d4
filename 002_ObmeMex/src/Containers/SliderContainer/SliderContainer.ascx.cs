/*
 * Renders each added module as a slide and registers a client script that drives the slider.
 * AddControl wraps each module in pnlSlides in an outer div, an h1 title and an inner div, while
 * placeholders go into pnlSlides without any wrapping. OnPreRender queues one script per container
 * instance, keyed by the instance id.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Containers.SliderContainer
{
    public partial class SliderContainer : ContainerBase
    {
        protected override void AddControl(ModuleBase control)
        {
            Control pnlSlides = FindControl("pnlSlides");

            // Without pnlSlides the module is not added at all.
            if (pnlSlides != null)
            {                
                pnlSlides.Controls.Add(new LiteralControl("<div>"));
                pnlSlides.Controls.Add(new LiteralControl("<h1>" + control.Title + "</h1>"));
                pnlSlides.Controls.Add(new LiteralControl("<div>"));
                base.AddControl(pnlSlides, control);
                pnlSlides.Controls.Add(new LiteralControl("</div>"));
                pnlSlides.Controls.Add(new LiteralControl("</div>"));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string containerInstanceId = "SliderContainer" + ModuleInstanceId.ToString();
            // The object is stored on window so that the following slider{id}.Initialize() call
            // finds it as a global; for instance 12 the script begins window.slider12 = new
            // VP.SliderContainer(12,'…'); and then calls slider12.Initialize().
            string jsCode = "window.slider" + ModuleInstanceId.ToString() + " = new VP.SliderContainer(" + ModuleInstanceId.ToString() + ",'" + contentPane.ClientID + "');" +
                "slider" + ModuleInstanceId.ToString() + ".Initialize();";
            SiteContext.Current.PageScripts.Add(containerInstanceId, jsCode);
        }

        protected override void AddPlaceholder(PlaceHolder placeHolder)
        {
            Control pnlSlides = FindControl("pnlSlides");

            if (pnlSlides != null)
            {                
                pnlSlides.Controls.Add(placeHolder);
            }
        }
    }
}
