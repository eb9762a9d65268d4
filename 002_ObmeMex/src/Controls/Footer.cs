namespace ObmeMex.Controls
{
    using System;
    using System.Web.UI.HtmlControls;

    using MelraDex.Web.UI;

    /// <summary>
    /// Footer
    /// </summary>
    public class Footer : ModuleBase
    {
        #region Controls
        protected HtmlGenericControl divFooter;
        #endregion Controls

        #region Event Handlers

        /// <summary>
        /// It provides method for the handler function
        /// </summary>
        /// <param name="e">Object e.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // FooterText is assigned as raw HTML. An empty or missing setting leaves whatever
            // markup the div already has.
            string footer = GetSetting("FooterText");
            if (!string.IsNullOrEmpty(footer))
            {
                divFooter.InnerHtml = footer;
            }
        }

        #endregion
    }
}
