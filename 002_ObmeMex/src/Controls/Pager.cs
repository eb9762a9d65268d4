/*
 * Builds a numbered page navigation bar into ltlPager1 for a list whose size and page length the
 * host sets through TotalRecords and RecordsPerPage. During OnPreRender it works out the page
 * count and reads the current page from the query string parameter named by PageIndexParameter. It
 * then redirects to the last page when the requested one is past it, and writes the markup. Pages
 * are grouped into sections of five. WritePager shows the current section's page numbers between
 * previous-section, previous-page, next-page and next-section items. Each link URL is the raw
 * request URL with the page parameter replaced or appended by GetPageUrl, then adjusted by
 * QueryParameters.
 */
namespace ObmeMex.Controls
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using MelraDex.Web.UI;

    /// <summary>
    /// Pager
    /// </summary>
    public class Pager : UserControl
    {
        #region Class Members

        /// <summary>
        /// Number of pages to display.
        /// </summary>
        private const int NoOfPagesToDisplay = 5;

        /// <summary>
        /// Total records.
        /// </summary>
        private int _totalRecords;

        /// <summary>
        /// Number of records per page.
        /// </summary>
        private int _recordsPerPage;

        /// <summary>
        /// Current page url
        /// </summary>
        private string _currentPageUrl = string.Empty;

        /// <summary>
        /// Current page number
        /// </summary>
        private int _currentPageNumber = 1;

        /// <summary>
        /// Number of pages.
        /// </summary>
        private int _numberOfPages = 1;

        /// <summary>
        /// Page index parameter
        /// </summary>
        private string _pageIndexParameter = string.Empty;

        /// <summary>
        /// Pager title
        /// </summary>
        private string _pagerTitle = string.Empty;

        #endregion

        #region Controls
        /// <summary>
        /// Receives the whole pager markup as text; it is not assigned when OnPreRender returns
        /// early.
        /// </summary>
        protected Literal ltlPager1;
        #endregion Controls

        #region Properties

        /// <summary>
        /// Gets or Sets the total records.
        /// </summary>
        /// <value>The total records.</value>
        public int TotalRecords
        {
            get
            {
                return this._totalRecords;
            }
            set
            {
                this._totalRecords = value;
            }
        }

        /// <summary>
        /// Gets or Sets the records per page.
        /// </summary>
        /// <value>The number of records required to be displayed in the one page.</value>
        public int RecordsPerPage
        {
            get
            {
                return this._recordsPerPage;
            }

            set
            {
                this._recordsPerPage = value;
            }
        }

        /// <summary>
        /// Gets starting row number.
        /// </summary>
        /// <value>The starting row number.</value>
        public int StartingRowNumber
        {
            get
            {
                return this.GetStartingRowNumber();
            }
        }

        /// <summary>
        /// Gets ending row number.
        /// </summary>
        /// <value>The ending row number.</value>
        public int EndingRowNumber
        {
            get
            {
                return this.GetEndingRowNumber();
            }
        }

        /// <summary>
        /// Gets or sets the link attributes.
        /// </summary>
        /// <value>The link attributes.</value>
        public StringDictionary LinkAttributes { get; set; }

        /// <summary>
        /// Gets or sets the query parameters.
        /// </summary>
        /// <value>The query parameters.</value>
        public StringDictionary QueryParameters { get; set; }

        /// <summary>
        /// Gets or sets the pager title.
        /// </summary>
        /// <value>The pager title.</value>
        public string PagerTitle
        {
            get
            {
                if (string.IsNullOrEmpty(this._pagerTitle))
                {
                    // _numberOfPages starts at 1 and is only recomputed in OnPreRender, so before
                    // then, or when there is a single page, the default title is empty. A title
                    // that was set explicitly is returned whatever the page count.
                    if (this._numberOfPages <= 1)
                    {
                        return string.Empty;
                    }

                    return "Page";
                }

                return this._pagerTitle;
            }

            set
            {
                this._pagerTitle = value;
            }
        }

        /// <summary>
        /// Gets or sets the page index parameter.
        /// </summary>
        /// <value>The page index parameter.</value>
        public string PageIndexParameter
        {
            get
            {
                if (string.IsNullOrEmpty(this._pageIndexParameter))
                {
                    // An unset or empty parameter name falls back to ppi, so assigning an empty
                    // string restores the default.
                    return "ppi";
                }

                return this._pageIndexParameter;
            }

            set
            {
                this._pageIndexParameter = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The event that is raised on the initialization of the content page.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// The event that is raised on the pre render of the content page
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // With no records, or a page length below 1, neither the pager nor a redirect is
            // produced.
            if (this._totalRecords < 1 || this._recordsPerPage < 1)
            {
                return;
            }

            // RawUrl keeps the path and the full query string. Every link built by GetPageUrl
            // starts from this value, so it has to be set before GetPageUrl or WritePager runs.
            this._currentPageUrl = Request.RawUrl;
            using (var sw = new StringWriter(CultureInfo.CurrentCulture))
            {
                var writer = new HtmlTextWriter(sw);

                // Order matters: the page count must be known before the current page is compared
                // against it.
                this._numberOfPages = this.GetNumberOfPages();
                this._currentPageNumber = this.GetCurrentPageId();

                // For example, 23 records at 10 per page give 3 pages, so a request with ppi=7 is
                // sent to the URL for page 3. A single-argument Response.Redirect ends the current
                // response, so no pager is written for that request.
                if (this._currentPageNumber > this._numberOfPages)
                {
                    this._currentPageNumber = this._numberOfPages;
                    this._currentPageUrl = this.GetPageUrl(this._currentPageNumber);
                    Response.Redirect(this._currentPageUrl);
                }

                // Both inputs are at least 1 at this point, so the computed count is at least 1.
                if (this._numberOfPages > 0)
                {
                    this.WritePager(writer);
                    this.ltlPager1.Text = sw.ToString();
                }
            }
        }

        #endregion

        #region Render Functions

        /// <summary>
        /// Write disabled link.
        /// </summary>
        /// <param name="writer">Writer</param>
        /// <param name="caption">Caption to be displayed.</param>
        private static void WriteDisabledLink(HtmlTextWriter writer, string caption)
        {
            // The caption is written as is, with no element around it, so the current page number
            // and unavailable arrows appear as plain text inside their li.
            writer.Write(caption);
        }

        /// <summary>
        /// Write Pager
        /// </summary>
        /// <param name="writer">Writer</param>
        private void WritePager(HtmlTextWriter writer)
        {
            // A page number of zero or below, which GetCurrentPageId returns for ppi=0 or a
            // negative value, produces no markup.
            if (this._currentPageNumber > 0)
            {
                int currentSectionId = GetCurrentSectionId(this._currentPageNumber);
                // Worked example: page 12 of 13 pages lies in section 3, so startPageId is 11; 13
                // is less than 15, so endPageId becomes 13 and pages 11 to 13 are listed.
                int startPageId = ((currentSectionId - 1) * NoOfPagesToDisplay) + 1;
                int endPageId = startPageId;

                // A full section ends at a multiple of five; the last section is cut short at the
                // page count.
                if (this._numberOfPages >= NoOfPagesToDisplay * currentSectionId)
                {
                    endPageId = NoOfPagesToDisplay * currentSectionId;
                }
                else
                {
                    endPageId = this._numberOfPages;
                }

              writer.WriteBeginTag("div");
              writer.WriteAttribute("class", "pager");
              writer.Write(">");

                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "pagingHolder module");
                writer.Write(">");

                  #region Page Title

                  writer.WriteBeginTag("div");
                  writer.WriteAttribute("class", "pageTitle");
                  writer.Write(">");

                  writer.WriteEncodedText(PagerTitle);

                  writer.WriteEndTag("div");
                  #endregion

                  writer.WriteBeginTag("ul");
                  writer.WriteAttribute("class", "pages module");
                  writer.Write(">");

                    writer.WriteBeginTag("li");
                    writer.WriteAttribute("class", "previousSection");
                    writer.Write(">");
                    // In section 1 the item is plain text; otherwise it goes to the last page of
                    // the previous section, for example page 10 from section 3.
                    if (currentSectionId == 1)
                    {
                      WriteDisabledLink(writer, "<<");
                    }
                    else
                    {
                      WriteHyperLink(writer, this.GetPageUrl((currentSectionId - 1) * NoOfPagesToDisplay), "<<", LinkAttributes, "Previous Section");
                    }

                    writer.WriteEndTag("li");

                    writer.WriteBeginTag("li");
                    writer.WriteAttribute("class", "previous");
                    writer.Write(">");
                    // The previous-page arrow is disabled on the first page of every section, not
                    // only on page 1, so going back across a section boundary uses the << link.
                    if (startPageId == this._currentPageNumber)
                    {
                      WriteDisabledLink(writer, "<");
                    }
                    else
                    {
                      WriteHyperLink(writer, this.GetPageUrl(this._currentPageNumber - 1), "<", LinkAttributes, "Previous Page");
                    }

                    writer.WriteEndTag("li");

                    // The loop advances startPageId itself. The endPageId != 1 test means a
                    // one-page result lists no page numbers, only the four disabled arrows.
                    for (; startPageId <= endPageId && endPageId != 1; startPageId++)
                    {
                      writer.WriteBeginTag("li");
                        // The current page gets class active and plain text; every other number
                        // becomes a link titled Page n.
                        if (startPageId == _currentPageNumber)
                        {
                          writer.WriteAttribute("class", "active");
                          writer.Write(">");
                          WriteDisabledLink(writer, startPageId.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                          writer.Write(">");
                          string hrefUrl = GetPageUrl(startPageId);
                          WriteHyperLink(writer, hrefUrl, startPageId.ToString(CultureInfo.InvariantCulture), LinkAttributes, string.Format(CultureInfo.CurrentCulture, "Page {0}", startPageId));
                        }

                        writer.WriteEndTag("li");
                    }

                    writer.WriteBeginTag("li");
                    writer.WriteAttribute("class", "next");
                    writer.Write(">");
                    // The next-page arrow is disabled on the last page of the section, mirroring
                    // the previous-page arrow.
                    if (_currentPageNumber == endPageId)
                    {
                      WriteDisabledLink(writer, ">");
                    }
                    else
                    {
                      WriteHyperLink(writer, GetPageUrl(_currentPageNumber + 1), ">", LinkAttributes, "Next Page");
                    }

                    writer.WriteEndTag("li");


                    writer.WriteBeginTag("li");
                    writer.WriteAttribute("class", "nextSection");
                    writer.Write(">");
                    // Next section opens the first page after this section, for example page 11
                    // from section 2, and is disabled when this section reaches the last page.
                    if (endPageId == this._numberOfPages)
                    {
                      WriteDisabledLink(writer, ">>");
                    }
                    else
                    {
                      WriteHyperLink(writer, this.GetPageUrl(endPageId + 1), ">>", LinkAttributes, "Next Section");
                    }

                    writer.WriteEndTag("li");

                  writer.WriteEndTag("ul");

                writer.WriteEndTag("div");
              writer.WriteEndTag("div");
            }
        }

        /// <summary>
        /// Write Hyperlink
        /// </summary>
        /// <param name="writer">Writer</param>
        /// <param name="href">String containing hyperlink.</param>
        /// <param name="caption">Caption of the hyperlink.</param>
        /// <param name="attributes">HTML attributes</param>
        /// <param name="title">Hyperlink title.</param>
        private static void WriteHyperLink(HtmlTextWriter writer, string href, string caption, StringDictionary attributes, string title)
        {
            writer.WriteBeginTag("a");
            // Only the href is attribute-encoded; the extra attributes, the title and the caption
            // are written as given. StringDictionary hands back its keys lower-cased, so attribute
            // names appear in lower case.
            writer.WriteAttribute("href", href, true);
            if (attributes != null)
            {
                foreach (string attributeName in attributes.Keys)
                {
                    writer.WriteAttribute(attributeName, attributes[attributeName]);
                }
            }

            writer.WriteAttribute("title", title);
            writer.Write(">");
            writer.Write(caption);
            writer.WriteEndTag("a");
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Gets the page Id.
        /// </summary>
        /// <returns>Page Id.</returns>
        private int GetCurrentPageId()
        {
            int pageId = 1;

            // A missing or empty parameter means page 1. Any other value must parse as an integer
            // or a ModuleException is thrown; zero and negative numbers parse and are returned.
            if ((!string.IsNullOrEmpty(Request.QueryString[this.PageIndexParameter])) && !int.TryParse(Request.QueryString[this.PageIndexParameter], out pageId))
            {
                throw new ModuleException("Invalid page id.pageNumber");
            }

            return pageId;
        }

        /// <summary>
        /// Gets the page url.
        /// </summary>
        /// <param name="pageId">Page Id.</param>
        /// <returns>Page Url string.</returns>
        private string GetPageUrl(int pageId)
        {
            string newUrl = string.Empty, requestUrl = string.Empty, queryString = string.Empty, queryStringNew = string.Empty;
            string[] arrQueryString = null;
            bool blnPageNumberPresent = false;

            // Leading and trailing ? and & are trimmed, so /list? is treated as having no query
            // string and /list?a=1& leaves no empty final pair.
            requestUrl = this._currentPageUrl.Trim();
            requestUrl = requestUrl.Trim('?', '&');
            if (requestUrl.Contains('?'))
            {
                // queryStringNew holds the path before the first ?, and queryString holds
                // everything after it.
                queryStringNew = requestUrl.Remove(requestUrl.IndexOf('?'));
                queryString = requestUrl.Substring(requestUrl.IndexOf('?') + 1);
                if (!string.IsNullOrEmpty(queryString))
                {
                    arrQueryString = queryString.Split('&');

                    // Find the location of Page Number
                    for (int i = 0; i < arrQueryString.Length; i++)
                    {
                        // Only a pair whose name equals the parameter exactly is replaced, so
                        // ppix=2 is left alone; the first matching pair wins.
                        if (arrQueryString[i].Contains(this.PageIndexParameter) && arrQueryString[i].Split('=')[0] == this.PageIndexParameter)
                        {
                            arrQueryString[i] = this.PageIndexParameter + "=" + pageId;
                            blnPageNumberPresent = true;
                            break;
                        }
                    }

                    // Example: /list?x=1&ppi=2 for page 3 becomes /list?x=1&ppi=3, with the other
                    // pairs kept in their order.
                    if (blnPageNumberPresent)
                    {
                        newUrl = queryStringNew + "?";
                        for (int i = 0; i < arrQueryString.Length; i++)
                        {
                            if (i == arrQueryString.Length - 1)
                            {
                                newUrl = newUrl + arrQueryString[i];
                            }
                            else
                            {
                                newUrl = newUrl + arrQueryString[i] + "&";
                            }
                        }
                    }
                    else
                    {
                        // When the parameter is absent it is appended: /list?x=1 for page 3 gives
                        // /list?x=1&ppi=3. With no query string at all, /list gives /list?ppi=3.
                        newUrl = requestUrl + "&" + this.PageIndexParameter + "=" + pageId;
                    }
                }
            }
            else
            {
                newUrl = requestUrl + "?" + this.PageIndexParameter + "=" + pageId;
            }

            // Only a non-empty URL gets the QueryParameters overrides.
            if (!string.IsNullOrEmpty(newUrl))
            {
                newUrl = this.SetQueryStringParameters(newUrl);
            }

            return newUrl;
        }

        /// <summary>
        /// Sets the query string parameters.
        /// </summary>
        /// <param name="url">URL string.</param>
        /// <returns>URL string.</returns>
        private string SetQueryStringParameters(string url)
        {
            if (QueryParameters != null)
            {
                foreach (string attributeName in QueryParameters.Keys)
                {
                    // A parameter already in the request has its name=value text replaced wherever
                    // it occurs in the URL, so sort=date becomes sort=name. A parameter not in the
                    // request is appended with a leading &.
                    if (Request.QueryString[attributeName] != null)
                    {
                        string oldString = attributeName + "=" + Request.QueryString[attributeName].ToString();
                        string newString = attributeName + "=" + this.QueryParameters[attributeName].ToString();
                        url = url.Replace(oldString, newString);
                    }
                    else
                    {
                        url = url + string.Format(CultureInfo.InvariantCulture, "&{0}={1}", attributeName, this.QueryParameters[attributeName].ToString());
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Gets the starting row number.
        /// </summary>
        /// <returns>Starting row number of the page displayed.</returns>
        private int GetStartingRowNumber()
        {
            this._currentPageNumber = this.GetCurrentPageId();
            // Example: page 3 at 10 per page gives row 21 here and 30 from GetEndingRowNumber.
            // Neither is capped at TotalRecords or clamped to the page count, and both reread the
            // query string and overwrite the stored current page.
            return this._recordsPerPage * (this._currentPageNumber - 1) + 1;
        }

        /// <summary>
        /// Gets the ending row number.
        /// </summary>
        /// <returns>Ending Row number of the page displayed.</returns>
        private int GetEndingRowNumber()
        {
            this._currentPageNumber = this.GetCurrentPageId();
            return this._recordsPerPage * this._currentPageNumber;
        }

        /// <summary>
        /// Gets number of pages.
        /// </summary>
        /// <returns>Number of Pages.</returns>
        private int GetNumberOfPages()
        {
            // Ceiling division: 23 records at 10 per page give 2 full pages plus a remainder of 3,
            // so 3 pages. A page length of zero or below leaves the stored count unchanged.
            int records = 0;
            if (_recordsPerPage > 0)
            {
                this._numberOfPages = this._totalRecords / this._recordsPerPage;
                records = this._totalRecords % this._recordsPerPage;
            }

            if (records > 0)
            {
                this._numberOfPages++;
            }

            return _numberOfPages;
        }

        /// <summary>
        /// Gets current section id.
        /// </summary>
        /// <param name="currentPageId">Current Page Id.</param>
        /// <returns>Current section Id.</returns>
        private static int GetCurrentSectionId(int currentPageId)
        {
            int currentSectionID = 1;
            // Sections start at 1 and hold five pages each: page 5 is in section 1, page 6 in
            // section 2 and page 10 in section 2.
            if (currentPageId % NoOfPagesToDisplay == 0)
            {
                currentSectionID = currentPageId / NoOfPagesToDisplay;
            }
            else
            {
                currentSectionID = (currentPageId / NoOfPagesToDisplay) + 1;
            }

            return currentSectionID;
        }

        #endregion
    }
}
