namespace ObmeMex.Containers.SearchResultContainer
{
    public partial class SearchResultContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHeader;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;
    }
}
