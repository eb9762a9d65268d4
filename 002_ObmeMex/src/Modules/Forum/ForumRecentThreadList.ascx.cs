/*
 * Shows a paged, sortable list of the forum threads that are active within a site-defined number
 * of recent days, with sort links in the repeater header and an optional link to start a new post.
 * OnLoad runs a fixed sequence: site parameters give the day window, site permissions decide
 * whether thread links and the new post link appear, module settings give the page size, and only
 * then are the pagers set up and the service queried. Sort column and order come from the "sb" and
 * "so" query values, and the order is flipped after the query so header links bound afterwards
 * request the opposite direction. The page index travels in a query parameter named per module
 * instance, which the top and bottom pagers share.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;

using MelraDex.Web;
using MelraDex.Web.UI;
using ObmeMex.Controls;
using CultureInfo = System.Globalization.CultureInfo;
using IFormatProvider = System.IFormatProvider;

namespace ObmeMex.Modules.Forum
{
    public class ForumRecentThreadList : ModuleBase
    {
        /// <summary>
        /// Used both as the setting default and as the fallback when the stored page size does not
        /// parse.
        /// </summary>
        private const string DefaultPageSize = "20";
        private const string DefaultSortBy = "date";
        private const string DescendingSortOrder = "desc";
        private const string AscendingSortOrder = "asc";
        /// <summary>
        /// Stays false unless SetPermissions sets it; when false, thread titles and topics are
        /// bound without a navigation URL.
        /// </summary>
        private bool _displayPostLinks = false;
        private string _sortBy = null;
        /// <summary>
        /// Holds the order sent to the query, then the opposite order once ChangeSortOrder runs,
        /// which is the value the header links receive.
        /// </summary>
        private string _sortOrder = null;
        private bool _displayPagingOnTop = false;
        /// <summary>
        /// Assigned in SetSettings; it must be set before InitializePager and SetPagerDescription
        /// read it, otherwise it is zero.
        /// </summary>
        private int _pageSize;

        private ForumService _forumService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<ForumService>();
        private SiteService _siteService = VerticalPlatform.Core.Services.ServiceFactory.CreateService<SiteService>();
        private bool _displayCreateNewPostOption = false;
        /// <summary>
        /// Day window passed to the recent-threads query; it stays 10 when the site parameter is
        /// absent or empty.
        /// </summary>
        private int _forumMostRecentDays = 10;

        protected HyperLink lnkNewPost;
        protected Literal ltlPagingDescription;
        protected Pager PagerPostListTop;
        protected Repeater rptrForumThread;
        protected Pager PagerPostListBottom;
        protected HiddenField hdnSortOrder;

        /// <summary>
        /// Reads the page size as text and falls back to 20 when it does not parse, so "abc" gives
        /// 20 and "15" gives 15; any value that parses, zero included, is kept as it is.
        /// </summary>
        private void SetSettings()
        {
            _displayPagingOnTop = GetBooleanSetting("ForumRecentThreadPagingOnTop", _displayPagingOnTop);
            string resultsPerPage = GetSetting("ForumRecentThreadPageSize", DefaultPageSize);
            int tempPageSize = 0;
            if (!int.TryParse(resultsPerPage, out tempPageSize))
            {
                _pageSize = int.Parse(DefaultPageSize, CultureInfo.InvariantCulture);
            }
            else
            {
                _pageSize = tempPageSize;
            }
        }

        private void PopulateSiteParameters()
        {
            SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ForumMostRecentDays);

            // A non-empty value that is not numeric makes Convert.ToInt32 throw a FormatException,
            // which is not caught here.
            if (siteParameter!=null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                _forumMostRecentDays = Convert.ToInt32(siteParameter.ParameterValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The order matters: SetProperties reads the flag that SetPermissions sets, and
        /// LoadForumThreads needs the page size from SetSettings and the day window from
        /// PopulateSiteParameters.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PopulateSiteParameters();
            this.SetPermissions();
            this.SetProperties();
            this.SetSettings();
            this.LoadForumThreads();
        }

        /// <summary>
        /// Retrieves query string values for sort column name and sort column order
        /// </summary>
        private void PopulateSortParameters()
        {
            // A missing or empty "sb" value sorts by date; any other value is passed to the
            // service unchanged.
            if (string.IsNullOrEmpty(Request.QueryString["sb"]))
            {
                _sortBy = DefaultSortBy;
            }
            else
            {
                _sortBy = Request.QueryString["sb"];
            }

            // A missing or empty "so" value means descending, so the default listing is by date,
            // descending.
            if (string.IsNullOrEmpty(Request.QueryString["so"]))
            {
                _sortOrder = DescendingSortOrder;
            }
            else
            {
                _sortOrder = Request.QueryString["so"];
            }
        }

        /// <summary>
        /// Toggles current sort column order
        /// </summary>
        private void ChangeSortOrder()
        {
            // Only "desc" becomes "asc"; any other value, including an unexpected query value,
            // becomes "desc".
            if (_sortOrder == DescendingSortOrder)
            {
                _sortOrder = AscendingSortOrder;
            }
            else
            {
                _sortOrder = DescendingSortOrder;
            }
        }

        /// <summary>
        /// Determines whether thread links and the new post option are displayed
        /// </summary>
        private void SetPermissions()
        {
            // Both checks below read from this single fetch of all site parameters.
            SiteParameterCollection siteParameterCollection = this._siteService.GetSiteParameterListBySiteId(SiteContext.Current.Site.Id);

            //---------- Security ----------
            string viewingAccessRightParameterValue = siteParameterCollection.GetParameterValue(ParameterType.ForumThreadPostListingViewingRight);
            SecurityManager securityManager = new SecurityManager();
            // Thread links are hidden only when the viewing parameter is exactly "True" and the
            // visitor is not authenticated; an empty or any other value shows them to everyone.
            if (string.IsNullOrEmpty(viewingAccessRightParameterValue))
            {
                this._displayPostLinks = true;
            }
            else if (viewingAccessRightParameterValue == "True")
            {
                if (securityManager.IsAuthenticated)
                {
                    this._displayPostLinks = true;
                }
            }
            else
            {
                this._displayPostLinks = true;
            }

            //---------- Security ----------
            string postingAccessRightParameterValue = siteParameterCollection.GetParameterValue(ParameterType.ForumThreadPosting);
            // Every branch here requires authentication, so whatever the posting parameter holds,
            // only authenticated visitors get the new post option.
            if (string.IsNullOrEmpty(postingAccessRightParameterValue))
            {
                if (securityManager.IsAuthenticated)
                {
                    this._displayCreateNewPostOption = true;
                }
            }
            else if (postingAccessRightParameterValue == "True")
            {
                if (securityManager.IsAuthenticated)
                {
                    this._displayCreateNewPostOption = true;
                }
            }
            else
            {
                if (securityManager.IsAuthenticated)
                {
                    this._displayCreateNewPostOption = true;
                }
            }
        }

        /// <summary>
        /// Loads and displays forum threads
        /// </summary>
        private void LoadForumThreads()
        {
            // The pagers need their page size and parameter name before their row numbers are read
            // below.
            InitializePager();

            PopulateSortParameters();

            // Row bounds come from the top pager even when it is hidden; InitializePager gives
            // both pagers the same page size and parameter.
            int startRowIndex = PagerPostListTop.StartingRowNumber;
            int maximumRows = PagerPostListTop.EndingRowNumber;
            ForumThreadInformationCollection forumThreadInfoCollection = this._forumService.GetMostRecentForumThreadsBySiteIdNoofDays(startRowIndex, maximumRows, _sortBy, _sortOrder, SiteContext.Current.Site.Id, _forumMostRecentDays);

            // Flipped after the query and before DataBind, so the header links built in
            // rptrForumThread_ItemDataBound carry the opposite order: a listing in "desc" gets
            // header links with "asc".
            ChangeSortOrder();

            if (forumThreadInfoCollection.Count > 0)
            {
                this.rptrForumThread.DataSource = forumThreadInfoCollection;
                this.rptrForumThread.DataBind();
            }
            else
            {
                // With no rows the repeater is hidden and never bound, so its header sort links
                // are not built either.
                this.rptrForumThread.Visible = false;
            }

            // Without a total count, the pagers keep their totals and the paging description stays
            // unset.
            if (forumThreadInfoCollection.TotalCount.HasValue)
            {
                this.PagerPostListTop.TotalRecords = forumThreadInfoCollection.TotalCount.Value;
                this.PagerPostListBottom.TotalRecords = forumThreadInfoCollection.TotalCount.Value;
                this.SetPagerDescription();
            }                    
        }

        private void SetProperties()
        {
            if (_displayCreateNewPostOption)
            {
                lnkNewPost.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl();
            }
            else
            {
                lnkNewPost.Visible = false;
            }
        }

        private void SetPagerDescription()
        {
            string resultLegend = string.Empty;
            int totalCount = PagerPostListBottom.TotalRecords;
            int pageNumber = 1;

            // The page number defaults to 1 when the pager's query value is absent or empty; a
            // value that is present but not an integer throws a ModuleException.
            if (!string.IsNullOrEmpty(Request.QueryString[PagerPostListBottom.PageIndexParameter]) && !int.TryParse(Request.QueryString[PagerPostListBottom.PageIndexParameter], out pageNumber))
            {
                throw new ModuleException("Invalid page id.pageNumber");
            }

            // Example with 45 rows and a page size of 20: page 1 gives 20 rows and "Showing 1 - 20
            // of 45 results.", while page 3 gives 45 - 40 = 5 rows, first row 41 and last row 45.
            int pageSize = GetNumberOfDisplayingPages(pageNumber, totalCount);
            int numberOfFirstRowDisplayed = 0;
            int numberOfLastRowDisplayed = 0;

            numberOfFirstRowDisplayed = ((pageNumber - 1) * _pageSize) + 1;
            numberOfLastRowDisplayed = ((pageNumber - 1) * _pageSize) + pageSize;

            // A page holding a single row has matching first and last numbers and gets the shorter
            // wording with the total as upper bound: 41 rows on page 3 give "Showing 41 - 41
            // results.".
            if (numberOfFirstRowDisplayed == numberOfLastRowDisplayed)
            {
                resultLegend = string.Format(CultureInfo.CurrentCulture, "Showing {0} - {1} results.", numberOfFirstRowDisplayed, totalCount);
            }
            else
            {
                resultLegend = string.Format(CultureInfo.CurrentCulture, "Showing {0} - {1} of {2} results.", numberOfFirstRowDisplayed, numberOfLastRowDisplayed, totalCount);
            }

            ltlPagingDescription.Text = resultLegend;
        }

        /// <summary>
        /// Returns the number of rows on the given page: a full page when the total reaches the end
        /// of that page, otherwise the rows left after the earlier pages.
        /// </summary>
        private int GetNumberOfDisplayingPages(int pageNumber, int totalCount)
        {
            int remainingRows = totalCount;

            if (remainingRows >= (pageNumber * _pageSize))
            {
                return _pageSize;
            }
            else
            {
                return remainingRows - ((pageNumber - 1) * _pageSize);
            }
        }

        /// <summary>
        /// Called for each repeater item during DataBind in LoadForumThreads, after the sort order
        /// has been flipped.
        /// </summary>
        protected void rptrForumThread_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header items carry no data item, so the cast yields null and the header branch below
            // handles them.
            ForumThreadInformation threadInfo = e.Item.DataItem as ForumThreadInformation;

            if (threadInfo != null)
            {
                HyperLink lnkTitleLink = (e.Item.FindControl("lnkTitle") as HyperLink);
                HyperLink lnkTopicLink = (e.Item.FindControl("lnkTopic") as HyperLink);

                if (lnkTitleLink != null)
                {
                    // Titles are HTML-encoded because HyperLink.Text is rendered without encoding.
                    lnkTitleLink.Text = HttpUtility.HtmlEncode(threadInfo.ForumThread.Title);
                    lnkTopicLink.Text = HttpUtility.HtmlEncode(threadInfo.ForumTopicTitle);
                    if (_displayPostLinks)
                    {
                        lnkTitleLink.NavigateUrl = UrlBuilder.GetForumThreadPostListPageUrl(threadInfo.ForumThread.Id);
                        lnkTopicLink.NavigateUrl = UrlBuilder.GetForumTopicPageUrl(threadInfo.ForumThread.TopicId);
                    }
                }

                // Post count and owner are appended as new child controls, so they follow any
                // markup already inside these containers.
                Control postCountDisplay = e.Item.FindControl("divNoOfPosts");
                if (postCountDisplay != null)
                {
                    postCountDisplay.Controls.Add(new LiteralControl(threadInfo.PostCount.ToString(CultureInfo.CurrentCulture)));
                }

                Control ownerDisplay = e.Item.FindControl("divOwner");
                if (ownerDisplay != null)
                {
                    ownerDisplay.Controls.Add(new LiteralControl(_forumService.ValidateName(threadInfo.ThreadAuthor)));
                }

                Literal ltlLastPostTimeStamp = (e.Item.FindControl("ltlLastPostTimeStamp") as Literal);
                Literal ltlLastPostAuthor = (e.Item.FindControl("ltlLastPostAuthor") as Literal);
                if (ltlLastPostTimeStamp != null && ltlLastPostAuthor != null)
                {
                    // The last post date and author are filled only together and only when a date
                    // exists; otherwise both literals keep their markup text.
                    if (threadInfo.LastPostModifiedDate != null)
                    {
                        ltlLastPostTimeStamp.Text = threadInfo.LastPostModifiedDate.Value.ToShortDateString();
                        ltlLastPostAuthor.Text = _forumService.ValidateName(threadInfo.LastPostAuthor);
                    }
                }
            }
            else if (e.Item.ItemType == ListItemType.Header)
            {
                // Each column header links to its sort key with the already flipped order.
                FixedUrl fixedUrl = SiteContext.Current.FixedUrl;

                HyperLink hlnkTitleLink = (e.Item.FindControl("hlnkTitle") as HyperLink);
                if (hlnkTitleLink != null)
                {
                    hlnkTitleLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(fixedUrl, "title", _sortOrder);
                }

                HyperLink hlnkPostsLink = (e.Item.FindControl("hlnkPosts") as HyperLink);
                if (hlnkPostsLink != null)
                {
                    hlnkPostsLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(fixedUrl, "post", _sortOrder);
                }

                HyperLink hlnkOwnerLink = (e.Item.FindControl("hlnkOwner") as HyperLink);
                if (hlnkOwnerLink != null)
                {
                    hlnkOwnerLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(fixedUrl, "user", _sortOrder);
                }

                HyperLink hlnkDateLink = (e.Item.FindControl("hlnkDate") as HyperLink);
                if (hlnkDateLink != null)
                {
                    hlnkDateLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(fixedUrl, "date", _sortOrder);
                }
            }
        }

        /// <summary>
        /// The instance id keeps page indexes apart when more than one instance sits on a page,
        /// e.g. instance 7 pages through "ftpid_7".
        /// </summary>
        private string GetModulePageParameterName()
        {
            return "ftpid_" + ModuleInstanceId.ToString();
        }

        /// <summary>
        /// Both pagers get the same page size and parameter name so they read and write the same
        /// page index.
        /// </summary>
        private void InitializePager()
        {
            PagerPostListBottom.RecordsPerPage = this._pageSize;
            PagerPostListBottom.PageIndexParameter = this.GetModulePageParameterName();

            PagerPostListTop.RecordsPerPage = this._pageSize;
            PagerPostListTop.PageIndexParameter = this.GetModulePageParameterName();
            PagerPostListTop.Visible = _displayPagingOnTop;
        }
    }
}
