/*
 * Runs a feedback form that emails the visitor's message to an address taken from module settings.
 * Load optionally shows the request error code together with its HMAC, prefills the subject from a
 * category given by catid, and fills the sender with the signed-in user's email. The Send button
 * checks the code, builds an HTML-encoded body, sends it and swaps the form for a thank-you panel.
 * The OK button redirects to the category page or the home page. _categoryId and
 * _includeRequestErrorCode are set early in each request and read by both click handlers.
 */
using System;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Feedback
{
    public partial class Feedback : ModuleBase
    {
        private readonly EmailService _emailService = ServiceFactory.CreateService<EmailService>();
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private readonly UserService _userService = ServiceFactory.CreateService<UserService>();
        /// <summary>
        /// Set on every request, postbacks included, because btnOK_Click reads it to choose where
        /// to redirect.
        /// </summary>
        private int _categoryId;
        private bool _includeRequestErrorCode;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Read in Init so that Load and the click handlers see the same flag.
            _includeRequestErrorCode = GetBooleanSetting("IncludeAccessCode");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            DisplayRequestErrorCode();

            ltlBodyMessage.Text = GetSetting("FeedbackMessage", string.Empty);

            // Check whether a category ID was passed to the module...
            if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
                if (int.TryParse(Request.QueryString["catid"], out _categoryId))
                    if (!IsPostBack)
                    {
                        var category = _categoryService.GetById(_categoryId);
                        if (category != null)
                            txtSubject.Text = category.Name;
                    }

            // This also runs on postbacks, and Load comes before the click handler. So for a
            // signed-in user with a stored record, the sender field holds that email when
            // btnSend_Click reads it.
            DisplayUserEmail();
        }

        private void DisplayRequestErrorCode()
        {
            if (_includeRequestErrorCode)
            {
                requestErrorCodePanel.Visible = true;
                var requestErrorCode = SiteContext.Current.RequestInfoAccessCode;
                // Only on the first load are the code and its HMAC placed in the form. On
                // postback, ValidateRequestErrorCode recomputes the HMAC of the submitted code; an
                // edited code no longer matches the hidden value.
                if (!string.IsNullOrWhiteSpace(requestErrorCode) && !IsPostBack)
                {
                    var key = Configuration.AccessCodeHMACSecretKey;
                    var hashedKey = _siteService.GetHmacKey(requestErrorCode, key);
                    requestErrorCodeTextBox.Text = requestErrorCode;
                    requestErrorCodeHMACHiddenField.Value = hashedKey;
                }
            }
        }

        protected void btnSend_Click(object sender, EventArgs e)
        {
            var recipientAddress = GetSetting("FeedbackEmailAddress", string.Empty);
            var thankYouMessage = GetSetting("FeedbackThankYouMessage", string.Empty);
            var sent = false;
            var hideThankYouMessage = false;

            var senderAddress = txtFrom.Text.Trim();
            var subject = txtSubject.Text.Trim();
            var message = string.Empty;
            if (_includeRequestErrorCode)
            {
                // If the code check is on and fails, hideThankYouMessage blocks sending below and
                // the error label is shown instead.
                if (ValidateRequestErrorCode())
                {
                    // The code is HTML-encoded and ends with <br/>, because the body is assembled
                    // as HTML together with the encoded message.
                    var securityToken = "Request Error Code : " + HttpUtility.HtmlEncode(requestErrorCodeTextBox.Text) + "<br/>";
                    message += securityToken;
                }
                else
                {
                    lblError.Text = "Invalid request error code";
                    lblError.Visible = true;
                    hideThankYouMessage = true;
                }
            }
            message += HttpUtility.HtmlEncode(txtMessage.Text.Trim());

            // Any empty field or a failed code check skips sending entirely.
            if (!string.IsNullOrEmpty(recipientAddress) &&
                !string.IsNullOrEmpty(senderAddress) &&
                !string.IsNullOrEmpty(subject) &&
                !string.IsNullOrEmpty(message) &&
                !hideThankYouMessage)
            {
                try
                {
                    var from = new MailAddress(senderAddress);
                    var recipientCollection = new MailAddressCollection();
                    var recipient = new MailAddress(recipientAddress);
                    recipientCollection.Add(recipient);
                    // The site name is appended, so subject "Question" on site "S" becomes
                    // "Question: S".
                    subject = string.Format("{0}: {1}", subject, SiteContext.Current.Site.Name);
                    _emailService.SendMail(from, recipientCollection, subject, message, true, true, null);
                    sent = true;
                }
                catch (ModuleException ex)
                {
                    Log.Error(ex);
                    lblError.Text = "Error. Can't send the mail";
                    lblError.Visible = true;
                }

                if (sent)
                {
                    dvContent.Visible = false;
                    dvMessage.Visible = true;
                    var defaultMessage = "Thank you for contacting " + SiteContext.Current.Site.Name + ".";
                    // Falls back to a default naming the site when no thank-you message is
                    // configured.
                    ltlThankYouMessage.Text = string.IsNullOrEmpty(thankYouMessage) ? defaultMessage : thankYouMessage;
                }
            }
        }

        protected void btnOK_Click(object sender, EventArgs e)
        {
            // Goes back to the category from catid when one was given, otherwise to the home page.
            // The return keeps the home-page redirect from also running.
            if (_categoryId > 0)
            {
                RedirectToMatrixPage();
                return;
            }

            RedirectToHomePage();
        }

        private bool ValidateRequestErrorCode()
        {
            var key = Configuration.AccessCodeHMACSecretKey;
            // Recomputes the HMAC of the submitted code with the configured key and compares it,
            // using an invariant-culture comparison, with the value issued on the first load.
            return string.Equals(_siteService.GetHmacKey(requestErrorCodeTextBox.Text, key), requestErrorCodeHMACHiddenField.Value,
                StringComparison.InvariantCulture);
        }

        private void RedirectToHomePage()
        {
            var homepageUrl = UrlProvider.GenerateHomepageUrl();
            Response.Redirect(homepageUrl);
        }

        private void RedirectToMatrixPage()
        {
            // Builds the category page URL from the catid value kept in _categoryId.
            var matrixPageUrl = GenerateNavigateUrl(ContentType.Category, _categoryId);
            Response.Redirect(matrixPageUrl);
        }

        private void DisplayUserEmail()
        {
            var securityManager = new SecurityManager();
            var userId = securityManager.UserId;
            if (userId > 0)
            {
                var publicUser = _userService.GetPublicUser(userId);
                if (publicUser != null)
                    txtFrom.Text = publicUser.Email;
            }
        }
    }
}
