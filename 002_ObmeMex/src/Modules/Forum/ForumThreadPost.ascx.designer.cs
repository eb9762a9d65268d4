namespace ObmeMex.Modules.Forum
{
	public partial class ForumThreadPost
	{
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divTopicRow;
		protected global::System.Web.UI.WebControls.Literal ltlTopic;
		protected global::System.Web.UI.WebControls.DropDownList ddlTopic;
		protected global::System.Web.UI.WebControls.Literal ltlSubject;
		protected global::System.Web.UI.WebControls.TextBox txtSubject;
		protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvSubject;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divPostRow;
		protected global::System.Web.UI.WebControls.TextBox txtBody;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl receiveEmail;
		protected global::System.Web.UI.WebControls.Literal ltlReceiveEmail;
		protected global::System.Web.UI.WebControls.CheckBox chkReceiveEmail;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl recaptchaControl;
		protected global::System.Web.UI.WebControls.Label lblCaptchaValidateMessage;
		protected global::System.Web.UI.WebControls.Button btnSave;
		protected global::System.Web.UI.WebControls.Button btnSaveThreadPost;
		protected global::System.Web.UI.WebControls.Button btnCancel;
	}
}
