namespace ObmeMex.Modules.Feedback
{
    public partial class Feedback
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl content;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvContent;
        protected global::System.Web.UI.WebControls.Literal ltlBodyMessage;
        protected global::System.Web.UI.WebControls.TextBox txtFrom;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFrom;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator revEmail;
        protected global::System.Web.UI.WebControls.TextBox txtSubject;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvSubject;
        protected global::System.Web.UI.WebControls.TextBox txtMessage;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvMessage;
        protected global::System.Web.UI.WebControls.Panel requestErrorCodePanel;
        protected global::System.Web.UI.WebControls.TextBox requestErrorCodeTextBox;
        protected global::System.Web.UI.WebControls.HiddenField requestErrorCodeHMACHiddenField;
        protected global::System.Web.UI.WebControls.Button btnSend;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvMessage;
        protected global::System.Web.UI.WebControls.Literal ltlThankYouMessage;
        protected global::System.Web.UI.WebControls.Button btnOk;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl msgContent;
    }
}
