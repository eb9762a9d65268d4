/*
 * Confirms an article author's review from a link: the "auid" query value picks an ArticleAuthor
 * record, and its Author is loaded through ArticleService. ValidateEmail compares the URL-decoded
 * "aeh" query value with StringHelper.GetSha1Hash of the author's email. On a match, a thank-you
 * message goes into ltlArticleReviewMessage and the record is saved as Verified; on a mismatch, an
 * error message is shown instead. The module flags itself empty only when "auid" parses to a
 * non-positive number; a missing or non-numeric "auid" renders nothing but leaves IsEmpty false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Extensibility.Models;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Forms;
using MelraDex.Web.Routing;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Article
{
    public class ArticleReviewConfirmation : ModuleBase
    {
        /// <summary>
        /// Set only by RenderModule for ids of zero or less; IsEmpty passes it to the hosting page.
        /// </summary>
        private bool _isEmpty;

        protected HtmlGenericControl articleReviewMessage;
        protected Literal ltlArticleReviewMessage;

        private readonly ArticleService _articleService =
            ServiceFactory.CreateService<ArticleService>();

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            int articleAuthorId;
            // TryParse fails on a missing or non-numeric value, so RenderModule is skipped, no
            // message is set and the module is not flagged empty.
            if (int.TryParse(Request.QueryString["auid"], out articleAuthorId))
            {
                RenderModule(articleAuthorId);
            }
        }

        private void RenderModule(int articleAuthorId)
        {
            // For example, auid=0 or auid=-5 parses but lands in the else branch, which marks the
            // module empty.
            if (articleAuthorId > 0)
            {
                var articleAuthor = _articleService.GetArticleAuthor(articleAuthorId);
                if (articleAuthor != null)
                {
                    var author = _articleService.GetAuthor(articleAuthor.AuthorId);
                    // The && short-circuits, so ValidateEmail never sees a null author. A null
                    // author, or an empty "aeh", leaves the literal without any message.
                    if ((author != null) && ValidateEmail(author))
                    {
                        using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                        {
                            using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                            {
                                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewMessage");
                                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                                htmlTextWriter.Write("Hi " + author.FullName + ",<br/>");
                                htmlTextWriter.Write(" Thank you for the review!");
                                htmlTextWriter.RenderEndTag();
                                // ToString is read after RenderEndTag, so the closing div is
                                // already in the buffer.
                                ltlArticleReviewMessage.Text = stringWriter.ToString();
                            }
                        }

                        // Runs only after the hash check passes, so the record is marked Verified
                        // in the same request that shows the thank-you.
                        UpdateReviewStatus(articleAuthor);
                    }
                }
                else
                {
                    // Reached when GetArticleAuthor returned null for a positive id.
                    using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                    {
                        using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                        {
                            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewMessage");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.Write("No author details found.<br/>");
                            htmlTextWriter.RenderEndTag();
                            ltlArticleReviewMessage.Text = stringWriter.ToString();
                        }
                    }
                }
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Changes the loaded entity in place and saves it; each later visit with a matching link
        /// sets Verified to true again and saves again.
        /// </summary>
        private void UpdateReviewStatus(ArticleAuthor articleAuthor)
        {
            articleAuthor.Verified = true;
            _articleService.SaveArticleAuthor(articleAuthor);
        }

        /// <summary>
        /// Returns true only when "aeh" is present and, after URL decoding, equals the hash text
        /// exactly; == compares strings ordinally, so case differences fail. A present but
        /// mismatching value also writes an error message into the literal as a side effect, while
        /// an absent value returns false silently.
        /// </summary>
        private bool ValidateEmail(Author author)
        {
            var result = false;
            if (!string.IsNullOrEmpty(Request.QueryString["aeh"]))
            {
                if (HttpUtility.UrlDecode(Request.QueryString["aeh"]) == StringHelper.GetSha1Hash(author.Email))
                {
                    result = true;
                }
                else
                {
                    using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                    {
                        using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                        {
                            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewMessage");
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlTextWriter.Write("Invalid verification detail.<br/>");
                            htmlTextWriter.RenderEndTag();
                            ltlArticleReviewMessage.Text = stringWriter.ToString();
                        }
                    }
                }
            }
            return result;
        }
    }
}
