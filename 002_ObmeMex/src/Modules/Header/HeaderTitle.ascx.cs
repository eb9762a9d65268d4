using System;
using System.Text;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    // Ignore Spelling: Ascx

    public partial class HeaderTitle : ModuleBase
    {
        #region methods

        /// <summary>
        /// Triggers when this page OnLoad event get fired.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The title is rendered only after the page finishes rendering, so a header title that
            // other modules set during the request is included.
            base.PageBase.PageRendered += this.PageBase_PageRendered;
        }

        public void PageBase_PageRendered(object sender, EventArgs e)
        {
            this.RenderHeaderTitle();
        }

        /// <summary>
        /// Render HeaderTitle
        /// </summary>
        private void RenderHeaderTitle()
        {
            StringBuilder sb = new StringBuilder();
            // The header title is inserted into the heading as is, with no encoding.
            string headerTitle = @"<h1 class=""primary header"">" + SiteContext.Current.HeaderTitle + @"</h1>";
            sb.Append(headerTitle);

            ltlHeaderTitle.Text = sb.ToString();
        }
        #endregion methods
    }
}
