/*
 * Collects a visitor's comment on an article and saves it through ArticleService, either as a new
 * comment or as a reply to an existing one. OnLoad reads the reply target from the query string
 * and, for a signed-in user who has a display name, fills in and locks the name box. On post, the
 * click handler first checks that the reply target still has comment text. It then builds the
 * comment entity from the query string, the form, the request IP and the current user, and saves
 * it. Finally it either raises ArticleCommentEvent, when the host set a positive section id, or
 * redirects back to the article. Cancel redirects to the article details page without saving
 * anything.
 */
using System;
using System.Globalization;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    public class ArticleComment : ModuleBase
    {
        /// <summary>
        /// One service instance per control, used both to look up the reply target and to save the
        /// new comment.
        /// </summary>
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private SecurityManager _securityManager = new SecurityManager();

        protected TextBox txtCmtUserName;
        protected TextBox txtCmtEmail;
        protected TextBox txtCmtComment;
        protected Label lblError;
        protected Button btnPostComment;
        protected Button btnCancel;

        /// <summary>
        /// Occurs when [article comment event].
        /// </summary>
        public event EventHandler<ArticleCommentEventArgs> ArticleCommentEvent;

        /// <summary>
        /// Gets or sets the article section id.
        /// </summary>
        /// <value>The article section id.</value>
        internal int ArticleSectionId { get; set; }

        /// <summary>
        /// Sets a value indicating whether [hide cancel button].
        /// </summary>
        /// <value><c>true</c> if [hide cancel button]; otherwise, <c>false</c>.</value>
        internal bool HideCancelButton
        {
            // Write-only and inverted: setting true hides the cancel button. Setting false shows
            // it.
            set { this.btnCancel.Visible = !value; }
        }

        /// <summary>
        /// Gets or sets the reply to id.
        /// </summary>
        /// <value>The reply to id.</value>
        internal int? ReplyToId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is embedded in article detail.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is embedded in article detail; otherwise, <c>false</c>.
        /// </value>
        internal bool IsEmbeddedInArticleDetail { get; set; }

        /// <summary>
        /// Runs on every request, postbacks included, so ReplyToId is set again from the query
        /// string before btnPostComment_Click reads it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.lblError.Visible = false;

            // A missing or non-numeric value leaves ReplyToId as it was. For example, "42" sets it
            // to 42, while "abc" changes nothing.
            string replyToId = Request.QueryString[UrlBuilder.PageQueryArticleCommentId];
            int noReturn = 0;

            if (!string.IsNullOrEmpty(replyToId) && int.TryParse(replyToId, out noReturn))
            {
                ReplyToId = noReturn;
            }

            // The name is filled in only when the user is signed in and the display name is
            // non-empty. ReadOnly stops the user from editing it in the box.
            if (_securityManager.IsAuthenticated)
            {
                string displayName = _securityManager.DisplayName;
                if (!string.IsNullOrEmpty(displayName))
                {
                    this.txtCmtUserName.Text = displayName;
                    this.txtCmtUserName.ReadOnly = true;
                }
            }

            UpdateDependentModules();
        }

        protected void btnPostComment_Click(object sender, EventArgs e)
        {
            // Starts as true, so a comment with no reply target is always saved. The lookup below
            // runs only for replies.
            bool isOrigCommentAvailable = true;

            if (ReplyToId.HasValue)
            {
                // Convert.ToInt32 unwraps the nullable id, which HasValue has just confirmed is
                // present.
                isOrigCommentAvailable = this.IsOriginalCommentAvailable(Convert.ToInt32(this.ReplyToId, CultureInfo.InvariantCulture));
            }

            if (isOrigCommentAvailable)
            {
                VerticalPlatform.Core.Data.Entities.ArticleComment articleCommentInfo = new VerticalPlatform.Core.Data.Entities.ArticleComment();
                // int.Parse throws when "aid" is missing or non-numeric, so nothing is saved in
                // that case.
                articleCommentInfo.ArticleId = int.Parse(Request.QueryString["aid"], CultureInfo.InvariantCulture);

                // A present "asid" wins over the ArticleSectionId property, even when its value is
                // zero or negative. For example, asid=0 with the property set to 5 leaves the
                // section unset. The property is used only when "asid" is absent or empty.
                if (!string.IsNullOrEmpty(Request.QueryString["asid"]))
                {
                    int parsedSectionId = int.Parse(Request.QueryString["asid"], CultureInfo.InvariantCulture);
                    if (parsedSectionId > 0)
                    {
                        articleCommentInfo.ArticleSectionId = parsedSectionId;
                    }
                }
                else if (this.ArticleSectionId > 0)
                {
                    articleCommentInfo.ArticleSectionId = this.ArticleSectionId;
                }

                articleCommentInfo.Nickname = this.txtCmtUserName.Text;
                articleCommentInfo.Email = this.txtCmtEmail.Text;
                articleCommentInfo.Comment = this.txtCmtComment.Text;

                // The IP is stored both as text and as the number IPAddressToNumber derives from
                // that same text.
                articleCommentInfo.IP = VerticalPlatform.Core.Helpers.IPAddressHelper.GetRequestIP(Request);
                articleCommentInfo.IPNumeric = VerticalPlatform.Core.Helpers.IPAddressHelper.IPAddressToNumber(articleCommentInfo.IP);

                // Saved as enabled. ArticleCommentList renders only enabled comments.
                articleCommentInfo.Enabled = true;
                // Stays null for a top-level comment.
                articleCommentInfo.ReplyToId = this.ReplyToId;

                if (_securityManager.IsAuthenticated)
                {
                    // Anonymous comments are saved with no UserId assigned.
                    articleCommentInfo.UserId = _securityManager.UserId;
                }

                _articleService.SaveArticleComment(articleCommentInfo);

                // This branch is chosen by the property, not by "asid". An embedding host gets the
                // event with status 1 and no redirect happens.
                if (this.ArticleSectionId > 0)
                {
                    this.ArticleCommentEvent.Invoke(this, new ArticleCommentEventArgs(1));
                }
                else
                {
                    string articleDetailsUrl = UrlBuilder.GetArticleDetailsUrl(Convert.ToInt32(Request.QueryString["aid"], CultureInfo.InvariantCulture), null, this.SiteId);

                    Uri referrer = Request.UrlReferrer;
                    // The referrer replaces the default target only when the control is embedded,
                    // the browser sent a referrer, and IsLocalUrl accepts it for this site.
                    if (this.IsEmbeddedInArticleDetail && referrer != null && referrer.AbsoluteUri.IsLocalUrl(this.SiteId))
                    {
                        articleDetailsUrl = referrer.AbsoluteUri;
                    }

                    Response.Redirect(articleDetailsUrl);
                }
            }
            else
            {
                // Reached only for a reply whose target has no comment text. Nothing is saved and
                // the form stays on the page.
                this.lblError.Visible = true;
                this.lblError.Text = "Cannot reply for a non existing comment.";
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(UrlBuilder.GetArticleDetailsUrl(Convert.ToInt32(Request.QueryString["aid"], CultureInfo.InvariantCulture), null, SiteId));
        }

        /// <summary>
        /// Returns true when the fetched comment's Comment text is non-null, and false otherwise.
        /// </summary>
        private bool IsOriginalCommentAvailable(int replyToId)
        {
            bool isAvailable = false;
            VerticalPlatform.Core.Data.Entities.ArticleComment origComment = _articleService.GetArticleComment(replyToId);
            if (origComment.Comment != null)
            {
                isAvailable = true;
            }

            return isAvailable;
        }
    }
}
