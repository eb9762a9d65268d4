/*
 * Lets a visitor start a forum thread or add a post to one, in an ASP.NET WebForms user control.
 * OnLoad reads the topic, thread and reply ids from the query string and uses them to pick the
 * mode. With a thread id it shows the post body and email-alert option. Without one it shows only
 * the thread-name field and the thread-only save button, plus a topic drop-down when no topic is
 * given either. Both save handlers need page validation and a reCAPTCHA check, create a disabled
 * thread if none exists, then redirect. Load runs before postback click events, so the id fields
 * OnLoad sets are ready when the handlers read them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;

using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Dto;

using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Site.Configuration;
using MelraDex.Web.Security;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

using ObmeMex.BreadCrumb;

namespace ObmeMex.Modules.Forum
{
	public partial class ForumThreadPost : ModuleBase, IBreadcrumbProvider
	{
		/// <summary>
		/// Filled and returned by GetBreadcrumb. Links are appended with AddRange, so a second call
		/// on the same instance adds them again.
		/// </summary>
		private Breadcrumb _breadCrumb = new Breadcrumb();
		private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
        private UserService _userService = ServiceFactory.CreateService<UserService>();
        /// <summary>
        /// A UserId of 0 is treated throughout as no signed-in user, and the saved entities then
        /// get a null UserId.
        /// </summary>
        private SecurityManager _securityManager = new SecurityManager();
		/// <summary>
		/// Set from "ftid", else from the drop-down at save time, and overwritten by GetBreadcrumb
		/// with the thread's own topic. 0 means no topic is known.
		/// </summary>
		private int _forumTopicId;
		/// <summary>
		/// Set from "fthid". 0 means a new thread, and it is replaced by the saved thread's Id once
		/// SaveForumThread returns.
		/// </summary>
		private int _forumThreadId;

        public string RecaptchaPrivateKey
        {
            get { return MelraDex.Web.Configuration.RecaptchaPrivateKey; }

        }

        public string RecaptchaPublicKey
        {
            get { return MelraDex.Web.Configuration.RecaptchaPublicKey; }
        }

        public string RecaptchaEndPoint
        {
            // The caller appends the widget token after "&response=", so a token "abc" yields a
            // URL ending in "&response=abc".
            get { return MelraDex.Web.Configuration.RecaptchaVerifyUrl + "?secret=" + RecaptchaPrivateKey + "&response="; }
        }

        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            // The client-side widget reads its public key from this data-sitekey attribute.
            recaptchaControl.Attributes.Add("data-sitekey", RecaptchaPublicKey);

            if (!string.IsNullOrEmpty(Request.QueryString["ftid"]))
            {
                // int.Parse throws on a non-numeric or out-of-range id; there is no fallback
                // value.
                _forumTopicId = int.Parse(Request.QueryString["ftid"], CultureInfo.InvariantCulture);

                var forumTopic = _forumService.GetForumTopic(_forumTopicId);

                if (forumTopic != null)
                {
                    SiteContext.Current.CurrentPage.Title = forumTopic.Title;
                    this.Title = forumTopic.Title;
                    this.Page.Title = forumTopic.Title;
                }

                // The topic is fixed by the query string, so no topic picker is needed.
                divTopicRow.Visible = false;
            }

            // A thread id means a post in an existing thread, so the body row and alert checkbox
            // are shown and the thread-only button is hidden.
            if (!string.IsNullOrEmpty(Request.QueryString["fthid"]))
            {
                _forumThreadId = int.Parse(Request.QueryString["fthid"], CultureInfo.InvariantCulture);

                var forumThread = _forumService.GetForumThread(_forumThreadId);

                SiteContext.Current.CurrentPage.Title = forumThread.Title;
                this.Title = forumThread.Title;
                this.Page.Title = forumThread.Title;

                //Post
                divPostRow.Visible = true;
                chkReceiveEmail.Visible = true;
                ltlReceiveEmail.Visible = true;
                btnSaveThreadPost.Visible = false;
                ltlSubject.Text = "Subject";
            }
            else
            {
                // With no thread id only a thread name is collected, and btnSave is relabelled
                // "Save Thread".
                divPostRow.Visible = false;
                chkReceiveEmail.Visible = false;
                ltlReceiveEmail.Visible = false;
                btnSaveThreadPost.Visible = true;
                btnSave.Text = "Save Thread";
                ltlSubject.Text = "Thread Name";
            }

            //Thread
            if (_forumTopicId == 0 && _forumThreadId == 0)
            {
                divTopicRow.Visible = true;
                ForumTopicCollection forumTopics = _forumService.GetEnableForumTopics(SiteContext.Current.Site.Id);
                ddlTopic.DataTextField = "Title";
                ddlTopic.DataValueField = "Id";
                ddlTopic.DataSource = forumTopics;
                ddlTopic.DataBind();
                SiteContext.Current.CurrentPage.Title = "New Thread";
                this.Title = "New Thread";
                this.Page.Title = "New Thread";
                ltlTopic.Text = "Topic";
            }
            else
            {
                divTopicRow.Visible = false;
            }

            //Reply
            if (!string.IsNullOrEmpty(Request.QueryString["ftpid"]) && !IsPostBack)
            {
                // Runs only on the first load, so text the user has typed is not overwritten on
                // postback. The subject gets a "Re: " prefix.
                int forumThreadPostIdReply = int.Parse(Request.QueryString["ftpid"], CultureInfo.InvariantCulture);
                VerticalPlatform.Core.Data.Entities.ForumThreadPost forumThreadPostReply = _forumService.GetForumThreadPost(forumThreadPostIdReply);
                txtSubject.Text = "Re: " + forumThreadPostReply.Subject;

                bool initializeReplyWithOriginalMessage = true;

                if (!string.IsNullOrEmpty(Request.QueryString["irpl"]))
                {
                    // bool.Parse accepts "true" or "false" in any case and throws on anything
                    // else. The original post is quoted only when this parses to false; an absent
                    // or true value leaves the body empty.
                    initializeReplyWithOriginalMessage = bool.Parse(Request.QueryString["irpl"]);
                }

                if (!initializeReplyWithOriginalMessage)
                {
                    QuoteMessageToReply(forumThreadPostReply);
                }
            }

			if (!IsPostBack)
			{
                // The checkbox is prefilled from an existing subscription row for this user and
                // thread. Anonymous users lose the whole receive-email block.
                int forumUserId = _securityManager.UserId;

                if (forumUserId != 0)
                {
                    UserForumThread userForumThread = _forumService.GetUserForumThreadByUserId(forumUserId, _forumThreadId);
                    if (userForumThread != null)
                    {
                        chkReceiveEmail.Checked = userForumThread.ReceiveEmailAlert;
                    }
                }
                else
                {
                    receiveEmail.Visible = false;
                }

            }
			else
			{
				// Re-binding in OnLoad drops the chosen item, so the raw posted value is put back
				// before the click handlers read SelectedValue.
				ddlTopic.SelectedValue = Request.Form[ddlTopic.UniqueID];
			}
		}

		/// <summary>
		/// Fills txtBody with a bracket-tag quote of the given post. The sender is the validated
		/// nickname for public users and "Admin" for non-public users with an id. It stays empty
		/// when there is no UserId or no profile or nickname, and the From line is then left out.
		/// Example result: "[q][b]Original
		/// Message[/b][br][b]From:[/b]Ann[br][b]Date:[/b]…[br]text[br][/q]".
		/// </summary>
		private void QuoteMessageToReply(VerticalPlatform.Core.Data.Entities.ForumThreadPost threadPost)
		{
            string sender = string.Empty;
            string reply = string.Empty;

            if (threadPost.UserId.HasValue)
            {
                if (threadPost.IsPublicUser)
                {
                    PublicUserProfile publicUserProfile = _userService.GetPublicUserProfileByUserId(threadPost.UserId.Value);
                    if (publicUserProfile != null)
                    {
                        PublicUserNickname publicUserNickname = _userService.GetPublicUserNicknameByPublicUserId(publicUserProfile.PublicUserId);
                        if (publicUserNickname != null)
                        {
                            sender = _forumService.ValidateName(publicUserNickname.Nickname);
                        }
                    }
                }
                else
                {
                    sender = "Admin";
                }
            }

            // The invariant culture gives the same date text whatever the server or browser
            // culture.
            string messageDate = threadPost.Created.ToString(CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(sender))
            {
                reply = "[q][b]Original Message[/b][br][b]Date:[/b]" + messageDate + "[br]";
            }
            else
            {
                reply = "[q][b]Original Message[/b][br][b]From:[/b]" + sender + "[br][b]Date:[/b]" + messageDate + "[br]";
            }

            txtBody.Text = reply + threadPost.Post + "[br][/q]";
		}

		protected void btnSave_Click(Object sender, EventArgs e)
		{
			if (_forumTopicId == 0)
			{
				if (ddlTopic.Visible)
				{
					// The topic comes from the drop-down only when no "ftid" was given and the
					// list is visible.
					_forumTopicId = Convert.ToInt32(ddlTopic.SelectedValue, CultureInfo.InvariantCulture);
				}
			}

            // The && short-circuits: when page validation fails, no request is sent to the captcha
            // service. Each successful validation makes one outbound call.
            if (Page.IsValid && IsValidCaptcha())
            {
                lblCaptchaValidateMessage.Visible = false;
                int forumUserId = _securityManager.UserId;

                // The new thread is stored disabled with Status 1. Its Id is read back from the
                // entity, so if the service leaves it at 0 the post block below is skipped.
                if (_forumThreadId == 0)
                {
                    var forumThread = new VerticalPlatform.Core.Data.Entities.ForumThread();
                    forumThread.TopicId = _forumTopicId;

                    if (forumUserId == 0)
                    {
                        forumThread.UserId = null;
                    }
                    else
                    {
                        forumThread.UserId = forumUserId;
                    }

                    forumThread.Title = txtSubject.Text;
                    forumThread.Status = 1;
                    forumThread.IsPublicUser = true;
                    forumThread.Enabled = false;
                    _forumService.SaveForumThread(forumThread, string.Empty);


                    _forumThreadId = forumThread.Id;
                }

                if (_forumThreadId > 0)
                {
                    // The body row is visible only when "fthid" was in the query string, so a
                    // thread created here from the thread-only mode gets no post.
                    if (divPostRow.Visible)
                    {
                        // Creates the subscription row if missing, or updates the flag if present;
                        // anonymous users get neither.
                        if (forumUserId != 0)
                        {
                            UserForumThread userForumThread = _forumService.GetUserForumThreadByUserId(forumUserId, _forumThreadId);
                            if (userForumThread != null)
                            {
                                userForumThread.ReceiveEmailAlert = chkReceiveEmail.Checked;
                            }
                            else
                            {

                                userForumThread = new UserForumThread();
                                userForumThread.UserId = forumUserId;
                                userForumThread.ForumThreadId = _forumThreadId;
                                userForumThread.ReceiveEmailAlert = chkReceiveEmail.Checked;
                                userForumThread.Enabled = true;
                            }
                            _forumService.SaveUserForumThread(userForumThread);
                        }

                        //Fix the HTML tag if user change the tag to html back to html element
                        StringBuilder builder = new StringBuilder(txtBody.Text);
                        builder.Replace("&lt;b&gt;", "<b>");
                        builder.Replace("&lt;B&gt;", "<b>");
                        builder.Replace("&lt;/b&gt;", "</b>");
                        builder.Replace("&lt;/B&gt;", "</b>");

                        builder.Replace("&lt;i&gt;", "<i>");
                        builder.Replace("&lt;I&gt;", "<i>");
                        builder.Replace("&lt;/i&gt;", "</i>");
                        builder.Replace("&lt;/I&gt;", "</i>");

                        builder.Replace("&lt;u&gt;", "<u>");
                        builder.Replace("&lt;U&gt;", "<u>");
                        builder.Replace("&lt;/u&gt;", "</u>");
                        builder.Replace("&lt;/U&gt;", "</u>");

                        // Every spelling of the line break, including "</br>", becomes "<br/>".
                        builder.Replace("&lt;/br&gt;", "<br/>");
                        builder.Replace("&lt;/BR&gt;", "<br/>");
                        builder.Replace("&lt;br&gt;", "<br/>");
                        builder.Replace("&lt;BR&gt;", "<br/>");
                        builder.Replace("&lt;br/&gt;", "<br/>");
                        builder.Replace("&lt;BR/&gt;", "<br/>");

                        // An anchor comes back only with a single quoted http(s) href, so no
                        // other attribute or tag starting with "a" becomes live markup.
                        builder = new StringBuilder(Regex.Replace(builder.ToString(), "&lt;a href=\"(https?://[^\"<>]*)\"&gt;", "<a href=\"$1\">", RegexOptions.IgnoreCase));
                        builder.Replace("&lt;/a&gt;", "</a>");
                        builder.Replace("&lt;/A&gt;", "</a>");

                        // Runs last so the tag patterns above still see "&gt;". "&lt;" is not
                        // touched, so any tag not listed above keeps an encoded opening bracket.
                        builder.Replace("&gt;", ">");

                        // The post is stored disabled with Status 1 and the processed body text.
                        VerticalPlatform.Core.Data.Entities.ForumThreadPost forumThreadPost = new VerticalPlatform.Core.Data.Entities.ForumThreadPost();
                        forumThreadPost.ForumThreadId = _forumThreadId;

                        if (forumUserId == 0)
                        {
                            forumThreadPost.UserId = null;
                        }
                        else
                        {
                            forumThreadPost.UserId = forumUserId;
                        }

                        forumThreadPost.Subject = txtSubject.Text;
                        forumThreadPost.Post = builder.ToString();
                        forumThreadPost.Status = 1;
                        forumThreadPost.IsPublicUser = true;
                        forumThreadPost.Enabled = false;
                        _forumService.SaveForumThreadPostSendMail(forumThreadPost);
                    }
                }

                // Response.Redirect ends the current response here, so nothing after it runs on
                // success.
                Response.Redirect(UrlBuilder.GetForumThreadPostListPageUrl(_forumThreadId));
            }
            else
            {
                // Shown whenever validation or the captcha fails, even though only the captcha has
                // its own message.
                lblCaptchaValidateMessage.Visible = true;
            }
		}

        /// <summary>
        /// Creates the thread exactly as btnSave_Click does but saves no post. It then redirects
        /// through GetForumThreadPostPageUrl with the thread id.
        /// </summary>
        protected void btnSaveThreadPost_Click(Object sender, EventArgs e)
        {
            if (_forumTopicId == 0)
            {
                if (ddlTopic.Visible)
                {
                    _forumTopicId = Convert.ToInt32(ddlTopic.SelectedValue, CultureInfo.InvariantCulture);
                }
            }

            if (Page.IsValid && IsValidCaptcha())
            {
                lblCaptchaValidateMessage.Visible = false;
                int forumUserId = _securityManager.UserId;

                if (_forumThreadId == 0)
                {
                    var forumThread = new VerticalPlatform.Core.Data.Entities.ForumThread();
                    forumThread.TopicId = _forumTopicId;

                    if (forumUserId == 0)
                    {
                        forumThread.UserId = null;
                    }
                    else
                    {
                        forumThread.UserId = forumUserId;
                    }

                    forumThread.Title = txtSubject.Text;
                    forumThread.Status = 1;
                    forumThread.IsPublicUser = true;
                    forumThread.Enabled = false;
                    _forumService.SaveForumThread(forumThread, string.Empty);

                    _forumThreadId = forumThread.Id;
                }

                Response.Redirect(UrlBuilder.GetForumThreadPostPageUrl(null, _forumThreadId, null, false));
            }
            else
            {
                lblCaptchaValidateMessage.Visible = true;
            }
        }


		/// <summary>
		/// Goes to the most specific known page. With a thread it goes to the post list, with only
		/// a topic to that topic's threads, and with neither to the topic list.
		/// </summary>
		protected void btnCancel_Click(Object sender, EventArgs e)
		{
            if (_forumThreadId == 0)
            {
                if (_forumTopicId == 0)
                {
                    Response.Redirect(UrlBuilder.GetForumTopicPageUrl());
                }
                else
                {
                    Response.Redirect(UrlBuilder.GetForumThreadPageUrl(_forumTopicId));
                }
            }
            else
            {
                Response.Redirect(UrlBuilder.GetForumThreadPostListPageUrl(_forumThreadId));
            }
		}

		protected void ddlTopic_SelectedIndexChanged(Object sender, EventArgs e)
		{
			// The save handlers also read the drop-down themselves whenever _forumTopicId is still
			// 0.
			_forumTopicId = Convert.ToInt32(ddlTopic.SelectedValue, CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Sends the posted widget token to the verify URL in a blocking GET, even when the token
        /// is empty. It parses the JSON reply with Newtonsoft.Json and returns its Success flag.
        /// Network failures surface as a WebException from DownloadString.
        /// </summary>
        public bool IsValidCaptcha()
        {
            var captcha = Request.Form["g-Recaptcha-Response"];
            var webClient = new WebClient();
            var httpCode = webClient.DownloadString(RecaptchaEndPoint + captcha);
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<RecaptchaResponseDto>(httpCode);
            return result.Success;
        }

		public Breadcrumb GetBreadcrumb()
		{
			ObmeMex.BreadCrumb.BreadcrumbManager _breadCrumbManager = new ObmeMex.BreadCrumb.BreadcrumbManager(Request, Response);

			// Runs even when _forumThreadId is 0. A found thread replaces the topic id with its
			// own TopicId.
			var forumThread = _forumService.GetForumThread(_forumThreadId);
			if (forumThread != null)
			{
				_forumTopicId = forumThread.TopicId;
			}

			if (_forumTopicId > 0 || _forumThreadId > 0)
			{
				// There is no post id on this page, so null is passed for it.
				_breadCrumbManager.PopulateBreadcrumbItemsUsingForumIds(_forumTopicId, _forumThreadId, (int?)null);
				_breadCrumbManager.SetBreadcrumbCookie();

				this._breadCrumb.NavigationLinkList.AddRange(_breadCrumbManager.GetNavigationLinks());
				this._breadCrumb.CurrentPage = "ForumTopic";
				this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
			}
			else
			{
				// With no ids only the forum-level trail is built.
				_breadCrumbManager.PopulateBreadcrumbItemsForForum();
				_breadCrumbManager.SetBreadcrumbCookie();

				this._breadCrumb.NavigationLinkList.AddRange(_breadCrumbManager.GetNavigationLinks());
				this._breadCrumb.CurrentPage = "ForumTopic";
				this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
			}

			return this._breadCrumb;
		}
	}
}
