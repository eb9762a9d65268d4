/*
 * Renders one page of citations for the product whose id comes from the "pid" query string, plus a
 * logo image and a hidden input for client script. OnLoad sets up the pager first, because the
 * service call reads its starting and ending row numbers to fetch only the current page with the
 * configured duration and sort. The list and the hidden input are written into one string buffer
 * and added to the placeholder as a single Literal. The hidden input holds the module instance id
 * of an enclosing product-detail tab container, or 0 if none is found. With no citations, nothing
 * is rendered and the module reports itself empty; dependent modules are updated either way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;
using ObmeMex.Controls;

namespace ObmeMex.Modules.Citations
{
    public class Citations : ModuleBase
    {
        private CitationService _citationService = ServiceFactory.CreateService<CitationService>();

        /// <summary>
        /// Compared with the runtime type name of each ancestor control, not with the declared
        /// class name.
        /// </summary>
        private const string TabContainerName = "containers_tabcontainer_tabcontainer_ascx";
        private const string ProductDetailTabContainerClass = "productDetailTabContainer";
        /// <summary>
        /// Set only when the service returns no citations for this page; surfaced through IsEmpty.
        /// </summary>
        private bool _isEmpty;

        protected PlaceHolder citationsListPlaceholder;
        protected Pager citationListPager;
        protected HtmlImage citationLogoImage;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        /// <summary>
        /// Returns 0 when "pid" is missing or not an integer, for example "pid=abc".
        /// </summary>
        public int ProductId
        {
            get
            {
                int id;
                if (!string.IsNullOrEmpty(Request.QueryString["pid"])
                    && int.TryParse(Request.QueryString["pid"], out id))
                    return id;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Defaults to "10"; int.Parse throws if the setting holds a non-numeric value.
        /// </summary>
        private int PageSize
        {
            get
            {
                return int.Parse(GetSetting("CitationsPageSize", "10"));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The pager must be configured here, before its row range is read in the service call
            // below.
            citationListPager.Visible = true;
            citationListPager.RecordsPerPage = PageSize;
            // Adding the module instance id gives each instance its own page parameter, for
            // example "clpi_42", so two citation modules on one page page independently.
            citationListPager.PageIndexParameter = string.Format("clpi_{0}", ModuleInstanceId);

            // By default the duration is 12 and the sort expression is "title asc", built from the
            // separate sort-by and sort-order settings.
            var citations = _citationService.GetCitationsByProductIdDuration(ProductId, int.Parse(GetSetting("CitationsDuration", "12")), string.Format("{0} {1}", GetSetting("CitationsSortBy", "title"), GetSetting("CitationsSortOrder", "asc")), citationListPager.StartingRowNumber, citationListPager.EndingRowNumber);
            if (citations.Any())
            {
                // TotalCount covers every page, not just the rows returned, so it drives both the
                // pager and the count shown in the title.
                citationListPager.TotalRecords = citations.TotalCount.Value;

                Title = string.Format("Citations ({0})", citations.TotalCount.Value);

                // The list is written before the hidden input, so the input follows the citations
                // in the Literal; the logo is set on its own server control and is not part of
                // this markup.
                using (HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(CultureInfo.CurrentCulture)))
                {
                    RenderCitationsList(writer, citations);
                    SetCitationLogoUrl();
                    RenderHiddenTabDetails(writer);

                    Literal ll = new Literal();
                    // InnerWriter is the StringWriter passed to the constructor, so this is all of
                    // the HTML written above.
                    ll.Text = writer.InnerWriter.ToString();
                    citationsListPlaceholder.Controls.Add(ll);
                }
            }
            else
            {
                _isEmpty = true;
            }

            UpdateDependentModules();
        }

        private void RenderCitationsList(HtmlTextWriter htmlWriter, CitationCollection citations)
        {
            // Entry numbers start at the pager's starting row number and go up by one for each
            // citation on the page.
            int currentPageRecordCount = citationListPager.StartingRowNumber;
            foreach (var citation in citations)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "csl-entry");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write(string.Format("({0}) ", currentPageRecordCount++));

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                // The link uses PubmedUrl when it is present and falls back to ArticleUrl when it
                // is null or empty.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, !string.IsNullOrEmpty(citation.PubmedUrl) ? citation.PubmedUrl : citation.ArticleUrl);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.WriteEncodedText(citation.Title);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                // The journal span is left out entirely when the citation has no journal name.
                if (!string.IsNullOrEmpty(citation.JournalName))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "container-title");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.I);
                    htmlWriter.WriteEncodedText(citation.JournalName);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }


                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "published-date");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                // Full month name, day without a leading zero and four-digit year, in the current
                // culture.
                htmlWriter.WriteEncodedText(citation.PublishedDate.ToString("MMMM d, yyyy"));
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.WriteEncodedText(citation.Authors);
                htmlWriter.RenderEndTag();

                // Closes the "csl-entry" div opened at the top of the loop.
                htmlWriter.RenderEndTag();
            }
        }

        private void SetCitationLogoUrl()
        {
            // The logo path is specific to each site, built from the current site id.
            string url = string.Format("/Media/{0}/images/powered-by-scrazzl.png", SiteContext.Current.Site.Id);
            citationLogoImage.Src = url;
        }

        private void RenderHiddenTabDetails(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hiddenCitationsTabId");
            // Written as 0 when no matching tab container encloses this module.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, FindProductDetailTabsContainerId().ToString(CultureInfo.InvariantCulture));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();
        }

        private int FindProductDetailTabsContainerId()
        {
            int productDetailTabsContainer = 0;

            var tabContainer = GetProductDetailTabContainer();
            if (tabContainer != null)
            {
                productDetailTabsContainer = tabContainer.ModuleInstanceId;
            }
            return productDetailTabsContainer;
        }

        /// <summary>
        /// Walks up from the direct parent and returns the first TabContainer whose custom CSS
        /// class contains the product-detail class. It returns null if none is found, or if a
        /// ModuleException is thrown, which is logged and not rethrown.
        /// </summary>
        private ObmeMex.Containers.TabContainer.TabContainer GetProductDetailTabContainer()
        {
            ObmeMex.Containers.TabContainer.TabContainer productDetailTabContainer = null;
            try
            {
                Control parentControl = this.Parent;
                do
                {
                    // The type-name check comes before the cast, so other ancestor controls are
                    // passed over and not cast.
                    if (parentControl.GetType().Name == TabContainerName)
                    {
                        var containerModule = (ObmeMex.Containers.TabContainer.TabContainer)parentControl;
                        if (containerModule.ModuleInstanceInformation.Instance.CustomCssClass.Contains(ProductDetailTabContainerClass))
                        {
                            productDetailTabContainer = containerModule;
                            break;
                        }
                    }
                    // Stepping up before the loop test means the walk ends once the current
                    // control has no parent.
                    parentControl = parentControl.Parent;
                }
                while (parentControl.Parent != null);
            }
            catch (ModuleException error)
            {
                Log.Error(error);
            }

            return productDetailTabContainer;
        }
    }
}
