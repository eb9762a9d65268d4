/*
 * Adds each module into the contentPane control when it exists; without that control the module is
 * dropped and nothing renders for it.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using MelraDex.Web.UI;

namespace ObmeMex.Containers.PrimaryContainer
{
    public partial class PrimaryContainer : ContainerBase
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
