namespace ObmeMex.Modules.Page
{
    public partial class ContentSharing
    {
        /// <summary>
        /// divContentSharing control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContentSharing;

        /// <summary>
        /// ltlContentSharing control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal ltlContentSharing;

        /// <summary>
        /// hdnContentId control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnContentId;

        /// <summary>
        /// hdnPrivacyPolicy control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnPrivacyPolicy;

        /// <summary>
        /// hdnUserInfo control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnUserInfo;

        /// <summary>
        /// hdnContentUrl control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnContentUrl;

        /// <summary>
        /// hdnContentType control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnContentType;
    }
}
