namespace ObmeMex.Containers.ProviderContainer
{
    public partial class ProviderContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHeader;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;
    }
}
