namespace ObmeMex.Modules.Header
{
    public partial class HeaderTitle
    {
        protected global::System.Web.UI.WebControls.Literal ltlHeaderTitle;
    }
}
