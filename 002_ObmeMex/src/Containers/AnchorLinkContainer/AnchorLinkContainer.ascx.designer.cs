namespace ObmeMex.Containers.AnchorLinkContainer
{
    public partial class AnchorLinkContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHeader;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;

        protected global::System.Web.UI.WebControls.PlaceHolder AnchorLinkParentContainer;

        protected global::System.Web.UI.WebControls.PlaceHolder AnchorLinkContent;
    }
}
