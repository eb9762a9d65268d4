/*
 * Builds the sub-home navigation menu as an HTML unordered list and places the markup in a
 * literal. On load the control first reads the selected sub-home id from the query string, then
 * writes a fixed Home tab followed by one tab for each enabled sub-home of the current site. The
 * stored id decides which tab gets the active class, and a matching sub-home also sets the current
 * page title.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    /// <summary>
    /// Sub homes user control.
    /// </summary>
    public partial class SubHomes : ModuleBase
    {
        #region variables

        // ignore spell checking: menu

        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        /// <summary>
        /// Zero means no sub-home was selected, and the Home tab is then the active one; the field
        /// keeps zero when shid is missing or not an integer.
        /// </summary>
        private int _subHomeId;

        #endregion variables

        #region methods

        /// <summary>
        /// Triggers when this control OnLoad event get fired.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The id has to be read before rendering, because both tab renderers compare against
            // it.
            this.LoadCurrentSubHome();
            this.RenderSubHomeMenu();
        }

        private void LoadCurrentSubHome()
        {
            int subHomeId;
            if (!string.IsNullOrEmpty(Request.QueryString["shid"]) && Int32.TryParse(Request.QueryString["shid"], out subHomeId))
            {
                _subHomeId = subHomeId;
            }
        }

        private void RenderSubHomeMenu()
        {
            // The markup goes into a string buffer rather than the response, so the finished HTML
            // can be assigned to the literal as one string.
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);

            this.RenderSubHomeHtml(htmlWriter);

            ltlSubHomeMenu.Text = writer.ToString();
        }

        private void RenderSubHomeHtml(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "subHomesMenu");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            this.RenderHomeTabHtml(htmlWriter);
            this.RenderSubHomeTabsHtml(htmlWriter);

            htmlWriter.RenderEndTag();
        }

        private void RenderHomeTabHtml(HtmlTextWriter htmlWriter)
        {
            string url = string.Empty;
            url = UrlBuilder.GetHomePageUrl();

            if (_subHomeId == 0)
            {
                // AddAttribute applies to the next RenderBeginTag call, so the class lands on the
                // li and not on the anchor.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "active");
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Home");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url.ToString());
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("Home");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        private void RenderSubHomeTabsHtml(HtmlTextWriter htmlWriter)
        {
            string url = string.Empty;
            foreach (VerticalPlatform.Core.Data.Entities.SubHome subHome in _categoryService.GetEnabledSubHomesBySiteId(SiteContext.Current.Site.Id))
            {
                // The matching tab is marked active, and its display name replaces the current
                // page title.
                if (_subHomeId == subHome.Id)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "active");
                    SiteContext.Current.CurrentPage.Title = subHome.DisplayName;
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, subHome.DisplayName);
                url = UrlBuilder.GetSubHomeUrl(subHome);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url.ToString());
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(subHome.DisplayName);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }
        #endregion methods
    }
}
