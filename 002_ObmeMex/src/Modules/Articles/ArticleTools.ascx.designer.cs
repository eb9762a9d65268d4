namespace ObmeMex.Modules.Articles
{
    public partial class ArticleTools
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl liEmailButton;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl liPrintButton;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Bookmark;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ShareThisPage;

        protected global::System.Web.UI.WebControls.HiddenField hdnArticleId;

        protected global::System.Web.UI.WebControls.HiddenField hdnPrivacyPolicy;

        protected global::System.Web.UI.WebControls.HiddenField hdnUserInfo;
    }
}
