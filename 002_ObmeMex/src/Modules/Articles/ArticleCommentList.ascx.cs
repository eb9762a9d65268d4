/*
 * Renders an article's threaded comments as one HTML string, and adds an ArticleTools control with
 * most of its features turned off. OnLoad works out the article id and an optional section id; a
 * positive ArticleSectionId property overrides the query string. It then fetches a flat
 * ArticleCommentNodeCollection whose nodes carry a Level, and turns changes in Level into nested
 * "commentTree" divs. AddComment writes each enabled comment into the same _htmlWriter. The writer
 * and its StringWriter are fields, so AddComment appends to the buffer that OnLoad finally puts
 * into phComments as a single literal.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    public class ArticleCommentList : ModuleBase
    {
        /// <summary>
        /// Each comment gets an empty anchor whose id is this prefix plus the comment id, for
        /// example "cmt_42", so a link can point at it.
        /// </summary>
        private const string ArticleCommentAnchorPrefix = "cmt_";
        private HtmlTextWriter _htmlWriter;
        /// <summary>
        /// The buffer lives as long as the control. OnLoad wraps it in _htmlWriter before any
        /// markup is written.
        /// </summary>
        private StringWriter _stringWriter = new StringWriter(CultureInfo.CurrentCulture);

        protected PlaceHolder phComments;
        protected HtmlGenericControl divArticleTools;

        /// <summary>
        /// A positive value replaces any section id taken from the query string.
        /// </summary>
        public int ArticleSectionId { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ArticleService articleService = ServiceFactory.CreateService<ArticleService>();

            // Stays -1 only when the parameter is absent. A present but non-numeric value yields
            // 0, because int.TryParse writes 0 on failure.
            int articleId = -1;

            if (!string.IsNullOrEmpty(Request.QueryString[UrlBuilder.PageQueryArticleId]))
            {
                int.TryParse(Request.QueryString[UrlBuilder.PageQueryArticleId], out articleId);
            }

            DisplayArticleTools(articleId);

            string sectionId = Request.QueryString[UrlBuilder.PageQueryArticleSectionId];
            int? parsedSectionId = null;
            int noReturn = 0;

            // An absent or non-numeric section id is passed to the service as null.
            if (!string.IsNullOrEmpty(sectionId) && int.TryParse(sectionId, out noReturn))
            {
                parsedSectionId = noReturn;
            }

            if (ArticleSectionId > 0)
            {
                parsedSectionId = ArticleSectionId;
            }

            ArticleCommentNodeCollection comments = articleService.GetArticleCommentNodeCollection(articleId, parsedSectionId);

            // indent holds the Level of the previous node, and -1 means no node yet. For levels
            // that step up one at a time, Level+1 tree divs are open after each node. For example,
            // levels 0,1,1,0 open 1 div, then 2, then close one and reopen one (still 2), then
            // close 2 and open 1. The final loop then closes the last one.
            int indent = -1;
            _htmlWriter = new HtmlTextWriter(_stringWriter);
            foreach (ArticleCommentNode comment in comments)
            {
                // A deeper level opens one nested tree div before the comment is written.
                if (indent < comment.Level)
                {
                    _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentTree");
                    _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                }

                // A shallower level closes indent-Level+1 divs and then opens one. For example,
                // going from Level 2 to Level 0 closes 3 divs and opens 1, which leaves one open.
                if (indent > comment.Level)
                {
                    for (int i = 0; i <= indent - comment.Level; i++)
                    {
                        _htmlWriter.RenderEndTag();
                    }

                    _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentTree");
                    _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                }

                // At the same level, the open div left after the previous sibling is closed before
                // this comment is written. Another div is opened right after it, so the open count
                // does not change.
                if (indent == comment.Level)
                {
                    _htmlWriter.RenderEndTag();
                }

                AddComment(comment, articleId, parsedSectionId);

                if (indent == comment.Level)
                {
                    _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentTree");
                    _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                }

                indent = comment.Level;
            }

            // Closes the indent+1 divs still open. With no comments, indent stays -1, nothing is
            // written, and an empty literal is added.
            if (indent >= 0)
            {
                for (int i = 0; i <= indent; i++)
                {
                    _htmlWriter.RenderEndTag();
                }
            }

            phComments.Controls.Add(new LiteralControl(_stringWriter.ToString()));

            UpdateDependentModules();
        }

        /// <summary>
        /// Disabled nodes write no markup. OnLoad still uses their Level for nesting, so their tree
        /// divs are opened and closed anyway.
        /// </summary>
        private void AddComment(ArticleCommentNode comment, int articleId, int? articleSectionId)
        {
            if (comment.Enabled)
            {
                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, ArticleCommentAnchorPrefix + comment.Id.ToString(CultureInfo.InvariantCulture));
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "comment");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentUser");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "name");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                // Nickname and date are encoded. The date uses the current culture's long date
                // pattern. The time format "h:m:ss tt" drops leading zeros from the hour and
                // minute, so 9:05:07 PM shows as "9:5:07 PM" in en-US.
                _htmlWriter.WriteEncodedText(comment.Nickname.ToString());
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "date");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                _htmlWriter.WriteEncodedText(comment.Created.ToString("D", CultureInfo.CurrentCulture));
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "time");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                _htmlWriter.WriteEncodedText(comment.Created.ToString("h:m:ss tt", CultureInfo.CurrentCulture));
                _htmlWriter.RenderEndTag();

                _htmlWriter.RenderEndTag();

                // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines, so
                // "a\r\n\r\nb" becomes "a<br />b". Each line is HTML-encoded before joining, and
                // the result is written raw, so the inserted br tags are the only markup.
                char[] separator = new char[] { '\r', '\n' };
                string c = comment.Comment;
                string[] cLines = c.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
                c = string.Empty;
                foreach (string cLine in cLines)
                {
                    if (!string.IsNullOrEmpty(c))
                    {
                        c += "<br />";
                    }

                    c += Server.HtmlEncode(cLine);
                }

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentText");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                _htmlWriter.Write(c);
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "commentAction");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // The article and its type parameters are fetched again for each enabled comment,
                // to decide whether a reply link appears.
                ArticleService articleService = ServiceFactory.CreateService<ArticleService>();
                VerticalPlatform.Core.Data.Entities.Article article = articleService.GetArticle(articleId);
                VerticalPlatform.Core.Data.Collections.ArticleTypeParameterCollection typeParameters = articleService.GetArticleTypeParameters(article.TypeId);
                // The comparisons are exact and case-sensitive against "True". The reply link
                // appears when commenting is allowed, and either authentication is not required or
                // the user is signed in.
                if (typeParameters.GetParameterValue(VerticalPlatform.Core.Data.Entities.ParameterType.CanUserComment) == "True")
                {
                    bool isUserMustBeAuthenticated = false;

                    if (typeParameters.GetParameterValue(VerticalPlatform.Core.Data.Entities.ParameterType.UserMustBeAuthenticated) == "True")
                    {
                        isUserMustBeAuthenticated = true;
                    }

                    SecurityManager securityManager = new SecurityManager();
                    if ((isUserMustBeAuthenticated && securityManager.IsAuthenticated) || (!isUserMustBeAuthenticated))
                    {
                        _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetArticleCommentPageUrl(articleId, articleSectionId, comment.Id));
                        _htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        _htmlWriter.Write("reply");
                        _htmlWriter.RenderEndTag();
                    }
                }

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reportAbuseLink");
                // Report Abuse and Email links have no href and work only through their onclick
                // calls. These pass the comment id, and Report Abuse also passes the site id.
                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.ArticleCommentList.ReportAbuse(" + comment.Id.ToString(CultureInfo.InvariantCulture) + "," + SiteId + ");");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                _htmlWriter.Write("Report Abuse");
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "emailToFriendLink");
                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.ArticleTools.EmailToFriendWithComment(" + comment.Id + ", this);");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                _htmlWriter.Write("Email");
                _htmlWriter.RenderEndTag();

                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "jqmWindow");
                _htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "emailToFriend");
                _htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                _htmlWriter.RenderEndTag();

                _htmlWriter.RenderEndTag();

                _htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Bookmark, email, print and share are all turned off. If the loaded control is not an
        /// ArticleTools, the as-cast yields null and nothing is added.
        /// </summary>
        private void DisplayArticleTools(int articleId)
        {
            ArticleTools articleTools = LoadControl("~/Modules/Article/ArticleTools.ascx") as ArticleTools;

            if (articleTools != null)
            {
                articleTools.ArticleId = articleId;
                articleTools.IsShowBookmark = false;
                articleTools.IsShowEmailToFriend = false;
                articleTools.IsShowPrint = false;
                articleTools.IsShowShareThisPage = false;

                divArticleTools.Controls.Add(articleTools);
            }
        }
    }
}
