/*
 * Renders a paged HTML list of email campaign archives for one module instance, with sorting and
 * filtering each switched on by a module setting. OnLoad reads the settings and builds the sort
 * links. It parses the filter from query-string keys ending in the module instance id, sets up the
 * pager, fetches one page of campaigns from the bulk email service and writes them as markup into
 * a literal, then fills the year and month lists. OnPreRender runs afterwards and copies the
 * parsed filter values back into the filter controls. The sort and filter fields are shared state
 * that these steps fill in this order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MelraDex.Web;

namespace ObmeMex.Modules.BulkEmail
{
    using Core = VerticalPlatform.Core;

    /// <summary>
    /// Keys built from a prefix (calsb_, calso_, calf_, pi_) plus ModuleInstanceId let several
    /// copies of the module on one page keep separate sort, filter and page state in the same URL.
    /// </summary>
    public class CampaignArchivesList : MelraDex.Web.UI.ModuleBase
    {
        /// <summary>
        /// jQuery UI datepicker pattern handed to the client script; its yy is a four-digit year,
        /// so it produces the same text as the .NET yyyy-MM-dd pattern used to parse filter dates.
        /// </summary>
        private const string DateTimeFormatJquery = "yy-mm-dd";
        private const string DateTimeFormatOfFilter = "yyyy-MM-dd";
        /// <summary>
        /// Display pattern for the deployed date: full weekday name, full month name, two-digit day
        /// and four-digit year, formatted with the current culture.
        /// </summary>
        private const string DateTimeFormatCampaignArchiveList = "dddd, MMMM dd, yyyy";
        /// <summary>
        /// Prefix of the anchor name that the sort links jump back to, so the page scrolls to this
        /// module after navigation.
        /// </summary>
        private const string CampaignArchiveListModuleInstancePrefix = "cal_";
        private Core.Services.BulkEmailService _bulkEmailService = Core.Services.ServiceFactory.CreateService<Core.Services.BulkEmailService>();
        /// <summary>
        /// Backing fields for SortBy and SortOrder; RenderCampaignList writes default values into
        /// them directly.
        /// </summary>
        private Core.Data.Entities.CampaignArchiveListSortBy _sortBy;
        private Core.Data.Entities.CampaignArchiveListSortOrder _sortOrder;
        /// <summary>
        /// Filter values parsed from the calf_ key; InitializeFilterDateValues turns month and year
        /// into the _startDate/_endDate range passed to the service, and OnPreRender copies them
        /// back into the controls.
        /// </summary>
        private string _selectedMonth = string.Empty;
        private string _selectedYear = string.Empty;
        private int? _filterByCampaignTypeId;
        private DateTime? _startDate;
        private DateTime? _endDate;
        /// <summary>
        /// Set from module settings in InitializeSortingAndFiltering, which runs before anything in
        /// OnLoad reads them.
        /// </summary>
        private bool _enableFilter;
        private bool _enableSorting;
        /// <summary>
        /// Reported through IsEmpty; set only when filtering is off and the service returns no
        /// campaigns.
        /// </summary>
        private bool _isEmpty;
        private string _camplaignName;

        protected HtmlGenericControl divCampaignFilter;
        protected HtmlAnchor lnkScrollPosition;
        protected TextBox campaignNameTxt;
        protected DropDownList ddlCampaignType;
        protected DropDownList ddlyear;
        protected DropDownList ddlMonth;
        protected HtmlGenericControl divCampaignSorting;
        protected HyperLink lnkSortByDateDeployed;
        protected HyperLink lnkSortByCampaign;
        protected Literal ltlCampaignList;
        protected ObmeMex.Controls.Pager pagerCampaignArchiveList;

        private Core.Data.Entities.CampaignArchiveListSortBy SortBy
        {
            get
            {
                string key = "calsb" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
                int sortBy;

                // The query is read only while the field is still None, so once a default has been
                // assigned or the URL has supplied a value, later reads return the stored value. A
                // missing or non-numeric value leaves the field unchanged; any parsed integer is
                // cast to the enum as is.
                if (!string.IsNullOrEmpty(key) && _sortBy == Core.Data.Entities.CampaignArchiveListSortBy.None &&
                    int.TryParse(Request.QueryString[key], out sortBy))
                {
                    _sortBy = (Core.Data.Entities.CampaignArchiveListSortBy)sortBy;
                }

                return _sortBy;
            }
        }

        private Core.Data.Entities.CampaignArchiveListSortOrder SortOrder
        {
            get
            {
                string key = "calso" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
                int sortOrder;

                // Unlike SortBy, this re-parses the query on every read, so a value in the URL
                // wins over any default assigned to _sortOrder; the stored field comes back only
                // when the key is absent or not numeric.
                if (!string.IsNullOrEmpty(key) && int.TryParse(Request.QueryString[key], out sortOrder))
                {
                    _sortOrder = (Core.Data.Entities.CampaignArchiveListSortOrder)sortOrder;
                }

                return _sortOrder;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Runs after OnLoad has filled the year and month lists and bound the campaign type
            // list, so the parsed values are applied to lists that already hold their items.
            if (_enableFilter)
            {
                if (!string.IsNullOrEmpty(_selectedYear))
                {
                    ddlyear.SelectedValue = _selectedYear;
                }

                if (!string.IsNullOrEmpty(_selectedMonth))
                {
                    ddlMonth.SelectedValue = _selectedMonth;
                }

                if (!string.IsNullOrEmpty(_camplaignName))
                {
                    campaignNameTxt.Text = _camplaignName;
                }

                if ((_filterByCampaignTypeId != null && _filterByCampaignTypeId > 0) || _filterByCampaignTypeId.HasValue)
                {
                    ddlCampaignType.SelectedValue = _filterByCampaignTypeId.ToString();
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Must come first: it sets _enableFilter and _enableSorting, which the branches below
            // test.
            InitializeSortingAndFiltering();

            if (_enableFilter)
            {
                InitializeScripts();
                InitializeFilterValues();
            }

            if (_enableSorting)
            {
                // The links are built before RenderCampaignList assigns default sort values, so
                // they reflect only what the URL carries.
                InitializeSortingLinks(lnkSortByCampaign, Core.Data.Entities.CampaignArchiveListSortBy.Campaign);
                InitializeSortingLinks(lnkSortByDateDeployed, Core.Data.Entities.CampaignArchiveListSortBy.DateDeployed);
            }

            InitializePager();
            RenderCampaignList();

            // Called last in OnLoad; OnPreRender later selects the parsed year and month in these
            // lists.
            PopulateYearMonthDropDownLists();
        }

        private void PopulateYearMonthDropDownLists()
        {
            // An invariant DateTimeFormatInfo gives English month names in a 13-element array
            // whose last entry is empty; the count guard stops after twelve, giving values 1 to 12
            // after the 0 placeholder.
            DateTimeFormatInfo dtinfo = new DateTimeFormatInfo();
            string[] monthnames = dtinfo.MonthNames;
            int currentyear;
            int totalYear = 15;
            int count = 1;

            ddlMonth.Items.Add(new ListItem("Select Month", "0"));
            foreach (string name in monthnames)
            {
                if (count < 13)
                {
                    ddlMonth.Items.Add(new ListItem(name, count.ToString(CultureInfo.InvariantCulture)));
                    count++;
                }
            }

            currentyear = DateTime.Now.Year;

            ddlyear.Items.Add(new ListItem("Select Year", "0"));
            // The loop runs totalYear + 1 times: the current year down to fifteen years earlier,
            // 16 entries after the 0 placeholder.
            for (int i = totalYear; i >= 0; i--)
            {
                ddlyear.Items.Add(new ListItem(currentyear.ToString(CultureInfo.InvariantCulture),
                    currentyear.ToString(CultureInfo.InvariantCulture)));
                currentyear--;
            }
        }

        private void InitializeSortingAndFiltering()
        {
            // Named anchor that the #cal_<id> fragment of the sort links points to.
            lnkScrollPosition.Attributes.Add("name", CampaignArchiveListModuleInstancePrefix + ModuleInstanceId.ToString());

            // Settings are compared with the exact string "True"; any other value, including
            // "true", hides the section.
            if (GetSetting("CampaignArchiveEnableFiltering", "False") == "True")
            {
                _enableFilter = true;
            }
            else
            {
                divCampaignFilter.Visible = false;
            }

            if (GetSetting("CampaignArchiveEnableSorting", "False") == "True")
            {
                _enableSorting = true;
            }
            else
            {
                divCampaignSorting.Visible = false;
            }

        }

        private void InitializeSortingLinks(HyperLink link, Core.Data.Entities.CampaignArchiveListSortBy sortBy)
        {
            // Starts from the current URL, decoded and with any fragment removed, and edits it as
            // text: the sort key is appended or its current key=value text is swapped, and the
            // order key is toggled the same way.
            string urlWithoutParameters = HttpUtility.UrlDecode(SiteContext.Current.Url).Split('#')[0];
            StringBuilder urlWithParameters = new StringBuilder(urlWithoutParameters);
            string sortByParameter = "calsb" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            string sortByCurrentUrlValue = sortByParameter + "=" + ((int)SortBy).ToString(CultureInfo.InvariantCulture);
            string sortByNewLinkValue = sortByParameter + "=" + ((int)sortBy).ToString(CultureInfo.InvariantCulture);
            string sortOrderParameter = "calso" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            string sortOrderCurrentUrlValue = sortOrderParameter + "=" + ((int)SortOrder).ToString(CultureInfo.InvariantCulture);
            string sortOrderNewLinkValue = string.Empty;
            // A click always flips the order: None or Desc in the URL gives an Asc link, and Asc
            // gives a Desc link, whichever column the link is for.
            switch (SortOrder)
            {
                case Core.Data.Entities.CampaignArchiveListSortOrder.None:
                case Core.Data.Entities.CampaignArchiveListSortOrder.Desc:
                    sortOrderNewLinkValue = sortOrderParameter + "=" + ((int)Core.Data.Entities.CampaignArchiveListSortOrder.Asc).ToString(CultureInfo.InvariantCulture);
                    break;
                case Core.Data.Entities.CampaignArchiveListSortOrder.Asc:
                    sortOrderNewLinkValue = sortOrderParameter + "=" + ((int)Core.Data.Entities.CampaignArchiveListSortOrder.Desc).ToString(CultureInfo.InvariantCulture);
                    break;
            }

            // With no sort in the URL the column key is appended, after "?" if the URL has no query
            // string yet and after "&" otherwise.
            if (SortBy == Core.Data.Entities.CampaignArchiveListSortBy.None)
            {
                if (urlWithoutParameters.IndexOf("?", StringComparison.Ordinal) < 0)
                {
                    urlWithParameters.Append("?");
                    urlWithParameters.Append(sortByNewLinkValue);
                }
                else
                {
                    urlWithParameters.Append("&");
                    urlWithParameters.Append(sortByNewLinkValue);
                }
            }
            else
            {
                // When the URL already sorts by this column, the sort key is left as is and only
                // the order flips below; a different column replaces the current key=value text.
                if (SortBy != sortBy)
                {
                    urlWithParameters.Replace(sortByCurrentUrlValue, sortByNewLinkValue);
                }
            }

            // If an order is present, its key=value text is replaced by the toggled one; if it is
            // absent, the toggled value is appended after "&".
            if (SortOrder != Core.Data.Entities.CampaignArchiveListSortOrder.None)
            {
                urlWithParameters.Replace(sortOrderCurrentUrlValue, sortOrderNewLinkValue);
            }
            else
            {
                urlWithParameters.Append("&");
                urlWithParameters.Append(sortOrderNewLinkValue);
            }

            // Example for module 7 on /page with no sort keys: the link becomes
            // /page?calsb_7=<column>&calso_7=<Asc>#cal_7, where the bracketed parts are the enum
            // values written as integers.
            urlWithParameters.Append("#");
            urlWithParameters.Append(CampaignArchiveListModuleInstancePrefix);
            urlWithParameters.Append(ModuleInstanceId.ToString(CultureInfo.InvariantCulture));

            link.NavigateUrl = urlWithParameters.ToString();
        }

        private void InitializeScripts()
        {
            // Registered under a per-instance key, so each module instance adds its own startup
            // code; when the DOM is ready, that code builds a VP.CampaignArchiveList from the
            // instance id, the filter container's client id and the datepicker format.
            string moduleKey = "CampaignArchiveList" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            StringBuilder script = new StringBuilder();

            script.Append("$(document).ready(function(){");
            script.Append("var campaignArchiveList");
            script.Append(ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
            script.Append(" = ");
            script.Append("new VP.CampaignArchiveList('");
            script.Append(ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
            script.Append("', '");
            script.Append(divCampaignFilter.ClientID);
            script.Append("', '");
            script.Append(DateTimeFormatJquery);
            script.Append("');");
            script.Append("});");

            SiteContext.Current.PageScripts.Add(moduleKey, script.ToString());
        }

        private void InitializeFilterValues()
        {
            string campaignFilterByParameter = "calf" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            string campaignFilterByParameterValue = Request.QueryString[campaignFilterByParameter];

            if (!string.IsNullOrEmpty(campaignFilterByParameterValue))
            {
                // Expected form is typeId|month|year|name; for example 3|5|0|spring gives type 3,
                // month 5, year 0 and that name. Any other number of pieces ignores the whole
                // parameter.
                string[] filterByParameters = campaignFilterByParameterValue.Split('|');

                if (filterByParameters.Length == 4)
                {
                    int campaignTypesId;
                    // A non-numeric type id leaves the type filter null, but month, year and name
                    // are still applied.
                    if (int.TryParse(filterByParameters[0], out campaignTypesId))
                    {
                        _filterByCampaignTypeId = campaignTypesId;
                    }

                    _selectedMonth = filterByParameters[1];
                    _selectedYear = filterByParameters[2];
                    if (!string.IsNullOrEmpty(filterByParameters[3]))
                    {
                        // HTML entities in the name are decoded before it goes to the service and
                        // back into the text box.
                        _camplaignName = Server.HtmlDecode(filterByParameters[3]);
                    }

                    InitializeFilterDateValues();
                }
            }
        }

        private void InitializeFilterDateValues()
        {
            DateTimeFormatInfo dtinfo = new DateTimeFormatInfo();
            string currentMonth = string.Empty;
            bool dateRange = false;
            bool isFilter = true;

            // Month and year arrive as numbers, with 0 meaning unselected. A month without a year
            // uses the current year, neither value clears the range, and a year without a month
            // covers the whole year.
            if (int.Parse(_selectedYear) == 0 && int.Parse(_selectedMonth) != 0)
            {
                _selectedYear = DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
            }
            else if (int.Parse(_selectedYear) == 0 && int.Parse(_selectedMonth) == 0)
            {
                _selectedMonth = null;
                _selectedYear = null;
                _startDate = null;
                _endDate = null;
                isFilter = false;
            }
            else if (int.Parse(_selectedYear) != 0 && int.Parse(_selectedMonth) == 0)
            {
                _selectedMonth = null;
                dateRange = true;
            }

            if (isFilter)
            {
                if (dateRange)
                {
                    currentMonth = "1";
                }
                else
                {
                    currentMonth = _selectedMonth;
                }

                // Single-digit months get a leading zero so the string matches yyyy-MM-dd exactly;
                // year Y with month 2 gives Y-02-01. If parsing fails, the date is left as it was.
                if (int.Parse(currentMonth) < 10)
                {
                    currentMonth = "0" + currentMonth;
                }

                string monthstartdatestring = _selectedYear + '-' + currentMonth + "-01";
                DateTime monthstartdate;

                if (DateTime.TryParseExact(monthstartdatestring, DateTimeFormatOfFilter, CultureInfo.InvariantCulture, DateTimeStyles.None, out monthstartdate))
                {
                    _startDate = monthstartdate;
                }

                // For a whole-year range the end month becomes 12, so year Y alone runs from
                // Y-01-01 to Y-12-31.
                if (dateRange)
                {
                    currentMonth = "12";
                }

                // DaysInMonth gives the last day of the month, e.g. 29 for February in a leap
                // year; the end date falls at midnight because the parsed string has no time part.
                int monthendday = DateTime.DaysInMonth(int.Parse(_selectedYear), int.Parse(currentMonth));
                string monthenddatestring = _selectedYear + '-' + currentMonth + "-" + monthendday.ToString(CultureInfo.InvariantCulture);
                DateTime monthendDate;

                if (DateTime.TryParseExact(monthenddatestring, DateTimeFormatOfFilter, CultureInfo.InvariantCulture, DateTimeStyles.None, out monthendDate))
                {
                    _endDate = monthendDate;
                }
            }
        }

        private void InitializePager()
        {
            // Page size comes from settings, 20 by default; the pager reads its page index from
            // the per-instance pi_<id> query key.
            int pageSize = int.Parse(GetSetting("CampaignArchivePageSize", "20"), CultureInfo.InvariantCulture);
            pagerCampaignArchiveList.RecordsPerPage = pageSize;
            pagerCampaignArchiveList.PageIndexParameter = GetModulePageParameterName();
        }

        private string GetModulePageParameterName()
        {
            return "pi" + "_" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
        }

        private void RenderCampaignList()
        {
            Title = "Campaign Archives List";
            // Row bounds come from the pager's current page and are passed to the service, so only
            // one page of campaigns is fetched.
            int startingRowNumber = pagerCampaignArchiveList.StartingRowNumber;
            int endingRowNumber = pagerCampaignArchiveList.EndingRowNumber;
            string bulkEmailTypeIds = GetSetting("CampaignArchiveBulkEmailTypeIds", string.Empty);
            string isUserSpecificCampaignArchive = GetSetting("CampaignArchiveIsUserSpecific", "False");
            bool isUserSpecific = false;

            // The campaign type list is bound on every load, even when no type ids are configured.
            InitializeCampaignType(bulkEmailTypeIds);

            if (isUserSpecificCampaignArchive == "True")
            {
                isUserSpecific = true;
            }

            // With no bulk email type ids configured, nothing is queried, the literal stays unset
            // and IsEmpty stays false.
            if (!string.IsNullOrEmpty(bulkEmailTypeIds))
            {
                // Defaults: with no column, the list sorts by date deployed, descending when no
                // order is given; with a column but no order, it sorts ascending. Because
                // SortOrder re-reads the URL, these assignments to _sortOrder take effect only
                // when its key is absent.
                if (SortBy == Core.Data.Entities.CampaignArchiveListSortBy.None)
                {
                    _sortBy = Core.Data.Entities.CampaignArchiveListSortBy.DateDeployed;

                    if (SortOrder == Core.Data.Entities.CampaignArchiveListSortOrder.None)
                    {
                        _sortOrder = Core.Data.Entities.CampaignArchiveListSortOrder.Desc;
                    }
                }
                else
                {
                    if (SortOrder == Core.Data.Entities.CampaignArchiveListSortOrder.None)
                    {
                        _sortOrder = Core.Data.Entities.CampaignArchiveListSortOrder.Asc;
                    }
                }

                MelraDex.Web.SecurityManager securityManager = new MelraDex.Web.SecurityManager();
                // The current user's id is passed along with the CampaignArchiveIsUserSpecific
                // flag, the sort, the date range, the type filter and the name filter.
                VerticalPlatform.Core.Data.Collections.CampaignCollection campaigns = _bulkEmailService.GetCampaignsByBulkEmailTypeAndSortingFilteringParameters(bulkEmailTypeIds, SortBy, SortOrder, isUserSpecific, startingRowNumber, endingRowNumber, securityManager.UserId, _filterByCampaignTypeId, _startDate, _endDate, _camplaignName);

                // When TotalCount is null, TotalRecords is not set.
                if (campaigns.TotalCount != null)
                {
                    pagerCampaignArchiveList.TotalRecords = campaigns.TotalCount.Value;
                }

                if (campaigns.Count > 0)
                {
                    RenderCampaignListHtml(campaigns);
                }
                else
                {
                    // With filtering on, an empty result shows a message; with filtering off, the
                    // module reports itself empty instead.
                    if (_enableFilter)
                    {
                        RenderNoCampaignsFoundMessage();
                    }
                    else
                    {
                        _isEmpty = true;
                    }
                }
            }
        }

        private void InitializeCampaignType(string bulkEmailTypeIds)
        {
            VerticalPlatform.Core.Data.Collections.CampaignTypeCollection campaignTypes = _bulkEmailService.GetCampaignTypesByBulkEmailTypeIds(bulkEmailTypeIds);
            ddlCampaignType.DataSource = campaignTypes;
            ddlCampaignType.DataTextField = "Name";
            ddlCampaignType.DataValueField = "Id";
            ddlCampaignType.DataBind();
        }

        private void RenderCampaignListHtml(IEnumerable<Core.Data.Entities.Campaign> sortedCampaigns)
        {
            // Builds a ul of li entries, each holding a link that opens in a new window and, when
            // a deployed date exists, a div showing that date.
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (Core.Data.Entities.Campaign campaign in sortedCampaigns)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                VerticalPlatform.Core.Data.Entities.EmailTemplateType templateType = VerticalPlatform.Core.Data.Entities.EmailTemplateType.Html;
                // Each campaign triggers one campaign type lookup, which supplies the email
                // provider used to build the archive URL for the HTML template.
                var campaignTypes = _bulkEmailService.GetCampaignType(campaign.CampaignTypeId);
                var campaignArchiveUrl = Navigation.GetCampaignHandlerUrl(campaign.SiteId, campaign.Id, (int)templateType, campaignTypes.EmailProvider.ToString());
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, campaignArchiveUrl);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                // Names and dates are HTML-encoded because the markup goes into the literal as raw
                // text.
                writer.WriteEncodedText(campaign.Name);
                writer.RenderEndTag();
                if (campaign.CampaignDeployedDate.HasValue)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.WriteEncodedText(campaign.CampaignDeployedDate.Value.ToString(DateTimeFormatCampaignArchiveList, CultureInfo.CurrentCulture));
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }

            writer.RenderEndTag();
            ltlCampaignList.Text = stringWriter.ToString();
        }

        private void RenderNoCampaignsFoundMessage()
        {
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write("No campaigns found.");
            writer.RenderEndTag();
            ltlCampaignList.Text = stringWriter.ToString();
        }

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }
    }
}
