/*
 * Emits an article's (or section's) rating widget as a div holding a caret-separated data string
 * for client code to read. OnLoad fetches the current rating and decides a message and whether
 * rating is active. When registration is required it checks for a stored rating by the signed-in
 * user; otherwise it checks the rating cookie through IsAlreadyRated. Disabled then forces the
 * widget inactive. The static GetArticleRatingHtml is independent of this flow and builds a plain
 * five-star list for a given rate.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    public class ArticleRating : ModuleBase
    {
        /// <summary>
        /// Cookie whose value holds comma-separated "articleId^sectionId" entries, as
        /// IsAlreadyRated reads them.
        /// </summary>
        private const string CookieArticleId = "cookie_articleId";

        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

        protected HtmlGenericControl divArticleRating;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is registration required to rate.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is registration required to rate; otherwise, <c>false</c>.
        /// </value>
        public bool IsRegistrationRequiredToRate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to hide message.
        /// </summary>
        /// <value><c>true</c> if hide message; otherwise, <c>false</c>.</value>
        public bool HideMessage { get; set; }

        /// <summary>
        /// When true, the widget becomes inactive whatever the checks below decided. The message
        /// chosen by those checks is still shown.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets Article Id.
        /// </summary>
        /// <value>The article id.</value>
        public int ArticleId { get; set; }

        /// <summary>
        /// Gets or sets Section Id.
        /// </summary>
        /// <value>The section id.</value>
        public int? SectionId { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string message = string.Empty;
            // Kept as the text "true" or "false" because it is copied straight into the data
            // string.
            string isActive = "true";
            int currentRate = _articleService.GetArticleRating(this.ArticleId, this.SectionId);
            string currentIp = IPAddressHelper.GetRequestIP(this.Request);

            SecurityManager securityManager = new SecurityManager();
            // UserId is read even for anonymous visitors and written into the data string either
            // way.
            int userId = securityManager.UserId;

            // With registration required, a visitor who is not signed in gets the registration
            // message and an inactive widget. A signed-in user with a stored rating gets no
            // message and an inactive widget. Anyone else gets the prompt.
            if (this.IsRegistrationRequiredToRate)
            {
                if (!securityManager.IsAuthenticated)
                {
                    message = "Registration required to rate.";
                    isActive = "false";
                }
                else if (_articleService.GetArticleRatingByUserId(this.ArticleId, userId, this.SectionId) != null)
                {
                    message = string.Empty;
                    isActive = "false";
                }
                else
                {
                    message = "Click on a star to rate.";
                }
            }
            else
            {
                if (this.IsAlreadyRated(this.ArticleId, this.SectionId))
                {
                    message = string.Empty;
                    isActive = "false";
                }
                else
                {
                    message = "Click on a star to rate.";
                }
            }

            if (this.Disabled)
            {
                isActive = "false";
            }

            StringBuilder sbRating = new StringBuilder();
            sbRating.Append("<div class='articleRatingHeader'>");

            if (!HideMessage)
            {
                sbRating.Append(message);
            }

            // The element id is "rating_" plus the section id, or 0 when there is none.
            sbRating.Append("\t<div class='articleRating' id='rating_" + this.SectionId.GetValueOrDefault().ToString() + "'>");
            // Fields, in order: rate, active flag, resolved service URL with
            // "/UpdateArticleRating", article id, section id or 0, client IP, user id. For
            // example, rate 4 on article 12 with no section and user 0 gives
            // "4^true^<url>/UpdateArticleRating^12^0^<ip>^0".
            sbRating.Append(currentRate + "^" + isActive + "^" + this.ResolveUrl("~/WebServices/AjaxService.asmx") + "/UpdateArticleRating^" + this.ArticleId + "^" + this.SectionId.GetValueOrDefault() + "^" + currentIp + "^" + userId);
            sbRating.Append("\t</div>");
            sbRating.Append("</div>");

            this.divArticleRating.Controls.Add(new LiteralControl(sbRating.ToString()));
            UpdateDependentModules();
        }

        /// <summary>
        /// Returns true when any cookie entry matches. With a positive section, both the article
        /// and the section must match; otherwise only the article does. A null section compares as
        /// not greater than 0. For example, with cookie "12^3,15^0", article 12 matches with
        /// section 3 or with no section, but article 15 with section 3 does not.
        /// </summary>
        private bool IsAlreadyRated(int article, int? sectionId)
        {
            if (Request.Cookies[CookieArticleId] != null)
            {
                string[] rateCookieValue = Request.Cookies[CookieArticleId].Value.Split(',');
                foreach (string item in rateCookieValue)
                {
                    string[] cookieInfo = item.Split('^');
                    if (sectionId > 0)
                    {
                        if (cookieInfo[0] == article.ToString(CultureInfo.InvariantCulture) && cookieInfo[1] == sectionId.Value.ToString(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (cookieInfo[0] == article.ToString(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Gets the article rating HTML.
        /// </summary>
        /// <param name="rate">The rate.</param>
        /// <returns>Rating html.</returns>
        public static string GetArticleRatingHtml(int rate)
        {
            StringWriter renderedHtml = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(renderedHtml);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleRating");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The "star_" class carries the rate formatted with the current culture. The loop
            // writes five items, s_1 through s_5, each showing its number, followed by an empty
            // indicator item.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rating star_" + rate.ToString(CultureInfo.CurrentCulture));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            for (int i = 1; i < 6; i++)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "s_" + i.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.WriteEncodedText(i.ToString(CultureInfo.CurrentCulture));
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "indicator");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.RenderEndTag();

            // Closes the ul and then the outer div.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            return renderedHtml.ToString();
        }
    }
}
