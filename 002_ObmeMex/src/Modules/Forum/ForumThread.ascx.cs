/*
 * Renders one forum topic's threads as a paged, sortable repeater and supplies the breadcrumb for
 * that topic. On load it first uses a site parameter and the login state to decide whether thread
 * titles link to their posts and whether the new-thread link navigates directly or opens a login
 * dialog. It then reads the page-size settings, sets up both pagers, reads the sort and topic
 * values from the query string and fetches one page of enabled threads. After the fetch the sort
 * order is flipped, so header links bound later offer the opposite direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.BreadCrumb;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.Setting;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using ObmeMex.Controls;

namespace ObmeMex.Modules.Forum
{
	public partial class ForumThread : ModuleBase, IBreadcrumbProvider
	{
		/// <summary>
		/// Used as the setting default, and as the fallback when the setting does not parse as an
		/// integer.
		/// </summary>
		private const string DefaultPageSize = "20";
		/// <summary>
		/// Sort key used when the query string has no 'sb' value; the date column's header link
		/// also uses it.
		/// </summary>
		private const string DefaultSortExpresiion = "date";

		private const string AscendingSortOrder = "asc";
		private const string DescendingSortOrder = "desc";

		private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
		private UserService _userService = ServiceFactory.CreateService<UserService>();
		private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

		private MelraDex.Web.Providers.Breadcrumb _breadCrumb = new MelraDex.Web.Providers.Breadcrumb();

		/// <summary>
		/// Set only for authenticated users; it chooses between a direct link to the new-thread
		/// page and a login-dialog script.
		/// </summary>
		private bool _displayCreateNewThread;

		private bool _displayPagingOnTop;

		private int _pageSize;
		/// <summary>
		/// False only when the site parameter is "True" and the visitor is not authenticated; then
		/// thread titles render without a URL.
		/// </summary>
		private bool _displayPostLinks;
		private int _topicId;
		private string _sortBy;
		/// <summary>
		/// Holds the order used for the current fetch until ChangeSortOrder flips it for the header
		/// links.
		/// </summary>
		private string _sortOrder;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Order matters: LoadForumThreads calls InitializePager, which reads _pageSize and
			// _displayPagingOnTop from SetSettings, and it relies on the flags that SetPermissions
			// sets.
			SetPermissions();
			SetSettings();
			LoadForumThreads();
		}

		private void SetSettings()
		{
			_displayPagingOnTop = GetBooleanSetting("ForumThreadPagingOnTop", _displayPagingOnTop);

			string pageSize = GetSetting("ForumThreadPageSize", DefaultPageSize);
			int size = 0;
			// Any string that parses as an Int32 is used as is; an unparseable value such as "abc"
			// falls back to 20.
			if (Int32.TryParse(pageSize, out size))
			{
				_pageSize = size;
			}
			else
			{
				_pageSize = Int32.Parse(DefaultPageSize, CultureInfo.InvariantCulture);
			}
		}

		private void PopulateSortParameters()
		{
			// A missing or empty 'sb' gives "date"; any other value goes to the thread query
			// unchanged.
			if (String.IsNullOrEmpty(Request.QueryString["sb"]))
			{
				_sortBy = DefaultSortExpresiion;
			}
			else
			{
				_sortBy = Request.QueryString["sb"];
			}

			if (String.IsNullOrEmpty(Request.QueryString["so"]))
			{
				_sortOrder = DescendingSortOrder;
			}
			else
			{
				_sortOrder = Request.QueryString["so"];
			}
		}

		private void PopulateQueryStringParameters()
		{
			// Without 'ftid' the topic id stays 0 and LoadForumThreads populates nothing.
			if (!String.IsNullOrEmpty(Request.QueryString["ftid"]))
			{
				_topicId = Int32.Parse(Request.QueryString["ftid"], CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Only "desc" becomes "asc"; every other value, including unrecognised strings, becomes
		/// "desc".
		/// </summary>
		private void ChangeSortOrder()
		{
			if (_sortOrder == DescendingSortOrder)
			{
				_sortOrder = AscendingSortOrder;
			}
			else
			{
				_sortOrder = DescendingSortOrder;
			}
		}

		private void SetPermissions()
		{
			string isAllow = _siteService.GetSiteParameterListBySiteId(SiteContext.Current.Site.Id).GetParameterValue(ParameterType.UserPermissionToPostInForum);
			SecurityManager securityManager = new SecurityManager();

			// An empty parameter or any value other than "True" lets everyone follow thread links;
			// "True" limits this to authenticated users.
			if (String.IsNullOrEmpty(isAllow))
			{
				_displayPostLinks = true;
			}
			else if (isAllow == "True")
			{
				if (securityManager.IsAuthenticated)
				{
					_displayPostLinks = true;
				}
			}
			else
			{
				_displayPostLinks = true;
			}

			if (securityManager.IsAuthenticated)
			{
				_displayCreateNewThread = true;
			}
		}

		private void LoadForumThreads()
		{
			// Runs before the query string is read, so pager setup depends only on the settings
			// and ModuleInstanceId.
			InitializePager();
			PopulateSortParameters();
			PopulateQueryStringParameters();
			if (_topicId != 0)
			{
				var forumTopic = _forumService.GetForumTopic(_topicId);

				// For a disabled topic the description, repeater and pagers are left unbound.
				if (forumTopic.Enabled == true)
				{
					ltlTopicDescription.Text = String.Format(CultureInfo.CurrentCulture,
					                                         "<p class=\"topicDescription\">{0}</p>",
															 forumTopic.Description);

					Title = forumTopic.Title;
					SiteContext.Current.CurrentPage.Title = forumTopic.Title;

					// Row bounds come from the top pager even when it is hidden; both pagers share
					// one page-index parameter, so they agree on the current page.
					int startIndex = PagerPostListTop.StartingRowNumber;
					int endIndex = PagerPostListTop.EndingRowNumber;
					ForumThreadInformationCollection forumThreadList = _forumService.GetEnableForumThreads(new ForumThreadListQueryParameter()
																										{
																											SiteId = SiteContext.Current.Site.Id,
																											SortOrder = _sortOrder,
																											ForumTopicIds = new List<int>() { _topicId },
																											SortBy = _sortBy,
																											EndIndex = endIndex,
																											StartIndex = startIndex
																										});

					// Flipping after the query but before the header is bound means a page fetched
					// with "desc" gets header links carrying "asc", so clicking a header reverses
					// the list.
					ChangeSortOrder();

					// DataBind runs only for a non-empty list, so the header sort links are bound
					// only then too.
					if (forumThreadList.Count > 0)
					{
						rptrForumThread.DataSource = forumThreadList;
						rptrForumThread.DataBind();
					}
					else
					{
						rptrForumThread.Visible = false;
					}

					if (forumThreadList.TotalCount.HasValue)
					{
						PagerPostListTop.TotalRecords = forumThreadList.TotalCount.Value;
						PagerPostListBottom.TotalRecords = forumThreadList.TotalCount.Value;
					}

					if (_displayCreateNewThread)
					{
						lnkNewThread.NavigateUrl = UrlBuilder.GetForumThreadPostPageUrl(_topicId);

					}
					else
					{
						// Drops the last character of the base URL string before appending the
						// post-page path, giving the absolute URL that the login dialog script
						// redirects to.
						string url = SiteContext.Current.BaseUrl.ToString().Remove(SiteContext.Current.BaseUrl.ToString().Length - 1) + UrlBuilder.GetForumThreadPostPageUrl(_topicId);
						lnkNewThread.Attributes.Add("onclick", "VP.Login.ShowLoginDialogWithRedirectUrl('" + url + "');");
					}
				}
			}
		}

		protected void rptrForumThread_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			// Header items have no data item, so the cast yields null and control reaches the
			// header branch; footer and separator items match neither branch.
			ForumThreadInformation forumThread = e.Item.DataItem as ForumThreadInformation;

			if (forumThread != null)
			{
				HyperLink hlnk = e.Item.FindControl("lnkTitle") as HyperLink;
				if (hlnk != null)
				{
					hlnk.Text = HttpUtility.HtmlEncode(forumThread.ForumThread.Title);
					if (_displayPostLinks)
					{
						hlnk.NavigateUrl = UrlBuilder.GetForumThreadPostListPageUrl(forumThread.ForumThread.Id);
					}
				}

				Control div = e.Item.FindControl("divNoOfPosts");
				if (div != null)
				{
					int postCount = forumThread.PostCount;
					div.Controls.Add(new LiteralControl(postCount.ToString(CultureInfo.CurrentCulture)));
				}

				div = e.Item.FindControl("divOwner");
				if (div != null)
				{
					div.Controls.Add(new LiteralControl(_forumService.ValidateName(forumThread.ThreadAuthor)));
				}

				Literal ltlLastPostTimeStamp = e.Item.FindControl("ltlLastPostTimeStamp") as Literal;
				Literal ltlLastPostAuthor = e.Item.FindControl("ltlLastPostAuthor") as Literal;

				// The last-post date and author are filled only when both are present.
				if (forumThread.LastPostModifiedDate.HasValue && forumThread.LastPostAuthor!=null)
				{
					ltlLastPostTimeStamp.Text = forumThread.LastPostModifiedDate.Value.ToShortDateString();
					ltlLastPostAuthor.Text = _forumService.ValidateName(forumThread.LastPostAuthor);
				}
			}
			else if(e.Item.ItemType==ListItemType.Header)
			{
				HyperLink titleHyperLink = e.Item.FindControl("hlnkTitle") as HyperLink;
				if (titleHyperLink != null)
				{
					// Reads _sortOrder after ChangeSortOrder, so each column link asks for the
					// reverse of the current order.
					titleHyperLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(_topicId, "title", _sortOrder);
				}

				HyperLink postHyperLink = e.Item.FindControl("hlnkPosts") as HyperLink;
				if (postHyperLink != null)
				{
					postHyperLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(_topicId, "post", _sortOrder);
				}

				HyperLink ownerHyperLink = e.Item.FindControl("hlnkOwner") as HyperLink;
				if (ownerHyperLink != null)
				{
					ownerHyperLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(_topicId, "user", _sortOrder);
				}

				HyperLink dateHyperLink = e.Item.FindControl("hlnkDate") as HyperLink;
				if (dateHyperLink != null)
				{
					dateHyperLink.NavigateUrl = UrlBuilder.GetForumThreadPageUrl(_topicId, DefaultSortExpresiion, _sortOrder);
				}
			}
		}

		private string GetModulePageParameterName()
		{
			// For ModuleInstanceId 7 this gives "ftpid_7", so each module instance keeps its own
			// page index.
			return "ftpid_" + ModuleInstanceId.ToString();
		}

		private void InitializePager()
		{
			PagerPostListBottom.RecordsPerPage = _pageSize;
			PagerPostListBottom.PageIndexParameter = GetModulePageParameterName();

			PagerPostListTop.RecordsPerPage = _pageSize;
			PagerPostListTop.PageIndexParameter = GetModulePageParameterName();

			PagerPostListTop.Visible = _displayPagingOnTop;
		}

		/// <summary>
		/// Reads _topicId, which is set only during OnLoad and is 0 before that. It also writes the
		/// breadcrumb cookie, and each call appends its links to the same _breadCrumb list.
		/// </summary>
		public MelraDex.Web.Providers.Breadcrumb GetBreadcrumb()
		{
			BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);
			breadcrumbManager.PopulateBreadcrumbItemsUsingForumIds(_topicId);
			breadcrumbManager.SetBreadcrumbCookie();

			_breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());

			_breadCrumb.CurrentPage = "ForumTopic";
			_breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

			return _breadCrumb;
		}
	}
}
