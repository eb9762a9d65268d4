namespace ObmeMex.Containers.PrimaryContainer
{
    public partial class PrimaryContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;

        protected global::System.Web.UI.WebControls.PlaceHolder phDescription;
    }
}
