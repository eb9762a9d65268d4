/*
 * Shows one page of the site's exhibitions as a list of links. OnInit sets the pager's page size
 * from the ExhibitionListPageSize app setting, or from the constant when the setting is absent. It
 * then asks the exhibition service for the rows between the pager's starting and ending row
 * numbers, passes the total count back to the pager and renders the page. The markup is written
 * into a string and added to exhibitionListDiv as one literal.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web.UI;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionList : ModuleBase
    {
        /// <summary>
        /// Used only when the ExhibitionListPageSize app setting is absent.
        /// </summary>
        private const int ExhibitionListPageSize = 20;

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            var siteId = SiteContext.Current.Site.Id;
            PagerExhibitionList.Visible = true;

            var pageSize = 0;
            if (ConfigurationManager.AppSettings["ExhibitionListPageSize"] != null)
            {
                // A setting that is present but non-numeric throws from int.Parse; it is not
                // replaced by the default.
                pageSize = int.Parse(ConfigurationManager.AppSettings["ExhibitionListPageSize"], CultureInfo.InvariantCulture);
            }
            else
            {
                pageSize = ExhibitionListPageSize;
            }
            // The page size is set before the pager's row numbers are read below.
            PagerExhibitionList.RecordsPerPage = pageSize;

            var exhibitionService = ServiceFactory.CreateService<ExhibitionService>();
            var exhibitionCollection = exhibitionService.GetExhibitionBySiteIdPageList(siteId, PagerExhibitionList.StartingRowNumber,
                PagerExhibitionList.EndingRowNumber);

            // TotalCount is nullable and is read with .Value, which throws if it holds no value.
            PagerExhibitionList.TotalRecords = exhibitionCollection.TotalCount.Value;
            DisplayExhibitionList(exhibitionCollection);
        }

        /// <summary>
        /// Displays the exhibition list.
        /// </summary>
        /// <param name="exhibitionCollection">The exhibition collection.</param>
        public void DisplayExhibitionList(ExhibitionCollection exhibitionCollection)
        {
            var stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            // An empty page still adds a literal, but an empty one with no ul.
            if (exhibitionCollection.Count > 0)
            {
                var writer = new HtmlTextWriter(stringWriter);
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                foreach (var exhibition in exhibitionCollection)
                {
                    // Disabled exhibitions are skipped in the output but still take rows of the
                    // page and the total, so a page can show fewer entries than the page size.
                    if (exhibition.Enabled)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Li);
                        // These are queued after the li is open, so they land on the anchor.
                        writer.AddAttribute(HtmlTextWriterAttribute.Title, exhibition.Title);
                        var navigateUrl = UrlBuilder.GetExhibitionPageUrl(ContentType.Exhibition, exhibition.Id, null);
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, navigateUrl);
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.Write(exhibition.Name);
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                }

                writer.RenderEndTag();
            }
            exhibitionListDiv.Controls.Add(new LiteralControl(stringWriter.ToString()));
        }
    }
}
