namespace ObmeMex.Containers.DefaultContainer
{
    public partial class DefaultContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHeader;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;
    }
}
