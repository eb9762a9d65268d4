namespace ObmeMex.Containers.TabContainer
{
    public partial class TabContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl stylesheet;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabHeaderList;

        protected global::System.Web.UI.WebControls.Label ltlTabQuote;

        protected global::System.Web.UI.WebControls.PlaceHolder phTab;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabContentList;

        protected global::System.Web.UI.WebControls.PlaceHolder phTabContent;
    }
}
