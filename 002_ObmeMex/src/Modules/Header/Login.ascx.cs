/*
 * Drives the header sign-in area: a welcome note with a country flag, the sign-in/sign-out and
 * register links, a My Account link, and a script block that hands URLs and user state to
 * client-side VP.Login code. OnInit points the register link at the login/register page unless the
 * site's popup parameter is "True". OnLoad switches the links for signed-in users. OnPreRender
 * queues the script in SiteContext.PageScripts under the "Login" key if no entry with that key
 * exists yet.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    public class Login : ModuleBase
    {
        protected Literal ltlWelcome;
        protected HyperLink lnkMyAccount;
        protected HyperLink lnkLoginPopup;
        protected HyperLink lnkRegisterPopup;

        /// <summary>
        /// Created once per control instance and shared by OnInit and OnPreRender.
        /// </summary>
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            bool isLoginPopupActive = false;
            SiteParameter loginRegisterPopup = _siteService.GetSiteParameter(SiteId, VerticalPlatform.Core.Data.Entities.ParameterType.IsLoginRegisterPopupActive);
            if (loginRegisterPopup != null)
            {
                // true.ToString() is "True", so only that exact text turns the popup on; a missing
                // parameter leaves it off.
                isLoginPopupActive = loginRegisterPopup.ParameterValue == true.ToString();
            }

            if (!isLoginPopupActive)
            {
                lnkRegisterPopup.CssClass = "register-link-non-modal";

                string returnUrl = SiteContext.Current.Url;
                // On the LoginRegister page itself, the return target is the home page rather than
                // the form page.
                if (SiteContext.Current.CurrentPage.Name == "LoginRegister")
                {
                    returnUrl = UrlBuilder.GetHomePageUrl();
                }

                lnkRegisterPopup.NavigateUrl = UrlBuilder.GetLogingRegisterPageUrl(returnUrl, UserRegistrationPageFormsDisplay.Register);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            MelraDex.Web.User user = SiteContext.Current.CurrentUser;

            RenderWelcomeNote(user);

            // Partially authenticated users get the same signed-in links as fully authenticated
            // ones; " loggedIn" is appended to any class the form already has.
            if (user.Authenticated || user.PartiallyAuthenticated)
            {
                Page.Form.Attributes.Add("class", Page.Form.Attributes["class"] + " loggedIn");
                lnkRegisterPopup.Visible = false;
                lnkLoginPopup.Text = "Sign Out";
                lnkLoginPopup.ToolTip = "Sign Out";
                // The profile page id is looked up by name on each load.
                int userProfilePageId = ServiceFactory.CreateService<PageService>().GetPageIdForSiteByName(SiteContext.Current.Site.Id, "UserProfile");

                lnkMyAccount.NavigateUrl = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(ContentType.Page, userProfilePageId, SiteContext.Current.Site.Id);
            }
            else
            {
                lnkMyAccount.Visible = false;
            }
        }

        private void RenderWelcomeNote(MelraDex.Web.User currentUser)
        {
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "welcome");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // The welcome text and flag are written only when the user's country Id is
                // positive; otherwise the div stays empty.
                if (currentUser.Country.Id > 0)
                {
                    htmlWriter.Write(HttpUtility.HtmlEncode("Welcome " + currentUser.DisplayName));
                    // These attributes attach to the a opened next, and the later ones attach to
                    // the img opened inside it.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lnkFlag");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "countryFlag");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, currentUser.Country.Name);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "imgCountryFlag");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, currentUser.Country.Name);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, currentUser.Country.Name);
                    MediaService countryService = ServiceFactory.CreateService<MediaService>();
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, countryService.GetCountryFlagImage(currentUser.Country.IsoCode, SiteContext.Current.Site));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
                ltlWelcome.Text = stringWriter.ToString();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string pageScriptsKey = "Login";
            // Because of this check, only the first Login control to reach OnPreRender on a page
            // adds the script.
            if (!SiteContext.Current.PageScripts.ContainsKey(pageScriptsKey))
            {
                string siteUrl = Request.Url.Scheme + "://" + Request.Url.Authority + "/" + Request.ApplicationPath;

                string passwordResetPageUrl = Request.Url.Scheme + "://" + Request.Url.Authority + VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl("PasswordReset", null, SiteContext.Current.Site.Id);

                string currentPageUrl = SiteContext.Current.Url;
                if (SiteContext.Current.CurrentPage.Name == "LoginRegister")
                {
                    // On LoginRegister the post-login target is the "ru" query value, replaced by
                    // the site URL when IsLocalUrl rejects it.
                    string returnUrl = Request.QueryString["ru"];

                    if (!returnUrl.IsLocalUrl(SiteContext.Current.Site.Id))
                    {
                        returnUrl = siteUrl;
                    }

                    currentPageUrl = returnUrl;
                }
                else
                {
                    SiteParameter logIntoMyView = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, VerticalPlatform.Core.Data.Entities.ParameterType.SetLogIntoMyViewAsHomepageAfterLoginFlag);
                    // On other pages the user is sent to the home page after login when the site
                    // parameter equals "True" or the page is marked LogIntoView; otherwise the
                    // current URL is kept.
                    if ((logIntoMyView != null && !string.IsNullOrEmpty(logIntoMyView.ParameterValue) && logIntoMyView.ParameterValue == true.ToString()) || SiteContext.Current.CurrentPage.LogIntoView)
                    {
                        currentPageUrl = VerticalPlatform.Core.Web.UrlProvider.GenerateHomepageUrl();
                    }
                }

                var profilePageOption = new StringDictionary();
                profilePageOption.Add("upti", "profile");
                string userProfilePage = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl("UserProfile", null, SiteContext.Current.Site.Id);
                string userProfilePageFromCountryFlag = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl("UserProfile", profilePageOption, SiteContext.Current.Site.Id);

                var defaultAdminContactEmail = ConfigurationManager.AppSettings["AccountLockedContactEmail"];

                // URLs go through JavaScriptStringEncode because they sit inside single-quoted
                // script strings. CountryId is written unquoted as a number. IsLogged is the
                // quoted text 'true' or 'false' and reflects only full authentication.
                var script = "VP.Login.CurrentPageUrl = '" + HttpUtility.JavaScriptStringEncode(currentPageUrl) + "'; VP.Login.SiteUrl = '" + HttpUtility.JavaScriptStringEncode(siteUrl) + "';" +
                    "VP.Login.PasswordResetPageUrl = '" + HttpUtility.JavaScriptStringEncode(passwordResetPageUrl) + "';" +
                    "VP.Login.CountryId = " + SiteContext.Current.CurrentUser.Country.Id.ToString() + ";" +
                    "VP.Login.IsLogged = '" + SiteContext.Current.CurrentUser.Authenticated.ToString().ToLower(CultureInfo.InvariantCulture) + "';" +
                    "VP.Login.UserProfilePage = '" + HttpUtility.JavaScriptStringEncode(userProfilePage) + "';" +
                    "VP.Login.UserProfilePageFromCountryFlag = '" + HttpUtility.JavaScriptStringEncode(userProfilePageFromCountryFlag) + "';" +
                    "VP.Login.DefaultAdminContactEmail = '" + HttpUtility.JavaScriptStringEncode(defaultAdminContactEmail) + "';";

                SiteContext.Current.PageScripts.Add(pageScriptsKey, script);
            }
        }
    }
}
