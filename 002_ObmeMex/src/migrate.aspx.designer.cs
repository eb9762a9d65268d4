namespace ObmeMex
{
    public partial class migrate
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
