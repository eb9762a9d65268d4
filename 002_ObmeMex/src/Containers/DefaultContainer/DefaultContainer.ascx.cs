/*
 * Places every module added to the container inside its contentPane control; if no control with
 * that id is found, the module is not added.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

using MelraDex.Web.UI;

namespace ObmeMex.Containers.DefaultContainer
{
    public partial class DefaultContainer : ContainerBase
    {
        protected override void AddControl(ModuleBase control)
        {
            Control contentPane = FindControl("contentPane");

            if (contentPane != null)
            {
                base.AddControl(contentPane, control);
            }
        }
    }
}
