namespace ObmeMex.Modules.Login
{
    public partial class PasswordProtected
    {
        protected global::System.Web.UI.WebControls.Literal ltlTitle;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.HiddenField hdnFixedUrlId;
        protected global::System.Web.UI.WebControls.HiddenField hdnMessage;
    }
}
