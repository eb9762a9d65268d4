/*
 * Drives the article toolbar. On load it shows or hides the email, print, bookmark and share items
 * from the IsShow flags. It also fills hidden fields with the article id, an encoded
 * privacy-policy list item and the signed-in user's id and name, and adds the sharing widget
 * script to the page header. At pre-render, and only when sharing is shown, it loads the article
 * and appends a script that registers the title and summary with that widget and attaches its
 * buttons. ArticleId and the flags must be set before load, because both stages read them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    public partial class ArticleTools : ModuleBase
    {
        #region Services

        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to 0 if never set; it goes into hdnArticleId on load and is used for the
        /// article lookup at pre-render.
        /// </summary>
        public int ArticleId { get; set; }
        public int? CommentId { get; set; }
        public bool IsShowPrint { get; set; }
        public bool IsShowEmailToFriend { get; set; }
        public bool IsShowBookmark { get; set; }
        public bool IsShowShareThisPage { get; set; }

        #endregion Properties

        #region Functions

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            liEmailButton.Visible = IsShowEmailToFriend;
            liPrintButton.Visible = IsShowPrint;
            Bookmark.Visible = IsShowBookmark;
            ShareThisPage.Visible = IsShowShareThisPage;
            //Sets the value of the hidden field so that it is available on the client side.
            hdnArticleId.Value = ArticleId.ToString(CultureInfo.InvariantCulture);

            // The privacy link is written only when the site parameter exists and has a value;
            // otherwise nothing is written and hdnPrivacyPolicy gets an empty string.
            var privacyPolicyParam = _siteService.GetSiteParameter(SiteId, ParameterType.DefaultPrivacyPolicyUrl);
 
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            var writer = new HtmlTextWriter(stringWriter);
 
            if (privacyPolicyParam != null && !string.IsNullOrEmpty(privacyPolicyParam.ParameterValue))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "privacyPolicy");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, privacyPolicyParam.ParameterValue);
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Privacy Policy");
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Privacy Policy");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            // HTML-encoding stores the li markup in the hidden field as text rather than live
            // HTML.
            hdnPrivacyPolicy.Value = Server.HtmlEncode(stringWriter.ToString());

            //Add Social Plugins javascript.
            Page.Header.Controls.Add(new LiteralControl(
                "<script type=\"text/javascript\" src=\"//ws.sharethis.com/button/sharethis.js#publisher=YOUR_SHARETHIS_PUBLISHER_ID&amp;type=website&amp;button=false\"></script>"));

            // Holds "id|First Last" for a signed-in user, or an empty string otherwise; see
            // GetLogedInUserInformation.
            hdnUserInfo.Value = GetLogedInUserInformation();
        }

        /// <summary>
        /// Pre-render runs after load, so ArticleId and IsShowShareThisPage have their final values
        /// here.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //Add social plugins to the page after complete initialization.
            if (IsShowShareThisPage)
            {
                var articleDetail = _articleService.GetArticle(ArticleId);
                // JavaScriptStringEncode keeps quotes in the title and summary from ending the
                // single-quoted literals, and line breaks in the summary become spaces first. The
                // attach calls find elements by the ids ck_sharethis, ck_facebook, ck_digg and
                // ck_twitter, so those elements must exist in the markup.
                ShareThisPage.InnerHtml += "<script language=\"javascript\" type=\"text/javascript\">" +
                    "var shared_object = SHARETHIS.addEntry({"
                    + "title: '" + HttpUtility.JavaScriptStringEncode(articleDetail.Title) + "',"
                    + "summary: '" + HttpUtility.JavaScriptStringEncode(articleDetail.Summary.Replace("\n", " ").Replace("\r", " ")) + "',"
                    + "url: window.location,"
                    + "icon: 'http://path.to/icon'"
                    + "});"
                    + "shared_object.attachButton(document.getElementById(\"ck_sharethis\"));"
                    + "shared_object.attachChicklet(\"facebook\", document.getElementById(\"ck_facebook\"));"
                    + "shared_object.attachChicklet(\"digg\", document.getElementById(\"ck_digg\"));"
                    + "shared_object.attachChicklet(\"twitter\", document.getElementById(\"ck_twitter\"));" +
                    "</script>";
            }
        }

        /// <summary>
        /// For signed-in user 42 it returns "42|First Last". A null user or user id 0 gives an
        /// empty string. If the profile lookup returns null, the null-conditionals leave "42| ".
        /// </summary>
        private string GetLogedInUserInformation()
        {
            string userInfo = string.Empty;
            if (SiteContext.Current.CurrentUser != null && SiteContext.Current.CurrentUser.UserId > 0)
            {
                var userService = ServiceFactory.CreateService<UserService>();
                var userDetail = userService.GetUserProfile(SiteContext.Current.CurrentUser.UserId);
                userInfo = SiteContext.Current.CurrentUser.UserId + "|" + userDetail?.FirstName + " " + userDetail?.LastName;
            }
            return userInfo;
        }
        #endregion Functions
    }
}
