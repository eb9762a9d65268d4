/*
 * Serves script-callable web methods for the public site. Each method either builds an HTML
 * fragment as a string for the browser to insert, or reads and writes user, tag, rating,
 * subscription, email and product data through services obtained from ServiceFactory. Markup is
 * built in one of two ways: by string concatenation, or with an HtmlTextWriter over a StringWriter
 * whose text is returned once the tags are written. Login, registration and fixed URL password
 * methods return values encrypted by SecurityManager for the client to keep in a cookie. Matrix,
 * search-option and autocomplete methods gather product and category data, some of it from
 * Elasticsearch, and pass rendering to matrix controls or to private helpers further down. The
 * class has no fields, so each call reads per-request state from SiteContext.Current and
 * HttpContext.Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Configuration;
using System.Collections;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.Dto.Articles;
using VerticalPlatform.Core.Web.Dto.Navigation;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI.Articles;
using VerticalPlatform.Elastic.Core.Facets;
using VerticalPlatform.Elastic.Core.QueryBuilders;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;
using ObmeMex.Modules.Matrix;
using SearchHelper = VerticalPlatform.ElasticSearch.NEST.Helpers.SearchHelper;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
using ObmeMex.Controls;
using VerticalPlatform.Core.Logging;
using DataFormat = VerticalPlatform.Core.Services.XmlConverterDataFormat;
using System.Threading.Tasks;
using IndividualFacetEntity = VerticalPlatform.Core.Web.Facets.IndividualFacetEntity;

namespace ObmeMex.WebServices
{
    /// <summary>
    /// This is a Ajax web service to support the online assets module\pages
    /// </summary>
    [WebService(Namespace = "http://services.example/VerticalPlatform/Public/Services/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [global::System.Web.Script.Services.ScriptService]
    public class AjaxService : WebService
    {

        /// <summary>
        /// Writes one anchor element. The href is always set from link, while the id, title and
        /// class attributes are added only when their strings are non-empty, so null and "" both
        /// leave the attribute out. HtmlTextWriter holds attributes added with AddAttribute and
        /// attaches them to the next RenderBeginTag call, which is why every attribute is added
        /// before the tag is opened. GetDependentGroupOptions passes each option name as both title
        /// and label.
        /// </summary>
        private static void RenderAnchorTag(HtmlTextWriter textWriter, string id, string title, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);

            if (!string.IsNullOrEmpty(id))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }
            if (!string.IsNullOrEmpty(title))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // WriteEncodedText escapes characters such as < and & in the label, so an option name
            // shows as text and is never parsed as markup inside the anchor.
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }
       
        /// <summary>
        /// Generates and returns the markup for login.
        /// </summary>
        /// <returns>Returns the login markup</returns>
        [WebMethod]
        public string GetLoginHtml()
        {
            StringBuilder loginHtml = new StringBuilder();
            // The privacy link at the end depends on the ContentZonePrivacyPolicy parameter of the
            // current site. The parameter is read before any markup is built, and a missing
            // parameter or an empty value leaves the whole privacy block out.
            SiteParameter privacyPagePanel = ServiceFactory.CreateService<SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ContentZonePrivacyPolicy);
            // Builds the sign-in form and the forgot-password panel as one literal string. Ids
            // such as txtEmail, txtPassword, btnLogin, btnRegister and btnForgotPassword are fixed
            // names that client script has to find, so renaming one here means changing the script
            // that uses it. Attribute values use single quotes so they can sit inside C#
            // double-quoted literals.
            loginHtml.Append("<div class='loginModule'>");
            loginHtml.Append("\t<div class='login'>");
            loginHtml.Append("\t\t<div class='loginHeader'>");
            loginHtml.Append("\t\t\t<h4>Sign In</h4>");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div class='loginRow'>");
            loginHtml.Append("\t\t\t<span class='loginCol1'>Email Address:</span>");
            loginHtml.Append("\t\t\t<span class='loginCol2'>");
            loginHtml.Append("\t\t\t\t<input id='txtEmail' type='text' class='textbox' />");
            // Each rfv span starts hidden with display:none and holds a red asterisk, which is
            // only shown when something on the client changes its style.
            loginHtml.Append("\t\t\t\t<span id='rfvEmail' style='display:none; color: #FF0000;'>*</span>");
            loginHtml.Append("\t\t\t</span>");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div class='loginRow'>");
            loginHtml.Append("\t\t\t<span class='loginCol1'>Password:</span>");
            loginHtml.Append("\t\t\t<span class='loginCol2'>");
            loginHtml.Append("\t\t\t\t<input id='txtPassword' type='password' class='textbox' />");
            loginHtml.Append("\t\t\t\t<span id='rfvPassword' style='display:none; color: #FF0000;'>*</span>");
            loginHtml.Append("\t\t\t</span>");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div class='loginButtons'>");
            loginHtml.Append("\t\t\t<input id='btnLogin' type='button' value='Sign In' class='button login' causesvalidation='false' />");
            loginHtml.Append("\t\t\t<input id='btnCancelLogin' type='button' value='Cancel' class='button cancel' causesvalidation='false'/>");
            loginHtml.Append("\t\t</div>");
            // loginMessage is written empty; it is a placeholder for text set on the client,
            // styled with the errorMessage class.
            loginHtml.Append("\t\t<div id='loginMessage' class='errorMessage'></div>");
            loginHtml.Append("\t\t<div class='registerNew'>");
            loginHtml.Append("\t\t\t<span>");
            loginHtml.Append("\t\t\t\tDon't have an account?");
            loginHtml.Append("\t\t\t</span>");
            loginHtml.Append("\t\t\t<input id='btnRegister' type='button' value='Register' class='button register'causesvalidation='false' />");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t</div>");
            // The forgot-password panel is a sibling of the login div inside the same outer
            // loginModule div, so one response carries both forms.
            loginHtml.Append("\t<div class='forgotPassword'>");
            loginHtml.Append("\t\t<div class='close'>");
            loginHtml.Append("\t\t\t<input id='btnClose' class='closeButton' type='button' value='X';/>");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div class='forgotPasswordHeader'>Forgot your password?</div>");
            loginHtml.Append("\t\t<div class='forgotPasswordText'>Enter your Email Address to receive your Password.</div>");
            loginHtml.Append("\t\t<div class='forgotPasswordRow'>");
            loginHtml.Append("\t\t\t<span class='forgotPasswordCol1'>Email Address:</span>");
            loginHtml.Append("\t\t\t<span class='forgotPasswordCol2'>");
            loginHtml.Append("\t\t\t\t<input id='txtForgotPasswordEmail' type='text' class='textbox' />");
            loginHtml.Append("\t\t\t\t<span id='rfvForgotPasswordEmail' style='display:none; color: #FF0000;'>*</span>");
            loginHtml.Append("\t\t\t</span>");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div class='forgotPasswordButtons'>");
            loginHtml.Append("\t\t\t<input id='btnForgotPassword' type='button' value='Submit' class='button forgotPassword' causesvalidation='false' />");
            loginHtml.Append("\t\t</div>");
            loginHtml.Append("\t\t<div id='forgotPasswordMessage' class='errorMessage'></div>");
            loginHtml.Append("\t</div>");
            if (privacyPagePanel != null && !string.IsNullOrEmpty(privacyPagePanel.ParameterValue))
            {
                loginHtml.Append("<div class='privacyPolicy'>");
                // The parameter value becomes the href as it is, inside single quotes, and target
                // _blank opens the policy in a new window.
                loginHtml.Append("<a href='" + privacyPagePanel.ParameterValue + "' title='Privacy Policy' target='_blank'>");
                loginHtml.Append("Privacy Policy");
                loginHtml.Append("</a>");
                loginHtml.Append("</div>");
            }
            // Closes the outer loginModule div. It comes after the optional privacy block, so that
            // block stays inside the module.
            loginHtml.Append("</div>");
            return loginHtml.ToString();
        }

        /// <summary>
        /// Validation for login with the supplied email and password
        /// </summary>
        /// <param name="email">The user email</param>
        /// <param name="password">The user password</param>
        /// <param name="siteId">The id of the site</param>
        /// <returns>cookievalue of encrypted user information</returns>
        [WebMethod]
        public LoginResult Authenticate(string email, string password, int siteId)
        {
            // Returns a LoginResult whose CookieValue holds either the encrypted user string on
            // success or a lock status text on failure. Persistance and CookieExpirationPeriod are
            // filled only on success and keep their defaults otherwise.
            LoginResult loginResult = new LoginResult();
            UserService userSevice = ServiceFactory.CreateService<UserService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();

            // Three site parameters drive lockout: how many failed attempts are allowed, after how
            // many minutes the failure count resets, and the text to show once an account is
            // locked. Each one may be missing for a site.
            SiteParameter adminFailedLoginAttemptsAllowed = siteService.GetSiteParameter(siteId, ParameterType.AdminFailedLoginAttemptsAllowed);
            SiteParameter resetSiteLoginFailedCountAfterMinutes = siteService.GetSiteParameter(siteId, ParameterType.SiteLoginFailedCountResetAfterMinutes);
            SiteParameter siteLoginLockedMessage = siteService.GetSiteParameter(siteId, ParameterType.SiteLoginLockedMessage);

            // Both limits start at 0 and stay 0 when their parameter is missing. int.TryParse also
            // writes 0 when the value is not a number, so a value such as "five" acts the same as
            // an absent parameter when it reaches UpdateLastLoginAttempt.
            int failedPasswordAttemptsAllowed = 0;
            int resetPasswordFailureCountMinutes = 0;

            if (adminFailedLoginAttemptsAllowed != null)
            {
                int.TryParse(adminFailedLoginAttemptsAllowed.ParameterValue, out failedPasswordAttemptsAllowed);
            }

            if (resetSiteLoginFailedCountAfterMinutes != null)
            {
                int.TryParse(resetSiteLoginFailedCountAfterMinutes.ParameterValue, out resetPasswordFailureCountMinutes);
            }

            string encryptString = string.Empty;
            // The pattern comes from the UserLoginWithExistingPasswordRegex app setting. The
            // password must match it before any credential check takes place.
            string passwordRegex = ConfigurationManager.AppSettings["UserLoginWithExistingPasswordRegex"];
            // Lock state is read before authenticating, so a locked account is turned away without
            // its password being checked against the store.
            bool isUserLocked = userSevice.IsUserLocked(email, siteId);

            // Authentication runs only when the password matches the pattern and the account is
            // not locked. Otherwise encryptString stays empty and control goes to the failure
            // branch, which still records a failed attempt and so can lengthen an existing lock.
            if (userSevice.ValidatePasswordRegex(password, passwordRegex) && !isUserLocked)
            {
                encryptString = userSevice.Authenticate(email, password, siteId);
            }

            if (!string.IsNullOrEmpty(encryptString))
            {
                // The string returned by UserService.Authenticate is encrypted again by
                // SecurityManager before it goes to the client as the cookie value.
                loginResult.CookieValue = SecurityManager.Encrypt(encryptString);
                loginResult.Persistance = siteService.PersistLogin(siteId);
                loginResult.CookieExpirationPeriod = siteService.GetAuthenticationCookieExpirationPeriod(siteId);
                // A success is also reported to UpdateLastLoginAttempt with the same limits, so
                // the service sees successful as well as failed attempts for this email and site.
                userSevice.UpdateLastLoginAttempt(true, email, siteId, failedPasswordAttemptsAllowed, resetPasswordFailureCountMinutes);
            }
            else
            {
                // On failure the attempt is recorded with the allowed-attempt count and the reset
                // window read above, and the service returns whether the account is now locked.
                bool isLocked = userSevice.UpdateLastLoginAttempt(false, email, siteId, failedPasswordAttemptsAllowed,
                    resetPasswordFailureCountMinutes);
                // bool.ToString gives "True" or "False", so the text starts "Locked:True;" or
                // "Locked:False;". For example, a locked account whose site message is "Try again
                // later" gets "Locked:True;Try again later", while an unlocked failure gets only
                // "Locked:False;".
                string lockMessage = "Locked:" + isLocked.ToString() + ";";
                if (isLocked)
                {
                    // A missing parameter and an empty value both mean no message is appended,
                    // leaving just the "Locked:True;" prefix.
                    string lockLoginMessage = siteLoginLockedMessage == null
                        ? string.Empty
                        : siteLoginLockedMessage.ParameterValue;
                    if (!string.IsNullOrEmpty(lockLoginMessage))
                    {
                        lockMessage += lockLoginMessage;
                    }
                }
                // The lock text travels in the same CookieValue field that carries the encrypted
                // value on success, so the client tells the two cases apart by the content of the
                // string.
                loginResult.CookieValue = lockMessage;
            }
            return loginResult;
        }

        /// <summary>
        /// Gets the Register Html
        /// </summary>
        /// <param name="siteId">The id of the site</param>
        /// <returns>the html of register</returns>
        [WebMethod]
        public string GetRegisterUserHtml(int siteId)
        {
            // Returns the URL that UrlBuilder builds for the login and register page in its
            // RegisterModal form, with an empty redirect URL. No HTML is built here, whatever the
            // method name says.
            return UrlBuilder.GetLogingRegisterPageUrl(string.Empty, UserRegistrationPageFormsDisplay.RegisterModal);
        }

         /// <summary>
        /// Gets the Register Html
        /// </summary>
        /// <param name="redirectUrl">The url to redirect to</param>
        /// <returns>the html of register</returns>
        [WebMethod]
        public string GetRegisterUserHtmlRedirect(string redirectUrl)
        {
            // Gives the same URL as GetRegisterUserHtml but passes the caller's redirectUrl
            // through to UrlBuilder unchanged.
            return UrlBuilder.GetLogingRegisterPageUrl(redirectUrl, UserRegistrationPageFormsDisplay.RegisterModal);
        }
        /// <summary>
        /// Gets the Confirm unsubscribe Html window
        /// </summary>
        /// <returns>Returns the markup of the unsubscribe confirmation popup window</returns>
        [WebMethod]
        public string GetConfirmUnsubscribeHtml()
        {
            // Renders the confirmation dialog with an HtmlTextWriter writing into a StringWriter.
            // Attributes added with AddAttribute attach to the next RenderBeginTag, and each
            // RenderEndTag closes the most recently opened element, so the order of the calls
            // fixes the nesting.
            StringWriter stringwriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlTextwWriter = new HtmlTextWriter(stringwriter);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divConfirmUnsubscriptionDialog");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "confirmUnsubscriptionDialog");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            #region Close Popup
            // The popupClose div wraps a single submit-type input with the fixed id
            // CloseUnsubscriptionPopup and the caption Close.
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "popupClose");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "closeBtn button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "CloseUnsubscriptionPopup");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Close");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlTextwWriter.RenderEndTag();

            htmlTextwWriter.RenderEndTag();
            #endregion
            // The dialogHeader div stays open after its H2. The Message div and all three buttons
            // are written inside it, and it is closed by one of the final RenderEndTag calls.
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "dialogHeader");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlTextwWriter.Write("Confirm Unsubscribe");
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "Message");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.Write("Are you sure you want to unsubscribe from all email subscriptions?");
            htmlTextwWriter.RenderEndTag();

            // Three plain buttons of type button offer unsubscribe, keep and edit. They share the
            // class unsubscriptionButtons button and differ only in id and caption, so script
            // tells them apart by id.
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnUnsubscribe");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionButtons button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Yes, unsubscribe");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlTextwWriter.RenderEndTag();


            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnDontUnsubscribe");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionButtons button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "No, don't unsubscribe");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlTextwWriter.RenderEndTag();

            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnEditSubscription");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionButtons button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Edit my subscription");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);

            // The closing calls end, in order, the edit-subscription input, the dialogHeader div,
            // and the confirmUnsubscriptionDialog div.
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();
            // The StringWriter holds everything the HtmlTextWriter wrote, and that text is the
            // returned markup.
            return stringwriter.ToString();
        }

        /// <summary>
        /// Gets the search option name for using the search option Id
        /// </summary>
        /// <param name="searchOptionId">The search option Id to be identified</param>
        /// <returns>Returns the search option name as string</returns>
        [WebMethod]
        public string GetSearchOptionName(int searchOptionId)
        {
            // Returns the option's Name, or an empty string when SearchCategoryService finds no
            // option with that id.
            string searchOptionsName = string.Empty;
            SearchOption searchOption = ServiceFactory.CreateService<SearchCategoryService>().GetSearchOption(searchOptionId);
            if (searchOption != null)
            {
                searchOptionsName = searchOption.Name;
            }
            return searchOptionsName;
        }


        /// <summary>
        /// Populate the unsubscribe reason pop up.
        /// </summary>
        /// <returns>Returns the markup of the unsubscribe reason popup window</returns>
        [WebMethod]
        public string GetUnsubscribeReasonHtml()
        {
            // Builds the dialog shown after unsubscribing. It has a success header, a message,
            // five reason radio buttons, an error span, a feedback textarea and a submit button,
            // all inside the same two outer divs and close button that the confirmation dialog
            // uses.
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlTextwWriter = new HtmlTextWriter(stringWriter);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divConfirmUnsubscriptionDialog");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "confirmUnsubscriptionDialog");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            #region Close Popup
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "popupClose");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "closeBtn button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "CloseUnsubscriptionPopup");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Close");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlTextwWriter.RenderEndTag();

            htmlTextwWriter.RenderEndTag();
            #endregion

            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "dialogHeader");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlTextwWriter.Write("Unsubscribe Successful");
            htmlTextwWriter.RenderEndTag();
            // Unlike the confirmation dialog, the header div closes right after its H2, so the
            // message and reasons follow it as siblings and not as children.
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "Message");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.Write("You have been removed.");
            // WriteBeginTag writes "<br" without the closing bracket, and SelfClosingTagEnd adds "
            // />", so each line break comes out as a self-closing br element.
            htmlTextwWriter.WriteBeginTag("br");
            htmlTextwWriter.Write(HtmlTextWriter.SelfClosingTagEnd);
            htmlTextwWriter.Write("You will recieve one final email to confirm that we unsubscribed you.");
            htmlTextwWriter.WriteBeginTag("br");
            htmlTextwWriter.Write(HtmlTextWriter.SelfClosingTagEnd);
            htmlTextwWriter.Write("If you have a moment, Please let us know why you unsubscribed:");
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "feedbackDiv");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "feedbackList");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            // The five reasons are fixed captions. Each is also the radio button's value, so the
            // chosen caption text is what a reader of the selected input gets back.
            string[] reasonsList = new string[] { "I no longer want to receive these emails", "I never signed up for this mailing list", "The emails are inappropriate", "The emails are spam and should be reported", "Other (fill in reason below)" };
            // The bound 5 matches the length of reasonsList. Adding or removing a reason means
            // changing both, or the loop reads past the array or leaves reasons out.
            for (int i = 0; i < 5; i++)
            {
                // Ids are built from the index. For index 2 the radio id is "rb2" and its list
                // item id is "lirb2", using the invariant culture so the digits never depend on
                // the server locale.
                StringBuilder sb = new StringBuilder();
                sb.Append("rb");
                sb.Append(i.ToString(CultureInfo.InvariantCulture));
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "li" + sb.ToString());
                htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, sb.ToString());
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
                // All radios share the name feedback, so the browser lets only one of them be
                // selected at a time.
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Name, "feedback");
                // Only the first reason is checked by default, so some reason is always selected
                // even if the user picks nothing.
                if (i == 0)
                {
                    htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                }
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rbFeedback");
                htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, reasonsList[i]);
                // The caption is written between the input's open and close tags, not in a
                // separate label element.
                htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlTextwWriter.Write(reasonsList[i]);
                htmlTextwWriter.RenderEndTag();
                htmlTextwWriter.RenderEndTag();
            }
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();

            // This plain div wraps the vField span. Its AddAttribute calls come after
            // RenderBeginTag for the div, so the id vField and the class error apply to the span
            // and not to the div.
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "vField");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "error");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();

            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // As above, these attributes come after the wrapper div is opened, so they apply to
            // the textarea, giving it id and name feedbacktext.
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "feedbacktext");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Name, "feedbacktext");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "feedbackTextArea");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Textarea);
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();

            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The submit button has id btnSubmitSubscriptionReason. The last three closes end its
            // wrapper div and then the two outer dialog divs.
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnSubmitSubscriptionReason");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionButtons button");
            htmlTextwWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Submit");
            htmlTextwWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();
            htmlTextwWriter.RenderEndTag();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Register a user to the public site based on the selected buttons on the login page
        /// </summary>
        /// <param name="args">The user information to be set.</param>
        /// <returns>the encrypted login result to avoid login after registration</returns>
        [WebMethod]
        public LoginResult RegisterPublicUser(string args)
        {
            // Registers a user from a serialized token. On success it emails the new user and
            // returns an encrypted login value in the same shape as Authenticate, so the client
            // can sign in without a second call.
            EmailService emailService = ServiceFactory.CreateService<EmailService>();
            LoginResult loginResult = new LoginResult();
            UserService userSevice = ServiceFactory.CreateService<UserService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            // PublicUserRegistrationToken parses args into the site id, field values, profile,
            // login and field information that UserService.RegisterPublicUser takes.
            PublicUserRegistrationToken publicUserRegistrationToken = new PublicUserRegistrationToken(args);
            string encryptString = userSevice.RegisterPublicUser(publicUserRegistrationToken.SiteId, publicUserRegistrationToken.Fields, publicUserRegistrationToken.Profile, publicUserRegistrationToken.Login, publicUserRegistrationToken.FieldInformationCollection);
            // A result that starts with "-" counts as failure. No email is sent and the returned
            // LoginResult keeps its default values, so the caller reads failure from an empty
            // CookieValue.
            if (!encryptString.StartsWith("-", StringComparison.InvariantCulture))
            {
                // The email links to the full URL of the UserProfile page of the current site from
                // SiteContext, not of the site id carried in the token.
                string siteHomeUrl = UrlProvider.GenerateFullNavigateUrl("UserProfile", null, SiteContext.Current.Site.Id);
                // The password put in the welcome email is read back from the token after
                // registration has succeeded.
                string publicUserPassword = publicUserRegistrationToken.GetUserPassword();
                emailService.EmailRegisteredUser(publicUserRegistrationToken.Login, siteHomeUrl, publicUserPassword);
                // From here the steps match a successful Authenticate: encrypt the returned
                // string, then read persistence and cookie lifetime for the token's site.
                loginResult.CookieValue = SecurityManager.Encrypt(encryptString);
                loginResult.Persistance = siteService.PersistLogin(publicUserRegistrationToken.SiteId);
                loginResult.CookieExpirationPeriod = siteService.GetAuthenticationCookieExpirationPeriod(publicUserRegistrationToken.SiteId);
            }
            return loginResult;

        }

        /// <summary>
        /// Starts a password reset for email on siteId. It makes sure a login record exists, checks
        /// the reset URL, stores a new reset key with the current time, and emails a link that
        /// carries the key. Every path returns a readable message string and never a status code.
        /// </summary>
        [WebMethod]
        public string ResetPassword(string email, int siteId, string siteHomeUrl, string passwordResetUrl)
        {
            UserService userService = ServiceFactory.CreateService<UserService>();
            PublicUserLogin publicUserLogin = userService.GetPublicUserLogin(email, siteId);
            PublicUser publicUser = userService.GetPublicUser(siteId, email);
            // A public user who exists but has no login record gets one here, enabled and with a
            // random password, so the reset can go ahead. If neither record exists,
            // publicUserLogin stays null and the method reports that no account was found.
            if (publicUserLogin == null && publicUser != null)
            {
                publicUserLogin = new PublicUserLogin();
                publicUserLogin.SiteId = siteId;
                publicUserLogin.PublicUserId = publicUser.Id;
                publicUserLogin.Enabled = true;
                publicUserLogin.Email = publicUser.Email;
                publicUserLogin.Password = userService.GenerateRandomPassword();
                userService.SavePublicUserLogin(publicUserLogin);
            }
            if (publicUserLogin != null)
            {
                Uri resetUri;
                // The reset URL must parse as an absolute URI, and its host must equal the current
                // request's host, compared without regard to case. Otherwise the method returns
                // before any key is made or saved. A relative value such as a bare path fails
                // TryCreate with UriKind.Absolute.
                if (!Uri.TryCreate(passwordResetUrl, UriKind.Absolute, out resetUri) || !string.Equals(resetUri.Host, HttpContext.Current.Request.Url.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return "Invalid password reset URL.";
                }
                // The reset key comes from the same generator used for random passwords. It is
                // stored with DateTime.Now, the server's local time, as its timestamp.
                string passwordResetKey = userService.GenerateRandomPassword();
                publicUserLogin.PasswordResetKey = passwordResetKey;
                publicUserLogin.PasswordResetTimestamp = DateTime.Now;
                // Saving comes before emailing, so the stored login record already holds the key
                // that the emailed link carries.
                userService.SavePublicUserLogin(publicUserLogin);
                EmailService emailService = ServiceFactory.CreateService<EmailService>();
                // The key is added as the pwrk query parameter after a literal "?", so the given
                // URL needs to have no query string of its own. For a URL ending in /reset and a
                // key K, the link ends in /reset?pwrk=K.
                passwordResetUrl = passwordResetUrl + "?" + "pwrk" + "=" + publicUserLogin.PasswordResetKey;
                emailService.EmailResetPassword(publicUserLogin, siteHomeUrl, passwordResetUrl);
                return "Your password reset details sent to " + email + ".";
            }
            else
                return "No account found with that email.";
        }

        /// <summary>
        /// Check whether the User exists with the given email address.
        /// </summary>
        /// <param name="email">The email ID of the user.</param>
        /// <param name="siteId">The Site Id</param>
        /// <returns>Returns true if the user exists else return false</returns>
        [WebMethod]
        public bool IsUserExist(string email, int siteId)
        {
            // Only the login record is checked, so a public user with no login record counts as
            // not existing here, even though ResetPassword would create a login for that user.
            UserService userService = ServiceFactory.CreateService<UserService>();
            PublicUserLogin publicUserLogin = userService.GetPublicUserLogin(email, siteId);

            if (publicUserLogin != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check whether the public user nickname exists.
        /// </summary>
        /// <param name="nickname">The nickname.</param>
        /// <param name="publicUserId">The Public User Id</param>
        /// <returns>Returns true if the public user nickname exists else return false</returns>
        [WebMethod]
        public bool IsNicknameExist(string nickname, int publicUserId)
        {
            // Returns true when the trimmed nickname is already taken by someone else. If the user
            // already has a nickname, a match counts only when it is a different record, so
            // re-entering one's own nickname gives false. If the user has none, any match gives
            // true.
            UserService userService = ServiceFactory.CreateService<UserService>();
            bool value = false;

            // Only the lookup value is trimmed. The nickname argument must not be null, or Trim
            // throws before any lookup.
            PublicUserNickname searchNickName = userService.GetPublicUserNickname(nickname.Trim());
            PublicUserNickname publicUserNickname = userService.GetPublicUserNicknameByPublicUserId(publicUserId);
            // Check for the the Nick name exists if the user have it already.
            if (publicUserNickname != null)
            {
                if (null != searchNickName && searchNickName.Id != publicUserNickname.Id)
                {
                    value = true;
                }
            }
            else if (null != searchNickName)
            {
                value = true;
            }

            return value;
        }

        /// <summary>
        /// Updates the like\dislike count of an article
        /// </summary>
        /// <param name="rating">Ratings of the article</param>
        /// <param name="articleId">Article Id of the article</param>
        /// <param name="articleSectionId">Articles section Id</param>
        /// <param name="ip">IP Address</param>
        /// <param name="userId">User Id</param>
        /// <returns>the rating count of the article</returns>
        [WebMethod]
        public string UpdateArticleRating(string rating, string articleId, string articleSectionId, string ip, string userId)
        {
            // Stores one rating built from string inputs and returns the article's rating total as
            // text. Each numeric argument goes through int.Parse with the invariant culture, which
            // throws FormatException on non-numeric text, so bad input ends the call before
            // anything is saved.
            ArticleService service = ServiceFactory.CreateService<ArticleService>();
            ArticleRating articleRating = new ArticleRating();

            // The user is recorded only for a positive id. Blank text or "0" leaves UserId unset,
            // so an anonymous rating is saved with just the IP address.
            if (!string.IsNullOrEmpty(userId.Trim()) && int.Parse(userId, CultureInfo.InvariantCulture) > 0)
            {
                articleRating.UserId = int.Parse(userId, CultureInfo.InvariantCulture);
            }

            articleRating.ArticleId = int.Parse(articleId, CultureInfo.InvariantCulture);

            int sectionId = int.Parse(articleSectionId, CultureInfo.InvariantCulture);
            // A section id of 0 means the rating applies to the whole article and is stored with a
            // null section. Any other value ties the rating to that section.
            if (sectionId == 0)
            {
                articleRating.ArticleSectionId = null;
            }
            else
            {
                articleRating.ArticleSectionId = int.Parse(articleSectionId, CultureInfo.InvariantCulture);
            }
            articleRating.Rating = int.Parse(rating, CultureInfo.InvariantCulture);
            articleRating.IP = ip;
            articleRating.Enabled = true;
            // The rating is added before the total is read, so the returned count already includes
            // this vote.
            service.AddArticleRating(articleRating);

            int retVal = 0;
            // The read uses the same 0-means-null rule as the write, so the total covers the same
            // scope that was just rated.
            if (sectionId == 0)
            {
                retVal = service.GetArticleRating(int.Parse(articleId, CultureInfo.InvariantCulture), null);
            }
            else
            {
                retVal = service.GetArticleRating(int.Parse(articleId, CultureInfo.InvariantCulture), int.Parse(articleSectionId, CultureInfo.InvariantCulture));
            }

            // ToString without a culture is used here. For an int this can only change how a minus
            // sign is written.
            return retVal.ToString();
        }

        /// <summary>
        /// Gets the tags using Content Type and Content ID.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <param name="contentId">The content ID.</param>
        /// <returns>Returns a comma separated string of Tags</returns>
        [WebMethod]
        public string GetTags(string contentType, string contentId)
        {
            // contentType is the numeric value of the ContentType enum given as text and cast
            // after parsing. Both arguments throw in int.Parse on non-numeric input.
            TagCollection tags = ServiceFactory.CreateService<TagService>().GetTags((ContentType)int.Parse(contentType, CultureInfo.InvariantCulture), int.Parse(contentId, CultureInfo.InvariantCulture));
            StringBuilder tagsStr = new StringBuilder();

            if (tags != null)
            {
                // Only enabled tags are written. A comma follows a written tag unless it sits at
                // the last index of the whole collection, so enabled tags A, B and C give "A,B,C".
                for (int i = 0; i < tags.Count; i++)
                {
                    if (tags[i].Enabled)
                    {
                        tagsStr.Append(tags[i].TagName);
                        if (i < tags.Count - 1)
                        {
                            tagsStr.Append(",");
                        }
                    }
                }
            }

            // An empty string comes back when the service returns null or the collection holds no
            // enabled tags.
            return tagsStr.ToString();
        }

        /// <summary>
        /// Adds the tag.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <param name="contentId">The content ID.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="userId">The user ID.</param>
        /// <param name="siteId">The site ID.</param>
        /// <returns>The Id of the tag</returns>
        [WebMethod]
        public string AddTag(string contentType, string contentId, string tagName, string userId, int siteId)
        {
            // Adds a tag from a public user to one piece of content, unless a tag with the same
            // name already exists on it for the site. Returns the new tag's id as
            // invariant-culture text.
            TagService service = ServiceFactory.CreateService<TagService>();
            ContentType contType = (ContentType)int.Parse(contentType, CultureInfo.InvariantCulture);
            int contID = int.Parse(contentId, CultureInfo.InvariantCulture);

            // The lookup uses the site, content type, content id and tag name together. A found
            // tag skips creation and goes straight to the else branch.
            Tag tag = service.GetTag(siteId, contType, contID, tagName);
            if (tag == null)
            {
                // Content with no ContentTag record yet gets a new, enabled one for this site. An
                // existing record is reused, so the new tag joins the content's other tags.
                ContentTag contentTag = service.GetContentTag(contType, contID);
                if (contentTag == null)
                {
                    contentTag = new ContentTag();
                    contentTag.ContentType = contType;
                    contentTag.ContentId = contID;
                    contentTag.SiteId = siteId;
                    contentTag.Enabled = true;
                }

                tag = new Tag();
                tag.TagName = tagName;
                tag.IsPublicUser = true;
                // userId goes through int.Parse, so a non-numeric value throws before anything is
                // saved.
                tag.UserId = int.Parse(userId, CultureInfo.InvariantCulture);
                tag.Enabled = true;

                // The content record and the one new tag are saved together through a single
                // TagInformation in one AddTagInformation call.
                TagInformation tagInfo = new TagInformation();
                tagInfo.Content = contentTag;
                tagInfo.Tags.Add(tag);

                service.AddTagInformation(tagInfo);

                // The id is read after AddTagInformation returns, so it holds whatever value the
                // save left on the tag object.
                return tag.Id.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // An existing tag gives the fixed string "01" in place of an id, so the caller can
                // tell the two outcomes apart by this literal.
                return "01";
            }
        }

        /// <summary>
        /// Sends the email to friend.
        /// </summary>
        /// <param name="fromEmail">From email.</param>
        /// <param name="toEmails">To emails.</param>
        /// <param name="message">The message.</param>
        /// <param name="name">The name.</param>
        /// <param name="articleId">The article ID.</param>
        /// <param name="commentId">The comment ID.</param>
        /// <param name="siteId">The site ID.</param>
        /// <param name="url">The URL.</param>
        [WebMethod]
        public void SendEmailToFriend(string fromEmail, string toEmails, string message, string name, string articleId, string commentId, string siteId, string url)
        {
            // Turns the plain-text message into HTML. It is split on carriage returns and line
            // feeds with empty pieces dropped, each line is HTML-encoded, and the lines are joined
            // with <br />. For "Hi\r\n\r\nSee this" the pieces are "Hi" and "See this", giving
            // "Hi<br />See this", so blank lines disappear.
            char[] splitter = { '\r', '\n' };
            string content = message;
            string[] msg = content.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            content = string.Empty;
            foreach (string str in msg)
            {
                // The separator is added only once content is non-empty, so the text never starts
                // with <br />. Encoded lines are never empty because empty pieces were removed.
                if (!string.IsNullOrEmpty(content)) { content += "<br />"; }
                content += Server.HtmlEncode(str);
            }

            ArticleService service = ServiceFactory.CreateService<ArticleService>();
            // ArticleService receives the article, comment and site ids as strings, together with
            // the EmailToFriendMessage app setting and the page URL.
            service.SendEmailToFriend(fromEmail, toEmails, content, name, articleId, commentId, siteId, ConfigurationManager.AppSettings["EmailToFriendMessage"], url);
        }

        /// <summary>
        /// Sends the product to friend via email.
        /// </summary>
        /// <param name="fromEmail">From email.</param>
        /// <param name="toEmails">To emails.</param>
        /// <param name="message">The message.</param>
        /// <param name="name">The name.</param>
        /// <param name="productId">The product ID.</param>
        /// <param name="siteId">The site ID.</param>
        /// <param name="url">The URL.</param>
        [WebMethod]
        public void SendProductToFriendViaEmail(string fromEmail, string toEmails, string message, string name, string productId, string siteId, string url)
        {
            // Uses the same line-to-<br /> conversion as SendEmailToFriend, then sends through
            // EmailService with the content type fixed to Product and the product id passed as
            // text.
            char[] splitter = { '\r', '\n' };
            string content = message;
            string[] msg = content.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            content = string.Empty;
            foreach (string str in msg)
            {
                if (!string.IsNullOrEmpty(content)) { content += "<br />"; }
                content += Server.HtmlEncode(str);
            }

            EmailService emailService = ServiceFactory.CreateService<EmailService>();
            emailService.SendEmailToFriend(fromEmail, toEmails, content, name, ContentType.Product, productId, siteId, ConfigurationManager.AppSettings["EmailToFriendMessage"], url);
        }

        /// <summary>
        /// Sends the content to friend via email.
        /// </summary>
        /// <param name="fromEmail">From email.</param>
        /// <param name="toEmails">To emails.</param>
        /// <param name="message">The message.</param>
        /// <param name="name">The name.</param>
        /// <param name="contentId">The content ID.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="siteId">The site ID.</param>
        /// <param name="url">The URL.</param>
        [WebMethod]
        public void SendContentToFriendViaEmail(string fromEmail, string toEmails, string message, string name, string contentId, string contentType, string siteId, string url)
        {
            // Uses the same line-to-<br /> conversion as the other send-to-friend methods, then
            // sends through EmailService for the given content type.
            char[] splitter = { '\r', '\n' };
            string content = message;
            string[] msg = content.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            content = string.Empty;
            foreach (string str in msg)
            {
                if (!string.IsNullOrEmpty(content)) { content += "<br />"; }
                content += Server.HtmlEncode(str);
            }

            // contentType is parsed leniently. Text that is not an integer leaves
            // ContentType.Unknown in place and does not throw, unlike GetTags and AddTag.
            ContentType contType = ContentType.Unknown;
            int contentTypeInt = 0;
            if (int.TryParse(contentType, out contentTypeInt))
            {
                contType = (ContentType)contentTypeInt;
            }

            EmailService emailService = ServiceFactory.CreateService<EmailService>();
            emailService.SendEmailToFriend(fromEmail, toEmails, content, name, contType, contentId, siteId, ConfigurationManager.AppSettings["EmailToFriendMessage"], url);
        }

        /// <summary>
        /// Gets the HTML for the printer friendly article
        /// </summary>
        /// <param name="articleId">The article Id</param>
        /// <param name="siteId">The id of the site</param>
        /// <param name="pageId">the id of the page</param>
        /// <returns>The HTML for the printer friendly article</returns>
        [WebMethod]
        public string[] GetPrinterFriendlyArticleHtml(int articleId, int siteId, int pageId)
        {
            // Returns two strings. Index 0 holds the article body rendered for print, and index 1
            // holds a stylesheet link tag for the site's print CSS, so the caller can place each
            // one where it belongs.
            PageService service = ServiceFactory.CreateService<PageService>();
            string[] printerFriendlyArticleHtmlArray = new string[2];

            // A missing page leaves the name and title empty. They are still passed on to the
            // section and resource renderers.
            VerticalPlatform.Core.Data.Entities.Page page = service.GetPage(pageId);
            string pageName = string.Empty;
            string pageTitle = string.Empty;
            if (page != null)
            {
                pageName = page.Name;
                pageTitle = page.Title;
            }

            StringBuilder htmlBuilder = new StringBuilder();
            htmlBuilder.Append(GeneratePrinterFriendlyArticleHtml(articleId, siteId, pageName, pageTitle));
            printerFriendlyArticleHtmlArray[0] = htmlBuilder.ToString();

            string printCssPath = GetArticlePrintCssPath(siteId);
            // The link tag uses the absolute URL from GetArticlePrintCssPath, so it resolves no
            // matter where the caller inserts it.
            printerFriendlyArticleHtmlArray[1] = "<link href=\"" + printCssPath + "\" type=\"text/css\" rel=\"stylesheet\" />";

            return printerFriendlyArticleHtmlArray;
        }

        /// <summary>
        /// Gets the path for the article print CSS
        /// </summary>
        /// <param name="siteId">The site Id</param>
        /// <returns>The path of the article print CSS</returns>
        private static string GetArticlePrintCssPath(int siteId)
        {
            // Builds an absolute URL from the current request: scheme, "://", authority (host and
            // any port), application path, a slash when the application path is not "/", then
            // Media/{siteId}/Styles/g.Print.css. For site 7 under application path /shop the URL
            // ends in /shop/Media/7/Styles/g.Print.css; at the root it ends in
            // /Media/7/Styles/g.Print.css.
            HttpRequest request = HttpContext.Current.Request;
            StringBuilder stylesPath = new StringBuilder();
            stylesPath.Append(request.Url.Scheme);
            stylesPath.Append("://");
            stylesPath.Append(request.Url.Authority);
            stylesPath.Append(request.ApplicationPath);
            // The root application path is "/" and already ends in a slash, so adding another
            // there would give a double slash.
            if (request.ApplicationPath != "/")
            {
                stylesPath.Append("/");
            }

            stylesPath.Append("Media/" + siteId.ToString() + "/Styles/g.Print.css");
            return stylesPath.ToString();


        }

        /// <summary>
        /// Gets the email address of the user
        /// </summary>
        /// <param name="userId">The user Id to get the email id</param>
        /// <returns>The email address of the user</returns>
        [WebMethod]
        public string GetUserEmail(string userId)
        {
            // Only the signed-in user's own email is returned. A parsed id that differs from
            // SecurityManager's current UserId gives an empty string without any lookup.
            // Non-numeric text throws in int.Parse.
            int validUserId = int.Parse(userId, CultureInfo.InvariantCulture);
            if (validUserId != new SecurityManager().UserId)
            {
                return string.Empty;
            }
            PublicUser user = ServiceFactory.CreateService<UserService>().GetPublicUser(validUserId);
            // An empty string also comes back when no public user has that id.
            return user != null ? user.Email : string.Empty;
        }

        /// <summary>
        /// Gets the new thumb image path for the matrix row when toggle button is clicked on public site
        /// </summary>
        /// <param name="productId">The product Id to get the new thumb image path</param>
        /// <param name="imageExtension">The image extension to append with the image path</param>
        /// <param name="categoryId">The category Id to validate the manufacturer logo</param>
        /// <returns>The new thumb image path for the matrix row</returns>
        [WebMethod]
        public string GetMatrixRowImagePath(string productId, string imageExtension, string categoryId)
        {
            // The extension defaults to ".jpg" unless the caller passes one. Ids that fail to
            // parse become 0 and are looked up as 0.
            string extension = ".jpg";
            int validProductId = 0;
            int.TryParse(productId, out validProductId);
            int validCategoryId = 0;
            int.TryParse(categoryId, out validCategoryId);

            string imageSource = string.Empty;
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            Product product = productService.GetProduct(validProductId);
            if (!string.IsNullOrEmpty(imageExtension))
            {
                extension = imageExtension;
            }

            // An empty string is returned unless the product, its site and its manufacturer are
            // all found.
            if (product != null)
            {
                Site site = siteService.GetSite(product.SiteId);
                Vendor manufacturer = productService.GetManufacturer(product.Id);
                if (site != null && manufacturer != null)
                {
                    MediaService mediaService = ServiceFactory.CreateService<MediaService>();
                    // When IsMatrixRowImageDisplayed allows an image, the source is the product
                    // image if there is one, else the manufacturer image, else the site's
                    // matrixdefault image. When it does not allow one, the default image is used
                    // directly.
                    if (IsMatrixRowImageDisplayed(site.Id, validCategoryId, product, manufacturer))
                    {
                        if (product.HasImage)
                        {
                            // The source is the media path for the content type, then the id, then
                            // the extension. Product 42 with ".png" gives the product media path
                            // followed by "42.png".
                            imageSource = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", mediaService.GetContentTypeMediaPath(site, ContentType.Product), product.Id, extension);
                        }
                        else if (manufacturer != null && manufacturer.HasImage)
                        {
                            imageSource = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", mediaService.GetContentTypeMediaPath(site, ContentType.Vendor), manufacturer.Id, extension);
                        }
                        else
                        {
                            // The default image URL is built from the request: scheme, authority
                            // and application path, then /Media/{product's site
                            // id}/Images/matrixdefault plus the extension.
                            imageSource = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}/Media/{3}/Images/{4}{5}", HttpContext.Current.Request.Url.Scheme, HttpContext.Current.Request.Url.Authority, HttpContext.Current.Request.ApplicationPath, product.SiteId, "matrixdefault", extension);
                        }
                    }
                    else
                    {
                        imageSource = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}/Media/{3}/Images/{4}{5}", HttpContext.Current.Request.Url.Scheme, HttpContext.Current.Request.Url.Authority, HttpContext.Current.Request.ApplicationPath, product.SiteId, "matrixdefault", extension);
                    }
                }
            }

            return imageSource;
        }

        /// <summary>
        /// Determines whether the Matrix Row logo image has to be displayed or not
        /// </summary>
        /// <param name="siteId">The site Id</param>
        /// <param name="categoryId">The category Id</param>
        /// <param name="product">The product</param>
        /// <param name="manufacturer">The manufacturer</param>
        /// <returns>True indicated the image has to be displayed, false otherwise</returns>
        private static bool IsMatrixRowImageDisplayed(int siteId, int categoryId, Product product, Vendor manufacturer)
        {
            // Decides from a category setting, a site setting and product ranks. The category's
            // ShowManufacturerLogo parameter comes first when present: UseSiteSetting defers to
            // the site parameter, Hide turns logos off, and any other value keeps them on without
            // asking the site. With no category parameter, the site parameter decides, and only
            // its Hide value turns logos off.
            bool showImage = false;
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();

            bool showManufacturerLogo = true;
            bool hideProductWithoutLogo = false;
            CategoryParameter showManufacturerLogoCategoryParameter = categoryService.GetCategoryParameter(categoryId, ParameterType.ShowManufacturerLogo);
            // Stays null unless the site setting has to be consulted, and the check below uses
            // that null to decide whether to apply the site value.
            SiteParameter showManufacturerLogoSiteParameter = null;
            if (showManufacturerLogoCategoryParameter != null)
            {
                if (showManufacturerLogoCategoryParameter.ParameterValue == ((int)ShowManufacturerLogoParameter.UseSiteSetting).ToString(CultureInfo.InvariantCulture))
                {
                    showManufacturerLogoSiteParameter = siteService.GetSiteParameter(siteId, ParameterType.ShowManufacturerLogo);
                }
                else if (showManufacturerLogoCategoryParameter.ParameterValue == ((int)ShowManufacturerLogoParameter.Hide).ToString(CultureInfo.InvariantCulture))
                {
                    showManufacturerLogo = false;
                }
            }
            else
            {
                showManufacturerLogoSiteParameter = siteService.GetSiteParameter(siteId, ParameterType.ShowManufacturerLogo);
            }
            if (showManufacturerLogoSiteParameter != null)
            {
                // Formatting with CurrentCulture gives the same digits as the invariant form for a
                // non-negative enum value, so this compares in the same way as the category checks
                // above.
                if (showManufacturerLogoSiteParameter.ParameterValue == ((int)ShowManufacturerLogoParameter.Hide).ToString(CultureInfo.CurrentCulture))
                {
                    showManufacturerLogo = false;
                }
            }

            // The variable is reused for a second parameter, ShowOnlyCustomLogo. Its value must be
            // exactly the text "True", with that case, to restrict images.
            showManufacturerLogoSiteParameter = siteService.GetSiteParameter(siteId, ParameterType.ShowOnlyCustomLogo);
            if (showManufacturerLogoSiteParameter != null && showManufacturerLogoSiteParameter.ParameterValue == "True")
            {
                hideProductWithoutLogo = true;
            }

            // Logos off means no image. Logos on without the restriction means an image. With the
            // restriction, only a product ranked Advertiser or CustomLogo, or a manufacturer
            // ranked Advertiser, gets one. For example, with no Hide setting anywhere,
            // ShowOnlyCustomLogo "True" and product rank Advertiser, the result is true.
            if (showManufacturerLogo)
            {
                if (hideProductWithoutLogo)
                {
                    if (product.Rank == (int)UserType.Advertiser || product.Rank == (int)UserType.CustomLogo || manufacturer.Rank == (int)UserType.Advertiser)
                    {
                        showImage = true;
                    }
                }
                else
                {
                    showImage = true;
                }
            }

            return showImage;
        }

        /// <summary>
        /// Gets the name of the product
        /// </summary>
        /// <param name="productId">The product Id</param>
        /// <returns>The name of the product</returns>
        [WebMethod]
        public string GetProductName(string productId)
        {
            // Returns an empty string when the id is not an integer or no product has it. This
            // method uses TryParse, so bad input never throws here.
            int validProductId = 0;
            string productName = string.Empty;
            if (int.TryParse(productId, out validProductId))
            {
                Product product = ServiceFactory.CreateService<ProductService>().GetProduct(validProductId);
                if (product != null)
                {
                    productName = product.Name;
                }
            }

            return productName;
        }

        /// <summary>
        /// Gets the HTML for all of the specials added to My Show Specials 
        /// </summary>
        /// <param name="specialsIdList">The name\Id of the specails</param>
        /// <param name="exhibitionId">The Id of the exhibit</param>
        /// <returns>The HTML for all of the specials added to My Show Specials</returns>
        [WebMethod]
        public string GetMySpecialsHtml(string specialsIdList, int exhibitionId)
        {
            // Renders the My Show Specials popup from a pipe-separated list of special ids, such
            // as "12|15" for specials 12 and 15. With an empty list, the popup keeps its header
            // and close button but leaves out the print link, email form and items, and shows a
            // message instead.
            ExhibitionService exhibitionService = ServiceFactory.CreateService<ExhibitionService>();
            MediaService mediaService = ServiceFactory.CreateService<MediaService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            bool isNoSpecialSelected = false;
            if (string.IsNullOrEmpty(specialsIdList))
            {
                isNoSpecialSelected = true;
            }
            // The list is split on '|'. Each piece is later parsed with int.Parse, so an empty
            // piece from a doubled or trailing pipe throws once the list is non-empty.
            string[] specialsIds = specialsIdList.Split("|".ToCharArray());
            // The exhibition provides the default email subject (its Title) and the site used for
            // the privacy link. It is only read inside the branches for a non-empty list.
            Exhibition exhibit = exhibitionService.GetExhibition(exhibitionId);
            StringWriter stringWiter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divPrintSpecials");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "MyShowSpecial");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divMyShowSpecial");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            #region Close
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "popupClose");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "closeBtn button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnClose");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Close");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            #endregion
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "headerMyshow");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("My Show Specials");
            htmlWriter.RenderEndTag();

            if (!isNoSpecialSelected)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Print my specials list");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "printBtn button floatRt");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lnkPrintMySpecials");
                // The print link has no href. It works through an onclick call into
                // VP.ExhibitionShowSpecials on the page.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.ExhibitionShowSpecials.Print();");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write("Print my specials list");
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnEmailToFriend");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Want to email this list to a friend?");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
            }
            // Closes the headerMyshow div, which holds the H2 and, when specials exist, the print
            // link and email button.
            htmlWriter.RenderEndTag();

            if (!isNoSpecialSelected)
            {
                // The email form has From and To inputs, a Subject input prefilled with the
                // exhibition title, a Send button, an optional privacy link and an empty error
                // label. It is written only when specials are listed.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "EmailInfo");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divEmailInfo");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "FromAddress");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divFromAddress");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lblFromEmailAddress");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                htmlWriter.Write("From :");
                htmlWriter.RenderEndTag();
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "txtFromEmailAddress");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ToAddress");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divToAddress");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lblToEmailAddress");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                htmlWriter.Write("To :");
                htmlWriter.RenderEndTag();
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "txtToEmailAddress");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "Subject");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divSubject");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lblSubject");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                htmlWriter.Write("Subject :");
                htmlWriter.RenderEndTag();
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "txtSubject");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, exhibit.Title);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "Send");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "divSend");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnSend");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Send");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                // The privacy link uses the exhibition's site parameter, not the current site's.
                SiteParameter privacyPagePanel = siteService.GetSiteParameter(exhibit.SiteId, ParameterType.ContentZonePrivacyPolicy);
                if (privacyPagePanel != null && !string.IsNullOrEmpty(privacyPagePanel.ParameterValue))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "privacyPolicy");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, privacyPagePanel.ParameterValue);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Privacy Policy");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write("Privacy Policy");
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lblErrorMessage");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }

            // The braces below only mark a visual block. The myshowList div and the ul inside it
            // hold one li for each enabled special.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "myshowList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            {
                ProductService productService = ServiceFactory.CreateService<ProductService>();
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                if (!isNoSpecialSelected)
                {
                    foreach (string specialId in specialsIds)
                    {
                        // Specials that are missing or disabled are skipped without notice, so the
                        // rendered list can be shorter than the id list.
                        ExhibitionVendorSpecial vendorSpecial = exhibitionService.GetExhibitionVendorSpecialById(int.Parse(specialId, CultureInfo.InvariantCulture));
                        if (vendorSpecial != null && vendorSpecial.Enabled)
                        {
                            ExhibitionVendor exhibitor = exhibitionService.GetExhibitionVendorById(vendorSpecial.ExhibitionVendorId);

                            string vendorSpecialImageSource = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.ExhibitionVendorSpecial, vendorSpecial.ImageName);
                            // Each li's id is "li" followed by the special id, the same number
                            // that the Remove link passes to RemoveSpecial further down.
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "li" + vendorSpecial.Id.ToString());
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                            // A hidden webAnalytics div holds "exhibitionId^booth^vendorId^name",
                            // with the vendor name passed through
                            // WebAnalytics.FormatWebAnalyticsVariable. For exhibition 3, booth 210
                            // and vendor 88 the text starts "3^210^88^".
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none;");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "webAnalytics");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                            Vendor vendor = productService.GetVendor(exhibitor.VendorId);
                            htmlWriter.Write(string.Format(CultureInfo.CurrentCulture, "{0}^{1}^{2}^{3}", exhibitor.ExhibitionId.ToString(CultureInfo.CurrentCulture), exhibitor.Booth, vendor.Id, WebAnalytics.FormatWebAnalyticsVariable(vendor.Name)));
                            htmlWriter.RenderEndTag();
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "myshowListThumbnail");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            {
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorSpecial.Description);
                                // The thumbnail anchor has a title but no href. The img inside it
                                // repeats the description as its title and alt text.
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, vendorSpecialImageSource);
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorSpecial.Description);
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, vendorSpecial.Description);
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                                htmlWriter.RenderEndTag();
                                htmlWriter.RenderEndTag();

                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "booth");
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                                htmlWriter.Write("Booth #" + exhibitor.Booth);
                                htmlWriter.RenderEndTag();
                            }
                            htmlWriter.RenderEndTag();

                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "myshowListTitle");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            {
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
                                htmlWriter.Write(vendorSpecial.Title);
                                htmlWriter.RenderEndTag();
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorSpecial.Description);
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                                htmlWriter.Write(vendorSpecial.Description);
                                htmlWriter.RenderEndTag();

                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "removeBtn button");
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Remove");
                                // The Remove link calls VP.ExhibitionShowSpecials.RemoveSpecial
                                // with the numeric special id, for example RemoveSpecial(15);.
                                string clickStatement = "VP.ExhibitionShowSpecials.RemoveSpecial(" + vendorSpecial.Id.ToString(CultureInfo.CurrentCulture) + ");";
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, clickStatement);
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                                htmlWriter.Write("Remove");
                                htmlWriter.RenderEndTag();
                            }
                            htmlWriter.RenderEndTag();
                        }
                    }
                }
                else
                {
                    // The message is written directly inside the ul and not wrapped in an li.
                    htmlWriter.Write("You have not selected any show special.");
                }
                htmlWriter.RenderEndTag();
            }
            // These three closes end the myshowList div, the divMyShowSpecial div and the outer
            // divPrintSpecials div.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            return stringWiter.ToString();
        }

        /// <summary>
        /// Emails the vendor special to friend.
        /// </summary>
        /// <param name="fromEmail">From email.</param>
        /// <param name="toEmails">To emails.</param>
        /// <param name="headerDiv">The header div.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="specialsIdList">The specials id list.</param>
        [WebMethod]
        public void EmailVendorSpecialToFriend(string fromEmail, string toEmails, string headerDiv, string subject, string specialsIdList)
        {
            // The site's own address sends it; the visitor's address shows as the sender's name.
            MailAddress from = new MailAddress(((System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).From, fromEmail);
            // toEmails is parsed as a single MailAddress and added as the only recipient. A list
            // of several addresses is not split apart here.
            MailAddressCollection to = new MailAddressCollection();
            MailAddress toIds = new MailAddress(toEmails);
            to.Add(toIds);
            StringWriter stringWiter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);

            // Uses the same pipe-separated id format as GetMySpecialsHtml. Every piece goes
            // through int.Parse.
            string[] specialsIds = specialsIdList.Split("|".ToCharArray());

            ExhibitionService exhibitionService = ServiceFactory.CreateService<ExhibitionService>();
            MediaService mediaService = ServiceFactory.CreateService<MediaService>();

            // Builds a complete HTML document, with inline style attributes on its elements in
            // place of classes. The layout is a 600-pixel-wide table.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#ffffff");
            string style = "font-family: Helvetica, Arial,sans-serif;font-size: 13px; color: #363636;";
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "background: #F6F2F2;");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "600");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            style = "background: #5E5959; height: 40px;padding: 20px; margin-bottom: 10px;";
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            style = "color: #FFFFFF; font-family: Georgia;margin: 0; font-size: 1.6666em; float:left;";
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // headerDiv is written encoded, so any markup the caller sends shows up as text in the
            // email header.
            htmlWriter.WriteEncodedText(headerDiv);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "padding: 15px 0 15px 15px;");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Align, "top");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            // Every id writes a table row, but only a special that is found and enabled fills that
            // row with cells. Otherwise the row stays empty.
            foreach (string specialId in specialsIds)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                ExhibitionVendorSpecial vendorSpecial = exhibitionService.GetExhibitionVendorSpecialById(int.Parse(specialId, CultureInfo.InvariantCulture));
                if (vendorSpecial != null && vendorSpecial.Enabled)
                {

                    // The first cell holds the image at 134 by 100 pixels with a border, then the
                    // booth number in a dark strip beneath it.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, "150");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    ExhibitionVendor exhibitor = exhibitionService.GetExhibitionVendorById(vendorSpecial.ExhibitionVendorId);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorSpecial.Description);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    string vendorSpecialImageSource = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.ExhibitionVendorSpecial, vendorSpecial.ImageName);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, vendorSpecialImageSource);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "134");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100");
                    style = "border: 1px solid #363636;height: 100px; width: 134px;";
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorSpecial.Description);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, vendorSpecial.Description);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();

                    style = "background-color: #5E5959;clear: both; color: #FFFFFF;  font-size:11px; font-family:Arial;font-weight: bold;padding: 0px 0px 0px 6px;";
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write("Booth #" + exhibitor.Booth);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();

                    // The second cell holds the title in bold Georgia, followed by the
                    // description.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "padding: 0 15px 0 15px");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    style = "color: #534741;text-decoration: none; font-size: 1.25em;font-weight: bold;padding-bottom: 15px; font-family:Georgia;";
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, style);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write(vendorSpecial.Title);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Br);
                    htmlWriter.Write(vendorSpecial.Description);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
                htmlWriter.RenderEndTag();
            }
            // These closes end the inner table, its cell and row, then the outer table, the body
            // and the html element.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            // EmailService is constructed directly here, unlike the ServiceFactory calls
            // elsewhere. The built document is passed as the message body together with the
            // sender, recipient and subject.
            EmailService emailService = new EmailService();
            emailService.SendMail(from, to, subject, stringWiter.ToString(), true, true, null);
        }

        /// <summary>
        /// Gets the product website URL.
        /// </summary>
        /// <param name="productId">The product ID.</param>
        /// <param name="vendorId">The vendor ID.</param>
        /// <returns>Returns the Product webpage URL</returns>
        [WebMethod]
        public string GetProductWebsiteUrl(string productId, string vendorId)
        {

            // Returns an empty string unless the product id resolves to a product. The vendor id
            // is passed as parsed, 0 when it is not numeric, together with the current user's
            // location.
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            UrlService urlService = ServiceFactory.CreateService<UrlService>();
            string url = string.Empty;
            int validProductId = 0;
            int validVendorId = 0;
            int.TryParse(productId, out validProductId);
            int.TryParse(vendorId, out validVendorId);
            Product product = productService.GetProduct(validProductId);
            if (product != null)
            {
                url = urlService.GetProductWebsiteUrl(product.Id, validVendorId, SiteContext.Current.CurrentUser.Location);
            }
            return url;

        }

        /// <summary>
        /// Reports the abuse or spam.
        /// </summary>
        /// <param name="postRef">The post reference.</param>
        [WebMethod]
        public void ReportAbuseOrSpam(string postRef)
        {
            // postRef holds the topic, thread and post ids joined by underscores, with any slashes
            // removed first. For "12_34_56" the ids are topic 12, thread 34 and post 56. Fewer
            // than three parts, or a non-numeric part, throws.
            string[] postRefIds = postRef.Replace("/", string.Empty).Split("_".ToCharArray());
            int topicId = int.Parse(postRefIds[0], CultureInfo.InvariantCulture);
            int threadId = int.Parse(postRefIds[1], CultureInfo.InvariantCulture);
            int postId = int.Parse(postRefIds[2], CultureInfo.InvariantCulture);
            StringBuilder siteNamewithHttp = new StringBuilder();
            // The admin link to the post comes from Navigation. The public link is built below
            // from the site's HTTP alias.
            string postAdminUrl = Navigation.GetForumThreadPostUrl(topicId, threadId, postId);
            Site site = SiteContext.Current.Site;
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            ForumService forumService = ServiceFactory.CreateService<ForumService>();
            // The primary alias is used when there is one. Failing that, the first alias listed
            // for the site is used.
            HttpAlias primaryHttpAlias = siteService.GetPrimaryHttpAlias(site.Id);
            if (primaryHttpAlias == null)
            {
                HttpAliasCollection httpAliasColl = siteService.GetHttpAliasCollectionBySiteId(site.Id);
                if (httpAliasColl.Count > 0)
                {
                    primaryHttpAlias = httpAliasColl[0];
                }
            }

            // With no alias at all, the prefix stays empty and the public link is only the
            // relative page path.
            if (primaryHttpAlias != null)
            {
                // The scheme follows the site's IsHttps flag, not the scheme of the current
                // request.
                if (site.IsHttps)
                {
                    siteNamewithHttp.Append("https://");
                }
                else
                {
                    siteNamewithHttp.Append("http://");
                }

                siteNamewithHttp.Append(primaryHttpAlias.HttpAliasName);
            }

            string postUrl = siteNamewithHttp.ToString() + UrlBuilder.GetForumThreadPostDetailPageUrl(threadId, postId);
            // The three ids are parsed again with Convert.ToInt32 to load the topic, thread and
            // post. Each part of the body is added only for a record that was found.
            ForumTopic ft = forumService.GetForumTopic(Convert.ToInt32(postRefIds[0], CultureInfo.InvariantCulture));
            ForumThread fth = forumService.GetForumThread(Convert.ToInt32(postRefIds[1], CultureInfo.InvariantCulture));
            ForumThreadPost ftp = forumService.GetForumThreadPost(Convert.ToInt32(postRefIds[2], CultureInfo.InvariantCulture));

            string emailBodyContentValue = string.Empty;
            if (ft != null)
            {
                emailBodyContentValue = "<b><u>Check this post for abuse</u></b><br><br><b>Topic Title: </b>" + ft.Title;
            }
            if (fth != null)
            {
                emailBodyContentValue = emailBodyContentValue + "<br><b>Thread Title : </b>" + fth.Title;
            }
            if (ftp != null)
            {
                emailBodyContentValue = emailBodyContentValue + "<br><b>Post : </b> <br>" + ftp.Post;
            }

            // Both links are appended whether or not the records exist, so the email always offers
            // a way to reach the post.
            emailBodyContentValue += "<br><br>" + "<div><a title=\"Admin site link to post \" href=\"" + postAdminUrl + "\">Check this post in admin site</a></div>" + "<div><a title=\"Public site link to post \" href=\"" + postUrl + "\">Check this post in public site</a></div>";

            // The sender and the recipient are both a forum-abuse mailbox whose domain is the
            // site's Name followed by ".com". The body is sent as HTML.
            EmailHelper.SendMailtoForumAbuse("forum-abuse@" + SiteContext.Current.Site.Name + ".com", "forum-abuse@" + SiteContext.Current.Site.Name + ".com", "Forum Thread Post Abuse", emailBodyContentValue, true);
        }

        /// <summary>
        /// Generates the printer friendly article HTML.
        /// </summary>
        /// <param name="articleId">The article id.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="pageName">Name of the page.</param>
        /// <param name="pageTitle">The page title.</param>
        /// <returns>The printer friendly article HTML</returns>
        private static string GeneratePrinterFriendlyArticleHtml(int articleId, int siteId, string pageName, string pageTitle)
        {
            // Renders an article for print. It writes the heading from RenderingEngine, then for
            // each section the section header, each resource in order, and the section footer.
            ArticleService service = ServiceFactory.CreateService<ArticleService>();
            var article = service.GetArticleConfigurationEntity(articleId);

            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            string html = RenderingEngine.ComposeArticleHeading(articleId, siteId);
            htmlWriter.Write(html);
            foreach (VerticalPlatform.Core.Web.Dto.Articles.Section section in article.Sections)
            {
                htmlWriter.Write(RenderingEngine.GetRenderedSectionHeader(articleId, section, siteId, true, pageName, pageTitle));

                foreach (Resource resource in section.Resources)
                {
                    ResourceType type = resource.ResourceType;
                    // The resource type chooses the rendering. The toolbar becomes a single Print
                    // link that calls window.print(). Horizontal matrices are rendered through
                    // their user control. Online editorial and video comment lists produce
                    // nothing. Every other type goes to RenderingEngine.GetRenderedResource.
                    switch (type)
                    {
                        case ResourceType.ArticleToolbar:
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleToolsPrint");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.print();");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                            htmlWriter.WriteEncodedText("Print");
                            htmlWriter.RenderEndTag();
                            htmlWriter.RenderEndTag();
                            htmlWriter.RenderEndTag();
                            break;
                        case ResourceType.HorizontalMatrix:
                            // A user control needs a Page to be loaded and rendered in, so a
                            // throwaway Page is created for each matrix and disposed by the using
                            // block.
                            using (System.Web.UI.Page page = new System.Web.UI.Page())
                            {
                                HorizontalMatrix horizontalMatrix = page.LoadControl("~/Modules/Matrix/HorizontalMatrix.ascx") as HorizontalMatrix;
                                if (horizontalMatrix != null)
                                {
                                    HorizontalMatrixResource matrix = resource as HorizontalMatrixResource;
                                    // IsPrinterFriendly is set along with the resource's category,
                                    // product ids and display options, and the control renders its
                                    // output from these settings.
                                    horizontalMatrix.IsPrinterFriendly = true;
                                    horizontalMatrix.CategoryId = matrix.CategoryId;
                                    horizontalMatrix.ProductIds = matrix.ProductIds;
                                    horizontalMatrix.DisplayCatalogNumber = matrix.DisplayCatalogNumber;
                                    horizontalMatrix.HideProductDescription = matrix.HideProductDescription;
                                    horizontalMatrix.DisplayCategoryDescription = matrix.DisplayCategoryDescription;

                                    int descriptionTruncationLength = 0;
                                    // The truncation length is stored as text on the resource.
                                    // When it is not an integer, the control keeps its own value.
                                    if (int.TryParse(matrix.DescriptionTruncationLength, out descriptionTruncationLength))
                                    {
                                        horizontalMatrix.DescriptionTruncationLength = descriptionTruncationLength;
                                    }

                                    page.Controls.Add(horizontalMatrix);
                                    using (StringWriter writer = new StringWriter(CultureInfo.CurrentCulture))
                                    {
                                        // Server.Execute runs the page through its lifecycle and
                                        // writes its output to writer instead of to the response.
                                        // With preserveForm false, the current query string and
                                        // form are not passed to it.
                                        HttpContext.Current.Server.Execute(page, writer, false);
                                        htmlWriter.Write(writer.ToString());
                                    }
                                }
                            }
                            break;
                        case ResourceType.OnlineEditorial:
                            break;
                        case ResourceType.VideoCommentList:
                            break;
                        default:
                            htmlWriter.Write(RenderingEngine.GetRenderedResource(articleId, resource, siteId, true, false, null, pageName, pageTitle));
                            break;
                    }
                }

                htmlWriter.Write(RenderingEngine.GetRenderedSectionFooter(section, true));
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Gets the change country pop up for the public user based on the location.
        /// </summary>
        /// <param name="countryId">The country id of the public user.</param>
        /// <param name="siteId">The id of the site.</param>
        /// <returns>Returns the HTML of the pop up</returns>
        [WebMethod]
        public string GetChangeCountryPopup(int countryId, int siteId)
        {
            // Builds the change-country popup: the current country's name in the header and
            // sentence, a select listing every country with the current one marked, Set Country
            // and Cancel buttons, and register and sign-in links that name the site. Both
            // countryId and siteId must resolve, since their names are written directly.
            LocationService locationService = ServiceFactory.CreateService<LocationService>();
            CountryCollection countries = locationService.GetCountries();
            Country currentCountry = locationService.GetCountry(countryId);
            Site site = ServiceFactory.CreateService<SiteService>().GetSite(siteId);
            StringWriter stringWiter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "changeCountry");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "header");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            htmlWriter.Write(currentCountry.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "exit");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("x");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("Your current country is " + currentCountry.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
            htmlWriter.Write("If this is not correct, choose a different country and select \"Set Country\"");
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "countries");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "ddlCountry");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Select);
            foreach (Country country in countries)
            {
                // Only the matching country gets selected="true". Because attributes attach to the
                // next tag, it lands on that option alone.
                if (country.Id == countryId)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Selected, "true");
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, country.Id.ToString(CultureInfo.InvariantCulture));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Option);
                htmlWriter.Write(country.Name);
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "buttons");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnSetCountry");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Set Country");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnCancel");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "button cancel");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Cancel");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
            // The register and sign-in anchors have only ids and no href.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lnkRegister");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("Register for " + site.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.Write(" and your country will always be saved!");
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "login");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
            htmlWriter.Write("Do you want to Sign In? ");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "lnkLogin");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("SIGN IN");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            return stringWiter.ToString();
        }

        /// <summary>
        /// Gets the product(s) information.
        /// </summary>
        /// <param name="productIds">The comma seperated product ids.</param>
        /// <param name="countryId">The country id.</param>
        /// <returns>Returns the ProductInfo object</returns>
        [WebMethod]
        public ProductInfo[] GetProductInformation(string productIds, int countryId)
        {

            // Builds one ProductInfo per product for client-side rendering: its name,
            // manufacturer, detail URL, thumbnail, and which call to action applies. The country's
            // four flags form the GeoLocation that filters the products and chooses each default
            // action.
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            SiteService siteService = ServiceFactory.CreateService<SiteService>();
            LocationService locationService = ServiceFactory.CreateService<LocationService>();
            MediaService mediaService = ServiceFactory.CreateService<MediaService>();
            Country country = locationService.GetCountry(countryId);
            GeoLocation userLocation = new GeoLocation(country.Flag1, country.Flag2, country.Flag3, country.Flag4);

            // productIds is passed through as the comma-separated text the caller supplied.
            ProductCollection products = productService.GetProducts(productIds, userLocation);

            List<ProductInfo> productsInformation = new List<ProductInfo>();

            // The fallback label for products without a usable action is "Inquire", unless the
            // LeadTurnOffText site parameter has a value.
            string leadTurnOfText = "Inquire";
            SiteParameter leadTurnofSiteParameter = siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.LeadTurnOffText);

            if (leadTurnofSiteParameter != null && !string.IsNullOrEmpty(leadTurnofSiteParameter.ParameterValue))
            {
                leadTurnOfText = leadTurnofSiteParameter.ParameterValue;
            }

            foreach (Product product in products)
            {
                ProductInfo productInformation = new ProductInfo();
                productInformation.ProductId = product.Id;
                productInformation.ProductName = product.Name;
                Vendor manufacturer = productService.GetManufacturer(product.Id);
                productInformation.ManufacturerId = manufacturer.Id;
                productInformation.ManufacturerName = manufacturer.Name;
                productInformation.ProductUrl = UrlBuilder.GetProductDetailPageUrl(product.Id, null);
                // The image is the product's small thumbnail if it has one, else the
                // manufacturer's. With neither, ImageUrl stays unset.
                if (product.HasImage)
                {
                    productInformation.ImageUrl = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, product.Id, ThumbImagesSize.Small);
                }
                else if (manufacturer.HasImage)
                {
                    productInformation.ImageUrl = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, manufacturer.Id, ThumbImagesSize.Small);
                }

                bool isProductLeadEnabled = false;
                bool isProductClickthroughEnabled = false;

                // Click-through becomes possible when any vendor of the product is not fully
                // disabled. A lead becomes possible when such a vendor also has leads enabled for
                // this product. A product with all actions disabled keeps both flags false.
                if (!productService.IsAllActionsDisableProduct(product.Id))
                {
                    ProductVendorInformationCollection productVendors = productService.GetProductVendorInformationByProductId(product.Id);
                    foreach (ProductVendorInformation productVender in productVendors)
                    {
                        if (!productService.IsAllActionsDisable(productVender.ProductVendor.VendorId))
                        {
                            isProductClickthroughEnabled = true;
                            if (productService.LeadEnabled(productVender.ProductVendor.VendorId, productVender.ProductVendor.ProductId))
                            {
                                isProductLeadEnabled = true;
                            }
                        }
                    }
                }

                // The default action decides what is offered, but only when the action and its
                // content both exist and the content is enabled. Otherwise the lead-off label is
                // used.
                ActionInformation actionInformation = GetDefaultActionInfomation(product.Id, manufacturer.Id, userLocation);
                if (actionInformation != null && actionInformation.Action != null && actionInformation.ActionContent != null && actionInformation.ActionContent.Enabled)
                {

                    // A lead action also needs the lead flag. The quote URL points to the lead
                    // form named by the action. PrimaryLeadForm and SecondaryLeadForm take their
                    // button text from site parameters, the secondary one only when the
                    // manufacturer's ProductVendor has ShowGetQuote set. Any other action name is
                    // used as the button text itself.
                    if ((actionInformation.Action.ActionType == ActionType.Lead) && isProductLeadEnabled)
                    {

                        productInformation.GetQuoteUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInformation.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), string.Empty);
                        productInformation.DefaultActionId = actionInformation.Action.Id;
                        SiteParameter getQuoteSiteParameter = null;
                        if (actionInformation.Action.Name == "PrimaryLeadForm")
                        {
                            getQuoteSiteParameter = siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.PrimaryLeadButtonText);
                            if (getQuoteSiteParameter != null && !string.IsNullOrEmpty(getQuoteSiteParameter.ParameterValue))
                            {
                                productInformation.GetQuoteButtonText = getQuoteSiteParameter.ParameterValue;
                            }
                        }
                        else if (actionInformation.Action.Name == "SecondaryLeadForm")
                        {
                            ProductVendor productVendor = productService.GetProductVendor(product.Id, manufacturer.Id);
                            if (productVendor != null && productVendor.ShowGetQuote == true)
                            {
                                getQuoteSiteParameter = siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SecondaryLeadButtonText);
                                if (getQuoteSiteParameter != null && !string.IsNullOrEmpty(getQuoteSiteParameter.ParameterValue))
                                {
                                    productInformation.GetQuoteButtonText = getQuoteSiteParameter.ParameterValue;
                                }
                            }
                        }
                        else
                        {
                            productInformation.GetQuoteButtonText = actionInformation.Action.Name;
                        }
                    }
                    else if ((actionInformation.Action.ActionType == ActionType.Click && actionInformation.ActionUrl != null && !string.IsNullOrEmpty(actionInformation.ActionUrl.Url)) && isProductClickthroughEnabled)
                    {
                        // A click action needs a non-empty action URL and the click-through flag.
                        // NewWindow is filled only when it is true, as "True", and the action name
                        // becomes the click-through type.
                        productInformation.ClickThroughUrl = actionInformation.ActionUrl.Url;
                        if (actionInformation.ActionUrl.NewWindow)
                        {
                            productInformation.NewWindow = actionInformation.ActionUrl.NewWindow.ToString(CultureInfo.InvariantCulture);
                        }
                        productInformation.ClickThroughType = actionInformation.Action.Name;
                    }
                    else
                    {
                        // An action whose type or flags match neither branch falls back to the
                        // lead-off label.
                        productInformation.LeadTurnOffText = leadTurnOfText;
                    }
                }
                else
                {
                    productInformation.LeadTurnOffText = leadTurnOfText;
                }

                productsInformation.Add(productInformation);
            }

            return productsInformation.ToArray();
        }

        /// <summary>
        /// Gets the default action infomation.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <param name="userLocation">The user location.</param>
        /// <returns>Returns the Action Information</returns>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId, GeoLocation userLocation)
        {
            // Gathers the lookup context for LeadService, keyed by content type: the product, the
            // manufacturer, the product's first category and the current site. The product must
            // belong to at least one category, since First throws on an empty collection.
            LeadService leadService = ServiceFactory.CreateService<LeadService>();
            CategoryCollection categories = ServiceFactory.CreateService<CategoryService>().GetCategoriesByProductId(productId);
            Dictionary<ContentType, int> information = new Dictionary<ContentType, int>();
            information.Add(ContentType.Product, productId);
            information.Add(ContentType.Vendor, manufacturerId);
            information.Add(ContentType.Category, categories.First().Id);
            information.Add(ContentType.Site, SiteContext.Current.Site.Id);
            return leadService.GetDefaultActionInformation(information, userLocation, productId);
        }

        /// <summary>
        /// Gets the dependent search group options.
        /// </summary>
        /// <param name="categorySearchGroupId">The category search group id.</param>
        /// <param name="parentOptionIds">The parent option ids.</param>
        /// <returns>Returns the search option HTML</returns>
        [WebMethod]
        public string GetDependentGroupOptions(int categorySearchGroupId, string parentOptionIds)
        {
            string html = string.Empty;
            SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            // Starts with the child options shared by the given parent option ids across the whole
            // search group. When the category search group does not include all options, that list
            // is replaced by child options limited to the category search group.
            CategorySearchGroup categorySearchGroup = searchCategoryService.GetCategorySearchGroup(categorySearchGroupId);
            SearchGroup searchGroup = searchCategoryService.GetSearchGroup(categorySearchGroup.SearchGroupId);
            SearchOptionCollection childOptions = searchCategoryService.GetCommonChildOptionsByParentOptionIdSearchGroupIdList(parentOptionIds, searchGroup.Id);

            if (!categorySearchGroup.IncludeAllOptions)
            {
                childOptions = searchCategoryService.GetCommonChildOptionsByParentOptionIdCategorySearchGroupIdList(parentOptionIds, categorySearchGroup.Id);
            }

            // The first item is always "Any {group name}", marked with the classes any and
            // selected.
            string labelAnyOption = "Any " + searchGroup.Name;
            string anchorClass = "option";

            StringWriter stringWiter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);

            // With no child options the result is an empty string, not an empty list item.
            if (childOptions.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "any selected");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                RenderAnchorTag(htmlWriter, null, labelAnyOption, labelAnyOption, "#", anchorClass);
                htmlWriter.RenderEndTag();

                // Only options with SortOrder above 0 are listed. Each anchor id is "oid_" plus
                // the option id, for example oid_57, and its href is "#".
                foreach (SearchOption item in childOptions.Where(o => o.SortOrder > 0))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    string id = "oid_" + item.Id.ToString(CultureInfo.InvariantCulture);
                    RenderAnchorTag(htmlWriter, id, item.Name, item.Name, "#", anchorClass);
                    htmlWriter.RenderEndTag();
                }
            }

            // The text is taken from the StringWriter before both writers are disposed.
            html = stringWiter.ToString();
            stringWiter.Dispose();
            htmlWriter.Dispose();

            return html;

        }

        /// <summary>
        /// Deletes the user subscriptions.
        /// </summary>
        /// <param name="deleteSubscriptionFields">The delete subscription fields on what the user has opted out.</param>
        [WebMethod]
        public void DeleteUserSubscriptions(string deleteSubscriptionFields)
        {
            // Splits the comma-separated subscription ids and deletes each one for the current
            // SecurityManager user. Pieces that are not integers are skipped, so "4,x,9" deletes 4
            // and 9. Null or empty input does nothing.
            if (!string.IsNullOrEmpty(deleteSubscriptionFields))
            {
                UserService service = ServiceFactory.CreateService<UserService>();
                SecurityManager security = new SecurityManager();
                if (!string.IsNullOrEmpty(deleteSubscriptionFields))
                {
                    string[] subscriptionIds = deleteSubscriptionFields.Split(new char[] { ',' });
                    foreach (string subscriptionId in subscriptionIds)
                    {
                        int subscriptionIdValue = 0;
                        if (int.TryParse(subscriptionId, out subscriptionIdValue))
                        {
                            service.DeleteUserSubscriptions(security.UserId, subscriptionIdValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the unsubscription reason.
        /// </summary>
        /// <param name="feedback">The feedback notes on why the public user is unsubscribing.</param>
        /// <param name="fieldIds">The unsubscription field Ids.</param>
        [WebMethod]
        public void SaveUnsubscriptionReason(string feedback, string fieldIds)
        {
            // Saves an opt-out record for the current user only when feedback is non-empty.
            // fieldIds is stored unchanged in UserFields.
            UserService service = ServiceFactory.CreateService<UserService>();
            PublicUserEmailOptOut optOut = new PublicUserEmailOptOut();
            SecurityManager security = new SecurityManager();
            if (!string.IsNullOrEmpty(feedback))
            {
                optOut.Feedback = feedback;
                optOut.PublicUserId = security.UserId;
                optOut.UserFields = fieldIds;
                optOut.Enabled = true;
                service.SavePublicUserEmailOptOut(optOut);
            }
        }

        /// <summary>
        /// Saves the reason for unsubscribing from all posible lists.
        /// </summary>
        /// <param name="feedback">The Reason.</param>
        /// <param name="publicUserId">The public user id.</param>
        [WebMethod]
        public void SaveUnsubscriptionReasonForPublicUser(string feedback, int publicUserId)
        {
            // Works like SaveUnsubscriptionReason but takes an explicit public user id. The user
            // must exist and feedback must be non-empty, and UserFields is stored empty.
            UserService service = ServiceFactory.CreateService<UserService>();
            PublicUser publicUser = service.GetPublicUser(publicUserId);
            PublicUserEmailOptOut optOut = new PublicUserEmailOptOut();
            if (!string.IsNullOrEmpty(feedback) && publicUser != null)
            {
                optOut.Feedback = feedback;
                optOut.PublicUserId = publicUser.Id;
                optOut.UserFields = string.Empty;
                optOut.Enabled = true;
                service.SavePublicUserEmailOptOut(optOut);
            }
        }

        /// <summary>
        /// Gets the compressed product HTML.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="groupId">The group id.</param>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="childProductIds">The child product ids.</param>
        /// <returns>Returns the Compressed HTML</returns>
        [WebMethod]
        public string GetCompressedProductHtml(int categoryId, int productId, int groupId, int moduleInstanceId, int matrixType, string childProductIds)
        {
            // All the work is done in CompressedProductRenderer. This method passes the arguments
            // through and returns its HTML.
            CompressedProductRenderer renderer = new CompressedProductRenderer(categoryId, productId, groupId, moduleInstanceId, matrixType, childProductIds);
            return renderer.RetrieveHtml();
        }

        /// <summary>
        /// Gets the vendor compressed products HTML.
        /// </summary>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="rendered">The rendered.</param>
        /// <param name="info">The info.</param>
        /// <param name="matrixVendorPosition">The matrix vendor position.</param>
        /// <returns>Returns the Compressed Products HTML</returns>
        [WebMethod]
        public string GetVendorCompressedProductsHtml(int moduleInstanceId, int matrixType, int rowIndex, int vendorId, int productId, string rendered, string info, int matrixVendorPosition)
        {
            // info is JSON for a CategorySearchInformation. Before the renderer runs, it is
            // narrowed to the one vendor and told to discard the products already rendered.
            CategorySearchInformation searchInfo = JsonConvert.DeserializeObject<CategorySearchInformation>(info);
            searchInfo.FilterVendorIds = vendorId.ToString(CultureInfo.InvariantCulture);
            searchInfo.DiscardProductIds = rendered;
            CompressedProductRenderer renderer = new CompressedProductRenderer(moduleInstanceId, matrixType, rowIndex, productId, searchInfo, matrixVendorPosition);
            return renderer.RetrieveVendorCompressedHtml();
        }

        /// <summary>
        /// Gets the compressed groups HTML.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="parentProductId">The parent product id.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="searchOptionIds">The search option ids.</param>
        /// <returns>Returns the Compressed Group HTML</returns>
        [WebMethod]
        public string GetCompressedGroupsHtml(int categoryId, int parentProductId, int rowIndex, int moduleInstanceId, int matrixType, string searchOptionIds)
        {
            // Vertical matrices render through VerticalMatrix with the row index and search option
            // ids. Every other matrix type goes to ColumnBasedVerticalMatrix, which takes neither
            // of them.
            string html = string.Empty;

            StringWriter stringWiter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);

            if (matrixType == (int)MatrixType.VerticalMatrix)
            {
                VerticalMatrix.RenderCompressionGroups(parentProductId, rowIndex, matrixType, categoryId, moduleInstanceId, searchOptionIds, htmlWriter);
            }
            else
            {
                ColumnBasedVerticalMatrix.RenderCompressionGroups(parentProductId, matrixType, categoryId, moduleInstanceId, htmlWriter);
            }

            html = stringWiter.ToString();
            stringWiter.Dispose();
            htmlWriter.Dispose();
            return html;
        }

        /// <summary>
        /// Gets the compressed groups HTML for search.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="parentProductId">The parent product id.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="searchOptionIds">The search option ids.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>Returns the Compressed Groups HTML </returns>
        [WebMethod]
        public string GetCompressedGroupsHtmlForSearch(int categoryId, int parentProductId, int rowIndex, int moduleInstanceId, int matrixType, string searchOptionIds, string searchText)
        {
            // Narrows a parent product's compression groups to the child products that match
            // searchText. The child ids are collected and searched in the site's Elasticsearch
            // index with Size equal to the child count, so every child can come back, and the
            // matching ids choose which groups to render.
            string html = string.Empty;
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            ProductToProductCollection childProducts = productService.GetProductToProductByProductId(parentProductId);
            string childProductIds = StringHelper.GetCommaSeparatedString(childProducts, a => a.ProductId);

            ElasticsearchService esService = ServiceFactory.CreateService<ElasticsearchService>();
            CategorySearchInformation productSearchInformation = new CategorySearchInformation();
            productSearchInformation.Index = SiteContext.Current.Site.Code;
            productSearchInformation.ChildProductIds = childProductIds;
            productSearchInformation.SearchText = searchText;
            productSearchInformation.Size = childProducts.Count;
            string productIds = StringHelper.GetCommaSeparatedString(esService.SearchChildProducts(productSearchInformation), r => r.Fields.ContentId);
            // When no children match, the method falls back to the unfiltered
            // GetCompressedGroupsHtml, so a search with no matches shows every group and not an
            // empty result.
            if (string.IsNullOrWhiteSpace(productIds))
            {
                html = GetCompressedGroupsHtml(categoryId, parentProductId, rowIndex, moduleInstanceId, matrixType, searchOptionIds);
            }
            else
            {
                StringWriter stringWiter = new StringWriter(CultureInfo.InvariantCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);
                CompressionGroupInformationCollection compressionGroupInformationCollection = productService.GetCompressionGroupInformation(categoryId, parentProductId, productIds);
                // If the matching products belong to no compression group, the result is an empty
                // string.
                if (compressionGroupInformationCollection.Count > 0)
                {
                    if (matrixType == (int)MatrixType.VerticalMatrix)
                    {
                        RenderVerticalMatrixCompressedGroupsHtmlForSearch(categoryId, parentProductId, rowIndex, moduleInstanceId, matrixType, searchOptionIds, htmlWriter, compressionGroupInformationCollection);
                    }
                    else
                    {
                        RenderColumnBasedVerticalMatrixCompressedGroupsHtmlForSearch(categoryId, parentProductId, rowIndex, moduleInstanceId, matrixType, htmlWriter, compressionGroupInformationCollection);
                    }
                }

                html = stringWiter.ToString();
                stringWiter.Dispose();
                htmlWriter.Dispose();
            }

            return html;
        }

        /// <summary>
        /// Authenticates the fixed URL password.
        /// </summary>
        /// <param name="fixedUrlId">The fixed URL id.</param>
        /// <param name="password">The password.</param>
        /// <param name="siteId">The site id.</param>
        /// <returns>Returns the Encrypted password</returns>
        [WebMethod]
        public string AuthenticateFixedUrlPassword(int fixedUrlId, string password, int siteId)
        {

            // Compares the given password with the fixed URL's stored Password setting using
            // exact, case-sensitive string equality. On a match it returns the stored value
            // encrypted by SecurityManager. Otherwise, including when no setting exists, it
            // returns an empty string.
            string encryptionString = string.Empty;
            FixedUrlService fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();

            FixedUrlSetting passwordSetting = fixedUrlService.GetFixedUrlSettingByFixedUrlIdAndSettingKey(fixedUrlId, "Password", siteId);

            if (passwordSetting != null && passwordSetting.FixedUrlSettingValue == password)
            {
                encryptionString = SecurityManager.Encrypt(passwordSetting.FixedUrlSettingValue);
            }

            return encryptionString;

        }

        /// <summary>
        /// Gets the fixed guided browse primary search options.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns>Returns the Primary Search Options</returns>
        [WebMethod]
        public string GetFixedGuidedBrowsePrimarySearchOptions(int categoryId)
        {
            // Returns comma-separated search option ids taken from the category's fixed guided
            // browses. For each browse, only its first enabled primary-level group counts, and
            // only if that group has a chosen option set (IncludeAllOptions false) and belongs to
            // a searchable category group with a positive search sort order. No parameter value
            // gives an empty string.
            string searchOptions = string.Empty;

            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            CategoryParameter guidedBrowsesCategoryParameter = categoryService.GetCategoryParameter(categoryId, ParameterType.GuidedBrowsesSelectOption);
            CategorySearchGroupCollection categorySearchGroups = GetCategorySearchGroups(categoryId);
            // searchGroupIds is a deferred query, so it is evaluated again on each Contains call
            // below.
            var searchGroupIds = categorySearchGroups.Where(s => s.Searchable && s.SearchSortOrder > 0).Select(g => g.SearchGroupId);

            if (guidedBrowsesCategoryParameter != null && !string.IsNullOrEmpty(guidedBrowsesCategoryParameter.ParameterValue))
            {
                GuidedBrowseSearchGroupSearchOptionCollection selectedSearchOptions = new GuidedBrowseSearchGroupSearchOptionCollection();
                foreach (int guidedBrowseId in StringHelper.GetIntegerListFromCommaSeparatedList(guidedBrowsesCategoryParameter.ParameterValue))
                {
                    FixedGuidedBrowse fixedGuidedBrowse = searchCategoryService.GetFixedGuidedBrowse(guidedBrowseId);
                    if (fixedGuidedBrowse != null)
                    {
                        // Only the first enabled primary-level group of each browse is considered;
                        // any further ones are ignored.
                        GuidedBrowseSearchGroup guidedBrowseSearchGroup = searchCategoryService.GetGuidedBrowseSearchGroupsByGuidedBrowseId(fixedGuidedBrowse.Id, GuidedBrowseType.Fixed).Where(g => g.Enabled && g.NavigationLevel == NavigationLevel.Primary).FirstOrDefault();
                        if (guidedBrowseSearchGroup != null && !guidedBrowseSearchGroup.IncludeAllOptions && searchGroupIds.Contains(guidedBrowseSearchGroup.SearchGroupId))
                        {
                            selectedSearchOptions.AddRange(searchCategoryService.GetGuidedBrowseSearchGroupSearchOptionsByGuidedBrowseSearchGroupId(guidedBrowseSearchGroup.Id));
                        }
                    }
                }

                // Distinct is applied to the collected entries before their SearchOptionId values
                // are joined.
                searchOptions = StringHelper.GetCommaSeparatedString(selectedSearchOptions.Distinct(), s => s.SearchOptionId);
            }

            return searchOptions;
        }

        /// <summary>
        /// Renders the vertical matrix compressed groups HTML for search.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="parentProductId">The parent product id.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="searchOptionIds">The search option ids.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="compressionGroupInformationCollection">The compression group information collection.</param>
        private void RenderVerticalMatrixCompressedGroupsHtmlForSearch(int categoryId, int parentProductId, int rowIndex, int moduleInstanceId, int matrixType, string searchOptionIds, HtmlTextWriter htmlWriter, CompressionGroupInformationCollection compressionGroupInformationCollection)
        {
            // Groups the rows by compression group id and keeps the first row's group object, so
            // each group renders once, in the order it first appears.
            List<ProductCompressionGroup> compressionGroups = (from cgi in compressionGroupInformationCollection group cgi by cgi.CompressionGroup.Id into g select g.First().CompressionGroup).ToList();

            VerticalMatrix.RenderCompressionGroupsStartTags(htmlWriter);
            foreach (ProductCompressionGroup compressionGroup in compressionGroups)
            {
                ProductCompressionGroupInformation info = new ProductCompressionGroupInformation();
                info.CompressionGroup = compressionGroup;
                // Each group's product count and id list come from its own rows. If the rows pair
                // group 3 with products 5 and 8, group 3 gets count 2 and the ids 5 and 8.
                info.ProductCount = compressionGroupInformationCollection.Count(cgi => cgi.CompressionGroup.Id == compressionGroup.Id);
                string productIds = StringHelper.GetCommaSeparatedString(compressionGroupInformationCollection.Where(g => g.CompressionGroup.Id == compressionGroup.Id), cg => cg.ProductId);
                // Each group is wrapped in VerticalMatrix start and end tags for the row index,
                // and its link carries the search option ids and the matched product ids.
                VerticalMatrix.RenderCompressionGroupStartTags(htmlWriter, rowIndex);
                MatrixBase.RenderCompressionGroupLink(parentProductId, categoryId, moduleInstanceId, searchOptionIds, info, htmlWriter, matrixType, productIds);
                VerticalMatrix.RenderCompressionGroupEndTags(htmlWriter);
            }

            VerticalMatrix.RenderCompressionGroupsEndTags(htmlWriter);
        }

        /// <summary>
        /// Renders the column based vertical matrix compressed groups HTML for search.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="parentProductId">The parent product id.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="moduleInstanceId">The module instance id.</param>
        /// <param name="matrixType">Type of the matrix.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="compressionGroupInformationCollection">The compression group information collection.</param>
        private void RenderColumnBasedVerticalMatrixCompressedGroupsHtmlForSearch(int categoryId, int parentProductId, int rowIndex, int moduleInstanceId, int matrixType, HtmlTextWriter htmlWriter, CompressionGroupInformationCollection compressionGroupInformationCollection)
        {
            // Uses the same grouping as the vertical renderer: one entry per compression group id,
            // in order of first appearance.
            List<ProductCompressionGroup> compressionGroups = (from cgi in compressionGroupInformationCollection group cgi by cgi.CompressionGroup.Id into g select g.First().CompressionGroup).ToList();

            ColumnBasedVerticalMatrix.RenderCompressionGroupsStartingTags(htmlWriter);

            foreach (ProductCompressionGroup compressionGroup in compressionGroups)
            {
                ProductCompressionGroupInformation info = new ProductCompressionGroupInformation();
                info.CompressionGroup = compressionGroup;
                info.ProductCount = compressionGroupInformationCollection.Count(cgi => cgi.CompressionGroup.Id == compressionGroup.Id);
                string productIds = StringHelper.GetCommaSeparatedString(compressionGroupInformationCollection.Where(g => g.CompressionGroup.Id == compressionGroup.Id), cg => cg.ProductId);

                // rowIndex is passed by ref, so ColumnBasedVerticalMatrix can change it and the
                // next group receives the updated value.
                ColumnBasedVerticalMatrix.RenderCompressionGroup(info, htmlWriter, parentProductId, categoryId, moduleInstanceId, matrixType, ref rowIndex, productIds);

            }

            ColumnBasedVerticalMatrix.RenderCompressionGroupsEndingTags(htmlWriter);
        }

        /// <summary>
        /// Gets the category search groups.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns>Returns the Category Search GroupCollection</returns>
        private CategorySearchGroupCollection GetCategorySearchGroups(int categoryId)
        {
            // A category that is not a search category takes the search groups of the category
            // named in its ResultsEqualFilter parameter, when that parameter holds an integer.
            // Otherwise the category's own groups are returned.
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            Category category = categoryService.GetById(categoryId);
            if (!category.IsSearchCategory)
            {
                CategoryParameter resultsEqualFilterParameter = categoryService.GetCategoryParameter(category.Id, ParameterType.ResultsEqualFilter);
                int parentCategoryId = 0;

                if (resultsEqualFilterParameter != null && int.TryParse(resultsEqualFilterParameter.ParameterValue, out parentCategoryId))
                {
                    category = categoryService.GetById(parentCategoryId);
                }
            }

            return searchCategoryService.GetCategorySearchGroupsByCategoryId(category.Id);
        }

        /// <summary>
        /// Gets the search result.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <param name="contentTypeId">The content type id.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>Returns the Content Result from the manager</returns>
        [WebMethod]
        public ContentResult GetContentResult(int siteId, int contentTypeId, string searchText)
        {
            // ContentResultManager does all the work; this method passes its arguments through.
            return ContentResultManager.GetContentResult(siteId, contentTypeId, searchText);
        }

        /// <summary>
        /// Gets the valid search options.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="searchAspect">The search aspect.</param>
        /// <param name="searchOptions">The search options.</param>
        /// <param name="vendorIds">The vendor ids.</param>
        /// <returns>Returns the valid Search Option</returns>
        [WebMethod]
        public ProgressiveFilterResult GetValidSearchOptions(int categoryId, string searchText, int searchAspect, string searchOptions, string vendorIds)
        {
            // Special characters are stripped from the search text here. It is URL-decoded later,
            // when it is copied into each query.
            searchText = SearchHelper.RemoveSpecialCharacters(searchText);
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            ElasticsearchService elasticSearchService = ServiceFactory.CreateService<ElasticsearchService>();

            Category category = categoryService.GetCategory(categoryId);

            SearchOptionCollection sortedSearchOptions = new SearchOptionCollection();
            CategorySearchAspectContentCollection aspectContents = new CategorySearchAspectContentCollection();
            // searchOptions lists the ids of the options selected so far. They are loaded as
            // entities, and each carries its SearchGroupId.
            sortedSearchOptions.AddRange(searchCategoryService.GetSearchOptionsFromIdsList(searchOptions));
            aspectContents.AddRange(searchCategoryService.GetSearchAspectContentsBySearchAspectId(searchAspect));

            List<ProgressiveFilterInformation> input = new List<ProgressiveFilterInformation>();
            // One query is built per searchable group, leaving out that group's own selected
            // options, so a group's counts reflect only the other filters. With selections in
            // groups 1 and 2, the group 1 query filters by group 2's options only, and the reverse
            // for group 2.
            IEnumerable<int> groupIds = searchCategoryService.GetCategorySearchGroupsByCategoryId(categoryId).Where(x => x.Searchable).Select(x => x.SearchGroupId).Distinct();
            foreach (int groupId in groupIds)
            {
                CategorySearchInformation info = new CategorySearchInformation();
                info.SearchOptions.AddRange(sortedSearchOptions.Where(x => x.SearchGroupId != groupId));
                info.FilterVendorIds = vendorIds;
                ProgressiveFilterInformation entry = new ProgressiveFilterInformation();
                entry.ContentType = ContentType.SearchOption;
                entry.ContentId = groupId;
                entry.SearchInfo = info;
                input.Add(entry);
            }

            // The vendor query applies every selected option but no vendor filter, so the vendor
            // counts are not narrowed by the vendors already chosen.
            CategorySearchInformation vendorInfo = new CategorySearchInformation();
            vendorInfo.SearchOptions.AddRange(sortedSearchOptions);
            vendorInfo.FilterVendorIds = string.Empty;
            ProgressiveFilterInformation vendorEntry = new ProgressiveFilterInformation();
            vendorEntry.ContentType = ContentType.Vendor;
            vendorEntry.ContentId = 0;
            vendorEntry.SearchInfo = vendorInfo;
            input.Add(vendorEntry);
            // Every query shares the category, the user's country, the site index, the decoded
            // text and the aspect contents. From and Size of 0 ask for counts only, with no
            // documents.
            foreach (ProgressiveFilterInformation item in input)
            {
                item.SearchInfo.Category = category;
                item.SearchInfo.Country = SiteContext.Current.CurrentUser.Country;
                item.SearchInfo.From = 0;
                item.SearchInfo.Size = 0;
                item.SearchInfo.EnableShowInMatrixFilter = true;
                item.SearchInfo.Index = SiteContext.Current.Site.Code;
                item.SearchInfo.SearchText = HttpContext.Current.Server.UrlDecode(searchText);
                item.SearchInfo.AspectContents.AddRange(aspectContents);
                item.SearchInfo.DisableScripts = true;
            }

            List<VerticalPlatform.Elastic.Core.Data.CompositeEntities.ProgressiveFilterInformation> searchOptionData = elasticSearchService.GetValidSearchOptionAndVendorValues(input);
            ProgressiveFilterResult filterResult = new ProgressiveFilterResult();
            foreach (VerticalPlatform.Elastic.Core.Data.CompositeEntities.ProgressiveFilterInformation item in searchOptionData)
            {
                // Results come back as id-to-count pairs. Vendor pairs go to Vendors and search
                // option pairs go to SearchOptions; other content types are ignored.
                switch (item.ContentType)
                {
                    case VerticalPlatform.Elastic.Core.Data.Entities.ContentType.Vendor:
                        foreach (KeyValuePair<int, int> data in item.ValidContents)
                        {
                            ProgressiveFilterInfo info = new ProgressiveFilterInfo();
                            info.Id = data.Key;
                            info.Count = data.Value;
                            filterResult.Vendors.Add(info);
                        }

                        break;

                    case VerticalPlatform.Elastic.Core.Data.Entities.ContentType.SearchOption:
                        foreach (KeyValuePair<int, int> data in item.ValidContents)
                        {
                            ProgressiveFilterInfo info = new ProgressiveFilterInfo();
                            info.Id = data.Key;
                            info.Count = data.Value;
                            filterResult.SearchOptions.Add(info);
                        }

                        break;
                }
            }

            return filterResult;
        }

        /// <summary>
        /// Determines whether [is lead enabled] [the specified product id].
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <returns>True if the lead is enabled for products</returns>
        [WebMethod]
        public bool IsLeadEnabled(string productId)
        {
            // Returns false when the id is not an integer. Otherwise ProductService decides for
            // the current site.
            ProductService productService = ServiceFactory.CreateService<ProductService>();
            bool isLeadEnabled = false;
            int validProductId = 0;
            if (int.TryParse(productId, out validProductId))
            {
                isLeadEnabled = productService.IsProductLeadEnabledForMatrix(validProductId, SiteContext.Current.Site.Id);
            }

            return isLeadEnabled;
        }

        /// <summary>
        /// Gets the search headerauto completed results.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="size">The size.</param>
        /// <param name="maxLength">The maximum length.</param>
        /// <returns>Returns the Search HTML</returns>
        [WebMethod]
        public string GetSearchHeaderAutoCompletedResultsAsync(int siteId, string searchText, int size, int maxLength)
        {
            // This runs synchronously despite its name. Three searches start on tasks, and
            // Task.WaitAll blocks the request until all three finish.
            var info = new SiteSearchInformation();
            info.Index = ServiceFactory.CreateService<SiteService>().GetSite(siteId).Code;
            info.SearchText = searchText;
            info.Country = SiteContext.Current.CurrentUser.Country;
            // One more result than will be shown is requested, so RenderSubListItem can tell
            // whether more exist. With size 5 the search asks for 6; if 6 come back, only 5 are
            // listed and a see-more link is added.
            info.Size = size + 1;
            info.VendorIds = string.Empty;
            // The results page link carries the raw search text in its search parameter. Each
            // section adds its own srptab value below.
            string searchResultsPageUrl = UrlProvider.GenerateNavigateUrl("SearchResults", null, SiteContext.Current.Site.Id) + "?search=" + searchText;

            // All three tasks read the same info object and none of them changes it.
            var categoryTask = Task<List<SiteSearchCommonResultDocument>>.Factory.StartNew(() => GetElasticResultsCategory(info));
            var productTask = Task<List<SiteSearchCommonResultDocument>>.Factory.StartNew(() => GetElasticResults(VerticalPlatform.Core.Data.Entities.ContentType.Product, info));
            var articlesTask = Task<List<SiteSearchCommonResultDocument>>.Factory.StartNew(() => GetElasticResults(VerticalPlatform.Core.Data.Entities.ContentType.Article, info));

            Task.WaitAll(categoryTask, productTask, articlesTask);

            // The keys are the enum names. They serve both as the srptab value in the link and as
            // the input to GetContentName for the heading.
            Dictionary<string, List<SiteSearchCommonResultDocument>> allResults = new Dictionary<string, List<SiteSearchCommonResultDocument>>();
            allResults.Add(VerticalPlatform.Core.Data.Entities.ContentType.Category.ToString(), categoryTask.Result);
            allResults.Add(VerticalPlatform.Core.Data.Entities.ContentType.Product.ToString(), productTask.Result);
            allResults.Add(VerticalPlatform.Core.Data.Entities.ContentType.Article.ToString(), articlesTask.Result);

            StringWriter stringWiter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWiter);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "autoCompleteList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var item in allResults)
            {
                string type = item.Key;
                // For products, the link ends with &srptab=Product.
                string link = string.Concat(searchResultsPageUrl, "&", "srptab", "=", type);
                string name = GetContentName(item.Key);
                RenderSubListItem(item.Value, htmlWriter, name, size, link, maxLength);
            }

            htmlWriter.RenderEndTag(); // autoCompleteList
            return stringWiter.ToString();
        }

        /// <summary>
        /// Renders the sub list item.
        /// </summary>
        /// <param name="resultsList">The results list.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="contentName">Name of the content.</param>
        /// <param name="size">The size.</param>
        /// <param name="searchResultsPageUrl">The search results page URL.</param>
        /// <param name="maxLength">The maximum length.</param>
        private void RenderSubListItem(List<SiteSearchCommonResultDocument> resultsList, HtmlTextWriter htmlWriter, string contentName, int size, string searchResultsPageUrl, int maxLength)
        {
            // Writes one section: its heading, a see-more link when there are more results than
            // size, and a nested list of at most size entries with names cut to maxLength. With no
            // results it writes a No Results Found paragraph instead of entries.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "autoCompleteListItem");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.Write(contentName);
            if (resultsList.Count > size)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, searchResultsPageUrl);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(" (see more)");
                htmlWriter.RenderEndTag();

            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "autoCompleteSubList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            if (resultsList.Any())
            {
                int counter = 0;
                foreach (SiteSearchCommonResultDocument result in resultsList)
                {
                    // The loop keeps counting past size but writes nothing more, so only the first
                    // size results appear.
                    if (counter < size)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "autoCompleteSubListItem");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, result.FixedUrl);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(Truncate(result.ContentName, maxLength));
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag(); // autoCompleteSubListItem
                    }

                    counter++;
                }
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "autoCompleteNoResult");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                htmlWriter.Write("No Results Found");
                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag(); // autoCompleteSubList
            htmlWriter.RenderEndTag(); // autoCompleteListItem
        }

        /// <summary>
        /// Truncates the specified inoput.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="length">The length.</param>
        /// <returns>Returns the String</returns>
        private string Truncate(string value, int length)
        {
            // A string longer than length is cut to length characters with "..." appended, so the
            // result can be length + 3 long: "Microscope slide" with length 10 gives
            // "Microscope...". Null, empty and short strings come back unchanged.
            if (!string.IsNullOrEmpty(value) && value.Length > length)
            {
                return value.Substring(0, length) + "...";
            }

            return value;
        }

        /// <summary>
        /// Gets the name of the content.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>Returns the Content Name</returns>
        private string GetContentName(string contentType)
        {
            // Maps the enum-name keys to section headings. An unknown key gives an empty heading.
            string name = string.Empty;

            if (VerticalPlatform.Core.Data.Entities.ContentType.Article.ToString() == contentType)
            {
                name = "Articles";
            }
            else if (VerticalPlatform.Core.Data.Entities.ContentType.Product.ToString() == contentType)
            {
                name = "Products";
            }
            else if (VerticalPlatform.Core.Data.Entities.ContentType.Category.ToString() == contentType)
            {
                name = "Categories";
            }

            return name;
        }

        /// <summary>
        /// Gets the elastic results.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="info">The info.</param>
        /// <returns>Returns the List of Site Search Common Result Document </returns>
        private List<SiteSearchCommonResultDocument> GetElasticResults(VerticalPlatform.Core.Data.Entities.ContentType type, SiteSearchInformation info)
        {
            // Only Product and Article are searched here. Any other type returns the empty list
            // created above; categories go through GetElasticResultsCategory instead.
            ElasticsearchService esService = ServiceFactory.CreateService<ElasticsearchService>();
            List<SiteSearchCommonResultDocument> results = new List<SiteSearchCommonResultDocument>();
            switch (type)
            {
                case VerticalPlatform.Core.Data.Entities.ContentType.Product:
                    results = esService.SearchSiteWideFilteredProducts(info).Products;
                    break;
                case VerticalPlatform.Core.Data.Entities.ContentType.Article:
                    results = esService.SearchSiteWideFilteredArticles(info);
                    break;
            }

            return results;
        }

        /// <summary>
        /// Gets the elastic results for Category
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns>Returns the List of Site Search Common Result Document</returns>
        private List<SiteSearchCommonResultDocument> GetElasticResultsCategory(SiteSearchInformation info)
        {
            // Category hits from Elasticsearch are completed from the database. Their ids are
            // joined with commas to fetch the categories and their fixed URLs in two batch calls.
            ElasticsearchService esService = ServiceFactory.CreateService<ElasticsearchService>();
            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            FixedUrlService fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
            List<SiteSearchCommonResultDocument> results = new List<SiteSearchCommonResultDocument>();
            results = esService.SearchSiteWideFilteredCategories(info).Categories;
            string categoryIds = string.Join(",", results.Select(c => c.Id));
            Dictionary<int, Category> categories = categoryService.GetCategories(categoryIds);
            FixedUrlCollection fixedUrls = fixedUrlService.GetFixedUrls(ContentType.Category, categoryIds);
            foreach (SiteSearchCommonResultDocument result in results)
            {
                int currentId = result.Id;
                // A hit whose category is not found gets HasImage false and an empty name.
                result.HasImage = categories.ContainsKey(currentId) ? categories[currentId].HasImage : false;
                result.ContentName = categories.ContainsKey(currentId) ? categories[currentId].Name : string.Empty;
                // The URL comes from the first fixed URL whose ContentId equals the hit's id.
                result.FixedUrl = fixedUrls.FirstOrDefault(f => f.ContentId == currentId).Url;
            }

            return results;
        }
    }
}
