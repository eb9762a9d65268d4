namespace ObmeMex.Modules.Articles
{
    public partial class AuthorProfile
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProfileImg;

        protected global::System.Web.UI.WebControls.Image authorProfileImg;

        protected global::System.Web.UI.WebControls.PlaceHolder renderAuthorItems;
    }
}
