/*
 * Shows a forum user's profile summary and a paged history of that user's posts, selected by the
 * 'ui' query value. OnLoad reads the user id first, then the page-size settings, fills the profile
 * literals, and sets up both pagers before fetching a page of posts, because the fetch reads its
 * row bounds from the top pager. The posts are rendered into one HTML string with an
 * HtmlTextWriter and added to a placeholder as a single literal. When 'ui' is absent, the module
 * reports itself empty, but the lookups still run with user id 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Services;
using MelraDex.Web.BreadCrumb;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using ObmeMex.Controls;

namespace ObmeMex.Modules.Forum
{
	public partial class ForumUserProfile : ModuleBase
	{
		/// <summary>
		/// Used as the setting default, and as the fallback when the setting does not parse.
		/// </summary>
		private const string DefaultPageSize = "20";

		private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
		private UserService _userService = ServiceFactory.CreateService<UserService>();

		private int _publicUserId;
		/// <summary>
		/// Set when 'ui' is absent; exposed through IsEmpty.
		/// </summary>
		private bool _isEmpty;

		private bool _displayPagingOnTop;

		private int _pageSize;

		private void SetSettings()
		{
			_displayPagingOnTop = GetBooleanSetting("ForumUserProfilePagingOnTop", _displayPagingOnTop);

			string pageSize = GetSetting("ForumUserProfilePageSize", DefaultPageSize);
			int size = 0;
			// A parsed value is used as is; an unparseable setting such as "abc" gives 20.
			if (Int32.TryParse(pageSize, out size))
			{
				_pageSize = size;
			}
			else
			{
				_pageSize = Int32.Parse(DefaultPageSize, CultureInfo.InvariantCulture);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Must run first, because DisplayUserInformation and GetPostHistory both use
			// _publicUserId.
			PopulateQueryStringParameters();
			SetSettings();
			DisplayUserInformation();
			// Must come before GetPostHistory, which reads StartingRowNumber and EndingRowNumber
			// from the top pager.
			InitializePager();
			GetPostHistory();
		}

		private void PopulateQueryStringParameters()
		{
			if (!String.IsNullOrEmpty(Request.QueryString["ui"]))
			{
				_publicUserId = Int32.Parse(Request.QueryString["ui"], CultureInfo.InvariantCulture);
			}
			else
			{
				_isEmpty = true;
			}
		}

		public override bool IsEmpty
		{
			get { return _isEmpty; }
		}

		private void GetPostHistory()
		{
			int startIndex = PagerPostListTop.StartingRowNumber;
			int endIndex = PagerPostListTop.EndingRowNumber;
			ForumThreadPostCollection postList = _forumService.GetThreadPosts(_publicUserId, startIndex, endIndex);

			DisplayPostList(postList);

			// Both pagers get the same total; when no total is returned, they keep their previous
			// one.
			if (postList.TotalCount.HasValue)
			{
				PagerPostListTop.TotalRecords = postList.TotalCount.Value;
				PagerPostListBottom.TotalRecords = postList.TotalCount.Value;
			}
		}

		private void DisplayPostList(ForumThreadPostCollection postList)
		{

			StringWriter postHistoryListStringWriter = new StringWriter(CultureInfo.CurrentCulture);
			HtmlTextWriter postHistoryListWriter = new HtmlTextWriter(postHistoryListStringWriter);

			postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "postHistoryList");
			// Each AddAttribute applies to the next RenderBeginTag, and every begin tag is closed
			// by a RenderEndTag, giving: an outer div, a header div with an H2, then a list div
			// holding one item div per post.
			postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

			postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "header");
			postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

			postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.H2);
			postHistoryListWriter.Write("Post History");
			postHistoryListWriter.RenderEndTag();

			postHistoryListWriter.RenderEndTag();

			postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumUserPostList");
			postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

			bool isAlternate = false;
			// Classes alternate, starting without 'alternate': three posts give postHistoryItem,
			// postHistoryItem alternate, postHistoryItem. An empty collection leaves only the
			// header and an empty list div.
			foreach (VerticalPlatform.Core.Data.Entities.ForumThreadPost post in postList)
			{
				if (isAlternate)
				{
					postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "postHistoryItem alternate");
				}
				else
				{
					postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "postHistoryItem");
				}

				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

				postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "threadTitle");
				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

				// One thread lookup per post supplies the link target and the title, which is
				// written encoded.
				VerticalPlatform.Core.Data.Entities.ForumThread forumThread = _forumService.GetForumThread(post.ForumThreadId);

				postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadLink");
				postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetForumThreadPostListPageUrl(forumThread.Id));
				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.A);
				postHistoryListWriter.WriteEncodedText(forumThread.Title);
				postHistoryListWriter.RenderEndTag();

				postHistoryListWriter.RenderEndTag();

				postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "postDate");
				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Span);
				postHistoryListWriter.Write("Posted :");
				postHistoryListWriter.RenderEndTag();
				postHistoryListWriter.Write(post.Created.ToString());

				postHistoryListWriter.RenderEndTag();


				postHistoryListWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumDescription");
				postHistoryListWriter.RenderBeginTag(HtmlTextWriterTag.Div);

				// Unlike the thread title, the post body is written exactly as HtmlFormating
				// returns it, with no further encoding.
				postHistoryListWriter.Write(_forumService.HtmlFormating(post.Post));

				postHistoryListWriter.RenderEndTag();

				postHistoryListWriter.RenderEndTag();
				isAlternate = !isAlternate;
			}

			// Closes the list div and then the outer div.
			postHistoryListWriter.RenderEndTag();
			postHistoryListWriter.RenderEndTag();

			phPostList.Controls.Add(new LiteralControl(postHistoryListStringWriter.ToString()));
		}

		private void DisplayUserInformation()
		{
			VerticalPlatform.Core.Data.Entities.PublicUserProfile publicUserProfile = _userService.GetPublicUserProfileByUserId(_publicUserId);

			// When no profile is found, the literals keep their markup values.
			if (publicUserProfile != null)
			{
				ltlJoined.Text = publicUserProfile.Created.ToString(CultureInfo.CurrentCulture);

				ltlUserName.Text = _forumService.ValidateName(publicUserProfile.FirstName);

				VerticalPlatform.Core.Data.Entities.PublicUserNickname publicUserNickname = _userService.GetPublicUserNicknameByPublicUserId(publicUserProfile.PublicUserId);
				// The nickname and its surrounding span are shown only when a nickname exists.
				if (publicUserNickname != null)
				{
					ltlNickName.Text = _forumService.ValidateName(publicUserNickname.Nickname);
					ltlNickName.Visible = true;
					spanNickname.Visible = true;
				}
				else
				{
					ltlNickName.Visible = false;
					spanNickname.Visible = false;
				}

				int postCount = _forumService.GetNoOfPostsByUser(publicUserProfile.PublicUserId);
				ltlPostCount.Text = postCount.ToString(CultureInfo.CurrentCulture);
			}
		}

		private string GetModulePageParameterName()
		{
			// For ModuleInstanceId 7 this is "ftpid_7"; both pagers use it, so they stay on the
			// same page.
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
	}
}
