/*
 * Renders each added module as an accordion section, then registers a client script that turns the
 * pane into an accordion. AddControl writes an h3 heading with the module title as a link, then
 * the module wrapped in a div, so contentPane holds heading and body pairs in the order modules
 * are added. OnPreRender queues the script once per container instance.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Containers.AccordionContainer
{
    public partial class AccordionContainer : ContainerBase    
    {
        protected override void AddControl(ModuleBase control)
        {
            Control contentPane = FindControl("contentPane");

            // Without a contentPane control the module is not added, so nothing is rendered for
            // it.
            if (contentPane != null)
            {
                contentPane.Controls.Add(new LiteralControl("<h3>"));
                contentPane.Controls.Add(new LiteralControl("<a>" + control.Title + "</a>"));
                contentPane.Controls.Add(new LiteralControl("</h3>"));
                contentPane.Controls.Add(new LiteralControl("<div>"));
                base.AddControl(contentPane, control);
                contentPane.Controls.Add(new LiteralControl("</div>"));

            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);


            // Only the exact string "True" turns on persisting the selected item; a missing
            // setting falls back to "False".
            bool isMultiAccordionContainerSelected = GetSetting("ContainerPersistSelecteItem", "False") == "True";

            string containerInstanceId = "AccordionContainer" + ModuleInstanceId.ToString();
            string jsCode = "var acc" + ModuleInstanceId.ToString() + " = new VP.AccordionContainer(" + ModuleInstanceId.ToString() + ",'" + contentPane.ClientID + "'," + isMultiAccordionContainerSelected.ToString().ToLowerInvariant() + ");acc" + ModuleInstanceId.ToString() + ".Initialize();";
            SiteContext.Current.PageScripts.Add(containerInstanceId, jsCode);
        }
    }
}
