/*
 * Lets a user set a new password from a reset link. OnLoad requires the pwrk query-string key and
 * reads the password regex and its message from app settings. The OK handler looks up the login by
 * e-mail within the current site and then checks, in order, that a reset timestamp exists and is
 * within the configured number of days, that the stored key equals the link's key, and that both
 * password entries match and pass the regex. Each failed check writes a message to ltlMessage and
 * stops. Only when all checks pass is the hashed password saved and the user sent home. The class
 * also supplies page metadata, building a default record when none is stored.
 */
#region Using Directives
using System;
using System.Configuration;
using System.Globalization;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
#endregion

namespace ObmeMex.Modules.User
{
    public class PasswordReset : ModuleBase, IContentMetadataProvider
    {
        protected TextBox txtEmail;
        protected RequiredFieldValidator rfvEmail;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected Literal LiteralPasswordMsg;
        protected TextBox txtPassword;
        protected RequiredFieldValidator rfvPassword;
        protected TextBox txtConfirmPass;
        protected RequiredFieldValidator rfvConfirmPass;
        protected CompareValidator cvConfirmPassword;
        protected Literal ltlMessage;
        protected Button btnOk;
        protected Button btnCancel;

        /// <summary>
        /// Both services are created when the control is constructed, before OnLoad runs.
        /// </summary>
        private VerticalPlatform.Core.Services.UserService _userService =
                ServiceFactory.CreateService<VerticalPlatform.Core.Services.UserService>();

        private VerticalPlatform.Core.Services.ContentService _contentService =
            ServiceFactory.CreateService<VerticalPlatform.Core.Services.ContentService>();
        /// <summary>
        /// OnLoad refills this from the query string on every request, so on postback btnOk_Click
        /// compares the stored key against the link's value.
        /// </summary>
        string _passwordResetKey = string.Empty;

        /// <summary>
        /// Stays empty when UserCreateNewPasswordRegex is absent, and ValidatePassword then passes
        /// the empty pattern to the service.
        /// </summary>
        private string _regexPattern = string.Empty;
        private string _passwordValidationMsg = string.Empty;

        #region Overriden methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // load this page only when a password reset key is given.
            if (!string.IsNullOrEmpty(Request.QueryString["pwrk"]))
            {
                _passwordResetKey = Request.QueryString["pwrk"];
            }
            else
            {
                // Without a key the module throws on load, so the form is never processed.
                throw new ModuleException("Password reset key is not specified.");
            }

            if (ConfigurationManager.AppSettings["UserCreateNewPasswordRegex"] != null)
            {
                _regexPattern = ConfigurationManager.AppSettings["UserCreateNewPasswordRegex"];
            }
            // The message is read without a null check, so a missing setting assigns null to
            // LiteralPasswordMsg.
            _passwordValidationMsg = ConfigurationManager.AppSettings["UserCreateNewPasswordMessage"];

            //Show the validation text on password setting
            ltlMessage.Visible = true;
            LiteralPasswordMsg.Text = _passwordValidationMsg;
        }
        #endregion

        #region Events

        protected void btnOk_Click(object sender, EventArgs e)
        {
            // The e-mail is trimmed before the lookup.
            string email = txtEmail.Text.Trim();
            PublicUserLogin userLogin =
                _userService.GetPublicUserLogin(email, SiteContext.Current.Site.Id);
            if (userLogin == null)
            {
                ltlMessage.Text = "User not exist.";
                ltlMessage.Visible = true;
                return;
            }
            // check reset key expire.
            if (IsPasswordResetPeriodExpired(userLogin.PasswordResetTimestamp))
            {
                // Expiry is checked before the key, so an expired link reports expiry even when
                // its key is also wrong.
                ltlMessage.Text = "Password reset key has expired.";
                ltlMessage.Visible = true;
                return;
            }

            // check reset key is equal to the key in email.
            if (userLogin.PasswordResetKey != _passwordResetKey)
            {
                ltlMessage.Text = "Invalid password reset key.";
                ltlMessage.Visible = true;
                return;
            }

            //validate password meets complexity requirements and passsword equals confirmed password.
            string password = txtPassword.Text.Trim();
            string confirmPassword = txtConfirmPass.Text.Trim();
            // Both entries are trimmed before they are compared and hashed, so leading or trailing
            // spaces never reach the stored hash.
            if (!ValidatePassword(password, confirmPassword))
                return;
            // update password with new one .
            userLogin.Password = _userService.HashPassword(password);
            // The hash is set on the loaded login before ResetPublicUserPassword persists it.
            // Response.Redirect then ends the request.
            _userService.ResetPublicUserPassword(userLogin);

            Response.Redirect(UrlBuilder.GetHomePageUrl());
        }

        /// <summary>
        /// Method is used to verify if the password reset period is expired.
        /// </summary>
        /// <param name="passwordResetTimeStamp">Reset Timestamp for password.</param>
        /// <returns>Flag to validate if the reset password is expired or not.</returns>
        private bool IsPasswordResetPeriodExpired(DateTime? passwordResetTimeStamp)
        {
            // A login with no reset timestamp counts as expired, so a reset cannot go ahead
            // without one.
            if (!passwordResetTimeStamp.HasValue)
            {
                return true;
            }

            // For a timestamp T and the default "7", the key is valid until T plus seven days;
            // from then on the method returns true. A value of "0.5" gives twelve hours, and a
            // non-numeric setting makes double.Parse throw.
            var expiryPeriod = GetSetting("PasswordResetExpireDates", "7"); // default expiry day is 7.
            if (passwordResetTimeStamp.Value.AddDays(double.Parse(expiryPeriod, CultureInfo.InvariantCulture)) > DateTime.Now)
            {
                return false;
            }
            return true;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(UrlBuilder.GetHomePageUrl());
        }
        #endregion

        #region Private helper methods

        //Validates the password entered
        private bool ValidatePassword(string password, string confirmPassword)
        {
            // An empty or mismatched entry is reported before the regex is tried, so the
            // complexity message only appears when both fields match.
            bool returnValue = false;

            if (!String.IsNullOrEmpty(password) && !String.IsNullOrEmpty(confirmPassword)
                && password == confirmPassword)
            {
                if (_userService.ValidatePasswordRegex(password, _regexPattern))
                {
                    returnValue = true;
                }
                else
                {
                    ltlMessage.Text = "The password you entered does not meet the complexity requirements above.";
                    ltlMessage.Visible = true;
                }
            }
            else
            {
                ltlMessage.Text = "The password and confirm password fields do not match.";
                ltlMessage.Visible = true;
            }
            return returnValue;
        }
        #endregion

        #region Content Meta Data

        /// <summary>
        /// Gets the ContentMetaData, creating a default one when none is stored.
        /// </summary>
        /// <returns>Returns the ContentMetaData.</returns>
        public ContentMetadata GetContentMetadata()
        {
            // Looked up by the PasswordReset content type and this page's id. The fallback record
            // is built in memory and is not saved by this method.
            ContentMetadata metadata = _contentService.GetContentMetadata((int)ContentType.PasswordReset, PageId);
            if (metadata == null)
            {
                metadata = new ContentMetadata();
                metadata.SiteId = SiteId;
                metadata.ContentType = ContentType.PasswordReset;
                metadata.ContentId = SiteContext.Current.CurrentPage.Id;
                metadata.Description = "Password reset";
                metadata.Enabled = true;
                metadata.ReferrerType = MetaReferrerPolicyType.NoReferrerWhenDowngrade;
            }
            return metadata;
        }
        #endregion
    }
}
