namespace ObmeMex.Modules.Header
{
    public partial class SubHomes
    {
        protected global::System.Web.UI.WebControls.Literal ltlSubHomeMenu;
    }
}
