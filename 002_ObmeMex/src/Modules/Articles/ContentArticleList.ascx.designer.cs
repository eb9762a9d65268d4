namespace ObmeMex.Modules.Articles
{
    public partial class ContentArticleList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divTitle;

        protected global::System.Web.UI.WebControls.PlaceHolder phArticleList;
    }
}
