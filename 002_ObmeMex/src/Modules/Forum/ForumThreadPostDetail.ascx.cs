/*
 * Shows one forum post. OnLoad reads "fthid" and "ftpid", loads the post and its thread, and
 * writes the post through HtmlFormating into divPost. It points the back link at the thread's post
 * list and returns 404 when either record is missing. GetBreadcrumb builds its trail from the ids
 * OnLoad stored, which stay 0 when no "ftpid" is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

using ObmeMex.BreadCrumb;

namespace ObmeMex.Modules.Forum
{
	public partial class ForumThreadPostDetail : ModuleBase, IBreadcrumbProvider
	{
		private Breadcrumb _breadCrumb = new Breadcrumb();
		private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
		private int _topicId;
		private int _threadId;
		private int _threadPostId;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (!string.IsNullOrEmpty(Request.QueryString["ftpid"]))
			{
				// Once "ftpid" is present, "fthid" is required too. int.Parse throws if it is
				// missing or not numeric.
				int threadId = int.Parse(Request.QueryString["fthid"], CultureInfo.InvariantCulture);
				_threadId = threadId;

				int threadPostId = int.Parse(Request.QueryString["ftpid"], CultureInfo.InvariantCulture);
				_threadPostId = threadPostId;

				ForumService forumService = ServiceFactory.CreateService<ForumService>();
				VerticalPlatform.Core.Data.Entities.ForumThreadPost forumThreadPost = forumService.GetForumThreadPost(threadPostId);
				var forumThread = forumService.GetForumThread(_threadId);
				if (forumThreadPost != null && forumThread != null)
				{
					_topicId = forumThread.TopicId;
					this.Title = forumThreadPost.Subject;
					SiteContext.Current.CurrentPage.Title = forumThreadPost.Subject;

					// The container is looked up by id; if it is not found, the post body is not
					// rendered.
					Control controlpost = this.FindControl("divPost");
					if (controlpost != null)
					{
						controlpost.Controls.Add(new LiteralControl(_forumService.HtmlFormating(forumThreadPost.Post)));
					}

					lnkBack.NavigateUrl = UrlBuilder.GetForumThreadPostListPageUrl(threadId);
				}
				else
				{
					// Page that contain query string but no such data in database
					// Show page not found error page
					throw new HttpException(404, "Page not found");
				}
			}
		}

		public Breadcrumb GetBreadcrumb()
		{
			ObmeMex.BreadCrumb.BreadcrumbManager _breadCrumbManager = new ObmeMex.BreadCrumb.BreadcrumbManager(Request, Response);

			// Topic, thread and post ids are all 0 here when the query string had no "ftpid".
			_breadCrumbManager.PopulateBreadcrumbItemsUsingForumIds(_topicId, _threadId, _threadPostId);
			_breadCrumbManager.SetBreadcrumbCookie();

			this._breadCrumb.NavigationLinkList.AddRange(_breadCrumbManager.GetNavigationLinks());
			this._breadCrumb.CurrentPage = "ForumTopic";
			this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

			return this._breadCrumb;
		}
	}
}
