/*
 * Hosts a login form, a password reset form and a configurable registration form on one control.
 * The urfd query value, parsed in OnInit, picks which sections OnLoad shows, and a value other
 * than None also makes the reset and register sections ignore their module settings. Login checks
 * the password pattern, the credentials and the lock state, records the attempt, sets an auth
 * cookie and redirects. Registration adds password rules to the base form validation, saves the
 * user, signs them in and emails them. Password reset stores a generated key on the login and
 * emails a link carrying it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Security;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.UI.Forms.Controls;
using VerticalPlatform.UI.Forms.Controls.Components;
using VerticalPlatform.UI.Forms.Core;
using VerticalPlatform.UI.Forms.FormComponents;
using MelraDex.Web;
using Page = System.Web.UI.Page;
using Form = VerticalPlatform.UI.Forms.Core.Form;

namespace ObmeMex.Modules.Login
{
    public partial class LoginRegister : BaseForm     
    {
        #region Private Variables

        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private Form _form;
        private UserRegistrationPageFormsDisplay _userRegistrationPageFormsDisplay;
        /// <summary>
        /// Becomes true only when urfd parses to a value other than None; RenderPasswordResetModule
        /// and RenderRegisterModule then show their sections whatever their module settings say.
        /// </summary>
        private bool _prioritizeQueryStringFormsDisplaSettings = false;
        private const string JavascriptKey = "RegistrationForm";

        #endregion

        #region Overrided methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
          
            // Read in OnInit so the display choice is already set when OnLoad switches on it.
            LoadQueryStringParameters();
        }

        private void LoadQueryStringParameters()
        {
            var urfdQs = Request.QueryString["urfd"];
            if (!string.IsNullOrWhiteSpace(urfdQs))
            {
                // The return value is ignored; on a failed parse TryParse leaves the field at the
                // enum's zero value.
                Enum.TryParse<UserRegistrationPageFormsDisplay>(urfdQs, out _userRegistrationPageFormsDisplay);
                if (_userRegistrationPageFormsDisplay != UserRegistrationPageFormsDisplay.None)
                {
                    _prioritizeQueryStringFormsDisplaSettings = true;
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Named values render fixed sets of sections, and any other value falls to the default
            // branch, which tests each flag on its own. For example, a value whose bits include
            // LoginFormOnly and RegisterOnly but not PasswordResetOnly shows only the login and
            // register sections.
            switch (_userRegistrationPageFormsDisplay)
            {
                // None renders the same calls as All, but because the priority flag is false here,
                // the reset and register sections still depend on their module settings.
                case UserRegistrationPageFormsDisplay.None:
                    RenderLoginForm();
                    ChangeForgotPasswordText();
                    RenderPasswordResetModule();
                    RenderRegisterModule();
                    break;

                case UserRegistrationPageFormsDisplay.LoginFormOnly:
                    RenderLoginForm();
                    break;

               case UserRegistrationPageFormsDisplay.PasswordResetOnly:
                    ChangeForgotPasswordText();
                    RenderPasswordResetModule();
                    break;

               case UserRegistrationPageFormsDisplay.RegisterOnly:
                    RenderRegisterModule();
                    break;

               case UserRegistrationPageFormsDisplay.All:
                    RenderLoginForm();
                    ChangeForgotPasswordText();
                    RenderPasswordResetModule();
                    RenderRegisterModule();
                    break;

                default:    
                    if(_userRegistrationPageFormsDisplay.HasFlag(UserRegistrationPageFormsDisplay.LoginFormOnly))
                    {
                        RenderLoginForm();
                    }

                    if (_userRegistrationPageFormsDisplay.HasFlag(UserRegistrationPageFormsDisplay.PasswordResetOnly))
                    {
                        ChangeForgotPasswordText();
                        RenderPasswordResetModule();
                    }

                    if (_userRegistrationPageFormsDisplay.HasFlag(UserRegistrationPageFormsDisplay.RegisterOnly))
                    {
                        RenderRegisterModule();
                    }

                    break;
            }
        }

        private void ChangeForgotPasswordText()
        {
             // The site name is looked up by SiteId each time this runs.
             lblforgotPasswordText.Text = "Please enter the same email that you use to receive your " + _siteService.GetSite(SiteId).Name + " newsletters and Digital Editions.";
        }
        #endregion

        #region Public Methods

        protected override void Submit()
        {          
            // The override below adds password checks to the base form result.
            bool validationResult = ValidateAndReadPostBackData();
            var userRegistrationSuccess = false;
            if (validationResult)
            {
                EmailService emailService = ServiceFactory.CreateService<EmailService>();

                PublicUser user = new PublicUser();
                user.SiteId = SiteId;
                user.Email = _userEmail;
                user.Enabled = true;

                PublicUserLogin login = new PublicUserLogin();
                login.SiteId = SiteId;
                login.Email = _userEmail;
                // Only the hashed password is stored on the login; the plain value is still passed
                // to the welcome email after saving.
                login.Password = _userService.HashPassword(_userPassword);

                var publicUserInfo = new PublicUserInformation()
                {
                    User = user,
                    Login = login,
                    Profile = _userProfile,

                };
            
                // Extra field answers from the registration form are saved with the user record.
                publicUserInfo.Fields.AddRange(_userFieldInformationCollection);

                // The cookie is set only after saving returns without an exception, and the
                // success flag is set last, so either caught failure leaves it false.
                try
                {
                    _userService.SaveUserRegistration(publicUserInfo);
                    SecurityManager securityManager = new SecurityManager(publicUserInfo.User, publicUserInfo.Profile);
                    securityManager.SetAuthenticatedCookie(false);
                    userRegistrationSuccess = true;
                }
                catch (DataException)
                {
                    lblRegisterMessage.Text = "Error occurred while creating user details. Please contact site administrator.";
                }
                catch (VerticalPlatform.Core.Services.ServiceException ex)
                {
                     // Service errors are shown as a client-side page error, with the message
                     // HTML-encoded before it is placed in the script.
                     var jsCode = "VP.Forms.BaseForm.ShowPageError('" + HttpUtility.HtmlEncode(ex.Message) + "');";
                    SiteContext.Current.PageScripts.Add(JavascriptKey + "_regstration", jsCode);
                }
                // The welcome email and the redirect happen only after a successful save.
                if (userRegistrationSuccess)
                {
                    string appPath = Request.Url.Scheme + "://" + Request.Url.Authority + UrlProvider.GenerateNavigateUrl("UserProfile", null, SiteContext.Current.Site.Id);
                    emailService.EmailRegisteredUser(login, appPath, _userPassword);
                    RedirectToActualUrl();
                }
                else
                {
                    // On a failed save the register tab is selected again on the client, so the
                    // user stays on the form that failed.
                    Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "VP.Forms.LoginRegister.SelectTab", "$(document).ready(function() {VP.Forms.LoginRegister.ShowRegisterTab();});", true);
                }
            }
            else
            {
                // The message is prepended to the form list on the client when validation fails.
                Page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "VP.Forms.LoginRegister.UserValidationError", "$(\".formList\").prepend(\"<li id='errorMessage'>Validation Failed.</li>\")", true);
            }
        }


        protected override bool ValidateAndReadPostBackData()
        {
            // Each check below can only turn the result to false and never back to true, so a
            // failure from the base form always stands.
            bool validationResult = base.ValidateAndReadPostBackData();

            if (string.IsNullOrEmpty(_userPassword) || string.IsNullOrEmpty(_userConfirmPassword))
            {
                validationResult = false;
            }
            // The password pattern comes from app settings; ValidatePasswordRegex decides what an
            // absent setting means.
            string signUpPwdRegEx = ConfigurationManager.AppSettings["UserCreateNewPasswordRegex"];
            if (!_userService.ValidatePasswordRegex(_userPassword, signUpPwdRegEx))
            {
                validationResult = false;
            }
            // Plain string equality, so the confirmation must match the password exactly,
            // including case.
            if (_userPassword != _userConfirmPassword)
            {
                validationResult = false;
            }
            return validationResult;
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            bool isAuthenticated = false;
            bool isAccountLocked = false;
            // The email is trimmed before the lookup, and logins are looked up per site.
            PublicUserLogin login = _userService.GetPublicUserLogin(txtEmail.Text.Trim(), SiteId);
            SiteParameter oldAttemptCountParameter = _siteService.GetSiteParameter(SiteId, ParameterType.OldAttemptCount);
            SiteParameter attemptCountParameter = _siteService.GetSiteParameter(SiteId, ParameterType.AttemptCount);
            SiteParameter accountLockEMailParameter = _siteService.GetSiteParameter(SiteId, ParameterType.AccountLockEMail);
            // Both counts stay zero when their parameter is missing or not an integer, and they
            // are passed unchanged to UpdateLastLoginAttempt on both success and failure.
            int oldAttemptCount = 0, attemptCount = 0;
            if (oldAttemptCountParameter != null)
            {
                int.TryParse(oldAttemptCountParameter.ParameterValue, out oldAttemptCount);
            }
            if (attemptCountParameter != null)
            {
                int.TryParse(attemptCountParameter.ParameterValue, out attemptCount);
            } 

            if (login != null)
            {
                string signInPwdRegEx = ConfigurationManager.AppSettings["UserLoginWithExistingPasswordRegex"];
                string userPassword = txtPassword.Text.Trim();
                // The conditions are evaluated left to right: Authenticate runs only if the
                // pattern matches. A locked account fails even with the right password and is
                // recorded as a failed attempt.
                if (_userService.ValidatePasswordRegex(userPassword, signInPwdRegEx) && _userService.Authenticate(login, userPassword) && !login.IsLocked)
                {
                    var profile = _userService.GetUserProfile(login.PublicUserId);
                    var userDetail = login.Email;
                    // The first name is preferred as the display detail; otherwise the email is
                    // used.
                    if (profile != null && !string.IsNullOrEmpty(profile.FirstName))
                    {
                        userDetail = profile.FirstName;
                    }

                    SecurityManager securityManager = new SecurityManager(login.PublicUserId, SiteId, userDetail);
                    isAuthenticated = true;
                    securityManager.SetAuthenticatedCookie(false);
                    _userService.UpdateLastLoginAttempt(true, login.Email, SiteId, oldAttemptCount, attemptCount);

                    RedirectToActualUrl();
                }
                else
                {
                    // A failed attempt is recorded, and a true result means the account is
                    // locked, so a lock message replaces the generic one.
                    if (_userService.UpdateLastLoginAttempt(false, login.Email, SiteId, oldAttemptCount, attemptCount))
                    {
                        // The site's own lock-contact parameter takes priority over the app
                        // setting.
                        string mail = (accountLockEMailParameter == null) ? ConfigurationManager.AppSettings["AccountLockedContactEmail"] : accountLockEMailParameter.ParameterValue;
                        lblMessage.Text = "Your account has been locked because of too many wrong attempts.  Please send an email to " + mail;
                        isAccountLocked = true;
                    }
                }
            }
            // An unknown email and a wrong password that does not lock end with the same message.
            if (!isAuthenticated && !isAccountLocked)
            {
                lblMessage.Text = "Not a valid user.";
            }
        }

        private void RedirectToActualUrl()
        {
            string actualUrl = Request.QueryString["ru"];

            // A ru value that IsLocalUrl rejects is replaced by the home page url before
            // redirecting.
            if (!UrlProvider.IsLocalUrl(actualUrl, SiteContext.Current.Site.Id))
            {
                actualUrl = UrlProvider.GenerateHomepageUrl();
            }

            Response.Redirect(actualUrl);
        }
        private void RenderPasswordResetModule()
        {
            /* This is to maintain legacy -- previously there is no switch to show/hide the reset password module. */
            string showPasswordReset = this.GetSetting("DisplayLoginRegisterPasswordReset", "False");
            // The setting must equal "True" exactly, so any other spelling hides the section
            // unless the query string takes priority.
            if (_prioritizeQueryStringFormsDisplaSettings || (showPasswordReset == "True"))
            {
                divPasswordReset.Visible = true;
            }
            else
            {
                divPasswordReset.Visible = false;
            }
        }
        private void RenderLoginForm()
        {
        loginForm.Visible = true;
        }
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            UserService userService = ServiceFactory.CreateService<UserService>();
            // Unlike the login button, this lookup uses the email text without trimming.
            PublicUserLogin login = userService.GetPublicUserLogin(txtForgotPasswordEmail.Text, SiteId);
            if (login != null)
            {
                EmailService emailService = ServiceFactory.CreateService<EmailService>();
                // The generated value is used as the reset key. It is saved on the login with a
                // timestamp before being appended as pwrk, so the emailed link carries the saved
                // key.
                string randomPassword = userService.GenerateRandomPassword();
                string resetPasswordUrl = Request.Url.Scheme + "://" + Request.Url.Authority + UrlProvider.GenerateNavigateUrl("PasswordReset", null, SiteContext.Current.Site.Id);
                string rootUrl = Request.Url.Scheme + "://" + Request.Url.Authority + "/" + Request.ApplicationPath;
                login.PasswordResetKey = randomPassword;
                login.PasswordResetTimestamp = DateTime.Now;
                userService.SavePublicUserLogin(login);
                resetPasswordUrl = resetPasswordUrl + "?pwrk=" + login.PasswordResetKey;
                emailService.EmailResetPassword(login, rootUrl, resetPasswordUrl);
                // The entered email is HTML-encoded because user input is echoed into the label.
                lblResetMessage.Text = "Your password reset details sent to " + HttpUtility.HtmlEncode(txtForgotPasswordEmail.Text) + ".";
            }
            else
            {
                lblResetMessage.Text = "No matching user found.";
            }
        }

        private void RenderRegisterModule()
        {
            // As with the reset section, only the exact string "True" shows registration unless
            // the query string takes priority.
            string showRegister = this.GetSetting("LoginRegisterModuleIsShowRegisterLink", "False");
            
            if (_prioritizeQueryStringFormsDisplaSettings || (showRegister == "True"))
            {
                // Registration fields come from a site parameter; without it nothing is rendered
                // into phRegister, and the register tab stays visible.
                SiteParameter parameter = _siteService.GetSiteParameter(SiteId, ParameterType.UserRegistrationFieldsV2);
                if (parameter != null)
                {
                    // The placeholder and paging mode are set before RenderForm is called.
                    _form = Form.Deserialize(parameter.ParameterValue);
                    FormPlaceholder = phRegister;
                    IsClientSidePaging = false;

                    // render form
                    RenderForm(_form, 0);

                }
            }
            else
            {
                // Hide Register tab if user registration module is removed from page.
                liRegister.Visible = false;
            }
        }

        protected override void AddEmailValidation(TextBox txtControl, string listId)
        {
            // Replaces the base email validation with a blur handler that receives the textbox's
            // client id and the list id.
            txtControl.Attributes.Add("onblur", "VP.Forms.LoginRegister.CheckEmail('" + txtControl.ClientID + "','" + listId + "')");
        }

        #endregion

    }
}
