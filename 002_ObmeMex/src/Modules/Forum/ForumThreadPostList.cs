/*
 * Shows one forum thread's posts as a paged repeater and sets up the navigation and posting links
 * around it. On first load, OnLoad reads the module settings through SetSettings. It then uses a
 * site parameter and the login state to decide whether posting links go straight to the form or
 * open a login dialog. Finally it loads the thread named by the fthid query value, configures both
 * pagers with InitializePager and binds one page of posts. rptrForumThreadPost_ItemDataBound fills
 * each row, reading _displayPostOption and _topicId, which OnLoad sets before binding.
 * GetBreadcrumb builds navigation from _topicId and _threadId, so it works with zero ids unless
 * OnLoad found the thread.
 */
namespace ObmeMex.Modules.Forum
{
    #region References
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Utilities;
    using MelraDex.Web;
    using MelraDex.Web.Providers;
    using MelraDex.Web.UI;
    using ObmeMex.Controls;
    using VerticalPlatform.Core.Data.Collections.ParameterCollections;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using MelraDex.Web.Helpers;
    using ObmeMex.BreadCrumb;
    #endregion

    /// <summary>
    /// Responsible for displaying list of forum thread post.
    /// </summary>
    public class ForumThreadPostList : ModuleBase, IBreadcrumbProvider
    {
        #region Fields

        /// <summary>
        /// Kept as a string because it is the fallback passed to GetSetting; SetSettings parses it
        /// to 20 when the configured size is not numeric.
        /// </summary>
        private const string DefaultPageSize = "20";
        //Defalut PageSize string
        private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
        private UserService _userService = ServiceFactory.CreateService<UserService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        /// <summary>
        /// Rows per page for both pagers, set by SetSettings on every request.
        /// </summary>
        private int _pageSize;
        private bool _sortByAscending;
        /// <summary>
        /// _topicId and _threadId stay zero unless the first-load path of OnLoad finds the thread;
        /// the report-abuse links and GetBreadcrumb read them.
        /// </summary>
        private int _topicId;
        private int _threadId;
        /// <summary>
        /// True when the viewer may go directly to the post, reply and quote pages; otherwise those
        /// links open a login dialog. It is computed only on the first load, so on postbacks it
        /// stays false.
        /// </summary>
        private bool _displayPostOption;
        private bool _displayPagingOnTop;
        private Breadcrumb _breadCrumb = new Breadcrumb();

        protected HyperLink lnkTopicsPage;
        protected HyperLink lnkThreadsPage;
        protected HyperLink lnkNewPost;
        protected Pager PagerPostListTop;
        protected Repeater rptrForumThreadPost;
        protected Pager PagerPostListBottom;
        protected Literal noForumThreadPost;
        protected HyperLink lnkNewPost1;
        protected HyperLink lnkThreadsPage1;
        protected HyperLink lnkTopicsPage1;
        #endregion

        #region Page Life Cycle
        /// <summary>
        /// Settings are read on every request, but the posting-rights check, thread lookup and data
        /// binding happen only on the first load.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            SetSettings();

            if (!IsPostBack)
            {
                // An empty ForumLogInBeforePosting value or exactly "True" shows direct posting
                // links only to authenticated users. Any other value shows them to everyone,
                // including "False" and, because the comparison is case-sensitive, "true".
                string value = _siteService.GetSiteParameterListBySiteId(SiteContext.Current.Site.Id).GetParameterValue(ParameterType.ForumLogInBeforePosting);
                SecurityManager securityManager = new SecurityManager();
                if (string.IsNullOrEmpty(value))
                {
                    if (securityManager.IsAuthenticated)
                    {
                        _displayPostOption = true;
                    }
                }
                else if (value == "True")
                {
                    if (securityManager.IsAuthenticated)
                    {
                        _displayPostOption = true;
                    }
                }
                else
                {
                    _displayPostOption = true;
                }
                // Without an fthid value nothing is bound and every link keeps what the markup
                // gives it.
                if (!string.IsNullOrEmpty(Request.QueryString["fthid"]))
                {
                    
                    // The value must be an integer in invariant format; anything else makes
                    // int.Parse throw.
                    int threadId = int.Parse(Request.QueryString["fthid"], System.Globalization.CultureInfo.InvariantCulture);

                    var forumThread = this._forumService.GetForumThread(threadId);
                    if (forumThread == null)
                    {
                        // An unknown thread id stops here, leaving the list unbound, the ids zero
                        // and no navigation URLs set.
                        return;
                    }
                    // _topicId must be set before DataBind below, because each row's report-abuse
                    // link is built from it.
                    _topicId = forumThread.TopicId;
                    _threadId = threadId;
                    Title = forumThread.Title;
                    SiteContext.Current.CurrentPage.Title = forumThread.Title;
                    lnkThreadsPage.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(forumThread.TopicId);
                    lnkThreadsPage1.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(forumThread.TopicId);
                    lnkTopicsPage.NavigateUrl = UrlBuilder.GetForumTopicPageUrl();
                    lnkTopicsPage1.NavigateUrl = UrlBuilder.GetForumTopicPageUrl();


                    //Initialize the start of thr post list and end of the post list rowNumbers for the particular page.
                    InitializePager();
                    // InitializePager runs first so the pager has its page size and page parameter
                    // before its row range is read; the top pager's range is used even when that
                    // pager is hidden.
                    int from = PagerPostListTop.StartingRowNumber;
                    int to = PagerPostListTop.EndingRowNumber;

                    //Gets a collection of forum thread posts which belongs to this particular forum thread.
                    ForumThreadPostCollection threadPostList = this._forumService.GetForumThreadPostsWithPaging(threadId, from, to, _sortByAscending);

                    //Bind the list to the datalist if records exists.
                    if (threadPostList.Count > 0)
                    {
                        this.rptrForumThreadPost.DataSource = threadPostList;
                        this.rptrForumThreadPost.DataBind();
                        noForumThreadPost.Visible = false;
                        // The pagers get a total only when the service reports one; otherwise they
                        // keep their defaults.
                        if (threadPostList.TotalCount != null)
                        {
                            PagerPostListTop.TotalRecords = threadPostList.TotalCount.Value;
                            PagerPostListBottom.TotalRecords = threadPostList.TotalCount.Value;
                        }

                    }
                    else
                    {
                        // An empty page hides the repeater and shows the no-posts message; the
                        // pager totals are left unset.
                        this.rptrForumThreadPost.Visible = false;
                        noForumThreadPost.Visible = true;
                    }
                                        
                    if (_displayPostOption)
                    {
                        lnkNewPost.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl(null, threadId, null, false);
                        lnkNewPost1.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl(null, threadId, null, false);
                    }
                    else
                    {
                        // Drops the last character of the base URL, such as a trailing slash, and
                        // prefixes it to the page URL, so the login dialog receives an absolute
                        // redirect address. Both links get the same onclick and keep whatever
                        // NavigateUrl the markup gives.
                        string baseURL = SiteContext.Current.BaseUrl.ToString().Remove(SiteContext.Current.BaseUrl.ToString().Length - 1);
                        string newPostURL = baseURL + UrlBuilder.GetForumThreadPostPageUrl(null, threadId, null, false);
                        lnkNewPost.Attributes.Add("onclick", "VP.Login.ShowLoginDialogWithRedirectUrl('" + newPostURL + "');");
                        lnkNewPost1.Attributes.Add("onclick", "VP.Login.ShowLoginDialogWithRedirectUrl('" + newPostURL + "');");
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The two boolean settings fall back to the fields' current values, which are false here.
        /// The page size falls back to "20". Non-numeric text such as "abc" becomes 20, while any
        /// integer text, including 0 or a negative number, is used as is.
        /// </summary>
        private void SetSettings()
        {
            _displayPagingOnTop = GetBooleanSetting("ForumPostListPagingOnTop", _displayPagingOnTop);
            _sortByAscending = GetBooleanSetting("ForumPostListSorting", _sortByAscending);
            string pageSize = GetSetting("ForumPostPageSize", DefaultPageSize);
            int numericPageSize = 0;

            if (int.TryParse(pageSize, out numericPageSize))
            {
                _pageSize = numericPageSize;
            }
            else
            {
                _pageSize = int.Parse(DefaultPageSize, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        #endregion

        #region Control events
        /// <summary>
        /// Fills one repeater row from its ForumThreadPost. Items without a post, such as headers
        /// and footers, are ignored, and each named child control is optional and skipped when
        /// FindControl returns null.
        /// </summary>
        protected void rptrForumThreadPost_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            var forumThreadPost = e.Item.DataItem as VerticalPlatform.Core.Data.Entities.ForumThreadPost;

            if (forumThreadPost != null)
            {
                System.Web.UI.Control contentControl = e.Item.FindControl("divPost");
                if (contentControl != null)
                {
                    // The post body is added as the markup returned by HtmlFormating, while the
                    // subject below is HTML-encoded before it is added.
                    string formatedtext = _forumService.HtmlFormating(forumThreadPost.Post);
                    contentControl.Controls.Add(new System.Web.UI.LiteralControl(formatedtext));
                }

                System.Web.UI.Control subjectControl = e.Item.FindControl("divSubject");
                if (subjectControl != null)
                {
                    subjectControl.Controls.Add(new System.Web.UI.LiteralControl(System.Web.HttpUtility.HtmlEncode(forumThreadPost.Subject)));
                }

                System.Web.UI.Control timeStampControl = e.Item.FindControl("divTimeStamp");
                if (timeStampControl != null)
                {
                    timeStampControl.Controls.Add(new System.Web.UI.LiteralControl(forumThreadPost.Created.ToString()));
                }

                // Stays null for anonymous posts, for users who are not public, and for public
                // users without a profile; a null profile also suppresses the post count and join
                // date below.
                PublicUserProfile userProfile = null;

                System.Web.UI.Control userNameControl = e.Item.FindControl("divUserName");
                System.Web.UI.Control nickNameControl = e.Item.FindControl("divNickname");
                HyperLink lnkViewProfile = e.Item.FindControl("lnkViewProfile") as HyperLink;
                HyperLink lnkUserName = e.Item.FindControl("lnkUserName") as HyperLink;
                if (userNameControl != null)
                {
                    // Three cases: no user id shows "Anonymous"; a user who is not public shows
                    // "Admin" and hides both profile links; a public user with a profile gets
                    // links to the profile page and a validated first name.
                    if (forumThreadPost.UserId != null)
                    {
                        if (forumThreadPost.IsPublicUser)
                        {
                            userProfile = _userService.GetPublicUserProfileByUserId((int)forumThreadPost.UserId);

                            if (userProfile != null)
                            {
                                lnkViewProfile.NavigateUrl =UrlBuilder.GetForumUserProfilePageUrl( userProfile.PublicUserId);
                                lnkUserName.NavigateUrl = UrlBuilder.GetForumUserProfilePageUrl(userProfile.PublicUserId);
                                lnkUserName.Text = _forumService.ValidateName(userProfile.FirstName);

                                // The nickname is added only when both its control and a stored
                                // nickname exist.
                                if (nickNameControl != null)
                                {
                                    PublicUserNickname nickname = _userService.GetPublicUserNicknameByPublicUserId(userProfile.PublicUserId);
                                    if (nickname != null)
                                    {
                                        nickNameControl.Controls.Add(new System.Web.UI.LiteralControl(_forumService.ValidateName( nickname.Nickname)));
                                    }

                                }

                            }
                        }
                        else
                        {
                            userNameControl.Controls.Add(new System.Web.UI.LiteralControl("Admin"));
                            lnkViewProfile.Visible = false;
                            lnkUserName.Visible = false;
                        }
                    }
                    else
                    {
                        lnkViewProfile.Visible = false;
                        lnkUserName.Visible = false;
                        userNameControl.Controls.Add(new System.Web.UI.LiteralControl("Anonymous"));
                    }
                }

                System.Web.UI.Control postIdControl = e.Item.FindControl("spnPostId");
                if (postIdControl != null)
                {
                    // The id is formatted with the current culture.
                    postIdControl.Controls.Add(new System.Web.UI.LiteralControl("Post ID : " + forumThreadPost.Id.ToString(System.Globalization.CultureInfo.CurrentCulture)));
                }

                System.Web.UI.Control divNoOfPostsControl = e.Item.FindControl("divNoOfPosts");
                if (divNoOfPostsControl != null && userProfile != null)
                {
                    int noOfPost= _forumService.GetNoOfPostsByUser(userProfile.PublicUserId);
                    divNoOfPostsControl.Controls.Add(new System.Web.UI.LiteralControl("Posts : " + noOfPost.ToString(System.Globalization.CultureInfo.CurrentCulture)));
                }

                System.Web.UI.Control registeredDateControl = e.Item.FindControl("divRegisteredDate");
                if (registeredDateControl != null && userProfile != null)
                {
                    registeredDateControl.Controls.Add(new System.Web.UI.LiteralControl("Joined : " + userProfile.Created.ToShortDateString()));
                }
                HyperLink lnkReply = e.Item.FindControl("lnkReply") as HyperLink;
                if (lnkReply != null)
                {
                    // Reply and quote build the same page URL for this post and differ only in the
                    // last argument: true for reply, false for quote. Without posting rights, each
                    // opens the login dialog instead, with an absolute URL built as in OnLoad.
                    if (_displayPostOption)
                    {
                        lnkReply.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl(null, forumThreadPost.ForumThreadId, forumThreadPost.Id, true);
                    }
                    else
                    {
                        string baseURL = SiteContext.Current.BaseUrl.ToString().Remove(SiteContext.Current.BaseUrl.ToString().Length - 1);
                        string replyURL = baseURL + UrlBuilder.GetForumThreadPostPageUrl(null, forumThreadPost.ForumThreadId, forumThreadPost.Id, true);
                        lnkReply.Attributes.Add("onclick", "VP.Login.ShowLoginDialogWithRedirectUrl('" + replyURL + "');");
                    }
                }
                HyperLink lnkQuote = e.Item.FindControl("lnkQuote") as HyperLink;
                if (lnkQuote != null)
                {
                    if (_displayPostOption)
                    {
                        lnkQuote.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl(null, forumThreadPost.ForumThreadId, forumThreadPost.Id, false);
                    }
                    else
                    {
                        string baseURL = SiteContext.Current.BaseUrl.ToString().Remove(SiteContext.Current.BaseUrl.ToString().Length - 1);
                        string quoteURL = baseURL + UrlBuilder.GetForumThreadPostPageUrl(null, forumThreadPost.ForumThreadId, forumThreadPost.Id, false);
                        lnkQuote.Attributes.Add("onclick", "VP.Login.ShowLoginDialogWithRedirectUrl('" + quoteURL + "');");
                    }
                }
                
                HyperLink lnkReportAbuse = e.Item.FindControl("lnkReportAbuse") as HyperLink;
                if (lnkReportAbuse != null)
                {
                    SecurityManager securityManager = new SecurityManager();

                    // Joins the topic, thread and post ids with underscores; for example, topic 3,
                    // thread 12 and post 45 give "3_12_45". Authenticated users get that value
                    // after a slash as the link. Others get a login dialog with no redirect.
                    // Unlike the posting links, this check ignores the site parameter.
                    string request = this._topicId.ToString() + "_" + forumThreadPost.ForumThreadId.ToString() + "_" + forumThreadPost.Id.ToString();
                        
                    if (securityManager.IsAuthenticated)
                    {
                        lnkReportAbuse.NavigateUrl = "/" + request;
                    }
                    else
                    {
                        lnkReportAbuse.Attributes.Add("onclick", "VP.Login.ShowLoginDialog();");
                    }


                }

                HyperLink lnkDetail = e.Item.FindControl("lnkDetail") as HyperLink;
                
                if (lnkDetail != null)
                {
                    // Every post row links to its own detail page by thread and post id.
                    lnkDetail.NavigateUrl = UrlBuilder.GetForumThreadPostDetailPageUrl(forumThreadPost.ForumThreadId, forumThreadPost.Id);
                }

            }
        }
        #endregion

        #region Private methods

        private string ValidateNickname(string currentNickname)
        {
            string[] emailSplits=currentNickname.Split('@');
            string nicknameToDisplay= string.Empty;
            bool isEmailFormat = false;
            int index = 0;
            if (currentNickname.Contains("@"))
            {
                foreach (string item in emailSplits)
                {
                    if (item != emailSplits[0])
                    {
                        if (item.Contains("."))
                        {
                            isEmailFormat = true;
                        }
                    }
                    if (isEmailFormat)
                    {
                        for (int i = 0; i < index; i++)
                        {
                            if(string.IsNullOrEmpty(nicknameToDisplay))
                            {
                                nicknameToDisplay = emailSplits[i];
                            }
                            else
                            {
                                nicknameToDisplay = nicknameToDisplay + "@" + emailSplits[i];
                            }
                        }
                        break;
                    }
                     index = index + 1;
                }
                // The "..." is appended before the check and then discarded below when no email
                // form was found.
                nicknameToDisplay = nicknameToDisplay + "...";
                if (isEmailFormat == false)
                {
                    nicknameToDisplay=currentNickname;
                }
            }
            else
            {
                nicknameToDisplay=currentNickname;
            }
            return nicknameToDisplay;
        }

        /// <summary>
        /// Get breadcrumb data
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {

            // Builds the items from _topicId and _threadId, writes the breadcrumb cookie and
            // appends the manager's links to the field's list. Because that list is held in a
            // field, each call adds to whatever earlier calls added.
            ObmeMex.BreadCrumb.BreadcrumbManager _breadcrumbManager = new ObmeMex.BreadCrumb.BreadcrumbManager(this.Request, this.Response);

            _breadcrumbManager.PopulateBreadcrumbItemsUsingForumIds(_topicId, _threadId);

            _breadcrumbManager.SetBreadcrumbCookie();

            _breadCrumb.NavigationLinkList.AddRange(_breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ForumTopic";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        /// <summary>
        /// Initialize the pager.
        /// </summary>
        private void InitializePager()
        {
            // Both pagers get the same page size and query parameter, so they read and show the
            // same page; only the top pager's visibility follows the ForumPostListPagingOnTop
            // setting.
            PagerPostListBottom.RecordsPerPage = _pageSize;
            PagerPostListBottom.PageIndexParameter = GetModulePageParameterName();

            PagerPostListTop.RecordsPerPage = _pageSize;
            PagerPostListTop.PageIndexParameter = GetModulePageParameterName();
            PagerPostListTop.Visible = _displayPagingOnTop;
        }

        /// <summary>
        /// page parameter name
        /// </summary>
        /// <returns>name</returns>
        private string GetModulePageParameterName()
        {
            // Each module instance gets its own parameter; for example, instance 7 uses "ftpid_7",
            // so two instances on one page are paged independently.
            return "ftpid_" + ModuleInstanceId.ToString();
        }
        #endregion
    }
}
