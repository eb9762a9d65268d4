namespace ObmeMex.Modules.Login
{
    public partial class LoginRegister
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl liRegister;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl login;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl loginForm;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divPasswordReset;
        protected global::System.Web.UI.WebControls.Label lblforgotPasswordText;
        protected global::System.Web.UI.WebControls.TextBox txtForgotPasswordEmail;
        protected global::System.Web.UI.WebControls.Button btnForgotPassword;
        protected global::System.Web.UI.WebControls.Label lblResetMessage;
        protected global::System.Web.UI.WebControls.PlaceHolder phRegister;
        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentPage;
        protected global::System.Web.UI.WebControls.Label lblRegisterMessage;
    }
}
