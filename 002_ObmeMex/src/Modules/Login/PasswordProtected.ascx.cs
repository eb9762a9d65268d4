using System;
using VerticalPlatform.Core.Security;
using MelraDex.Web;

namespace ObmeMex.Modules.Login
{
    /// <summary>
    /// Password protected user control.
    /// </summary>
    public partial class PasswordProtected : BaseForm
    {
        /// <summary>
        /// Triggers when this control OnLoad event get fired.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The fixed URL id and the failure message are kept in hidden fields for the page's
            // client script; the message falls back to the default text when the setting is
            // absent.
            hdnFixedUrlId.Value = Request.QueryString["fuid"];
            hdnMessage.Value = this.GetSetting("PasswordProtectedMessage", "Please enter a valid password!");
            ltlTitle.Text = this.GetSetting("PasswordProtectedTitle", "Please enter the password to view this content");
        }
    }
}
