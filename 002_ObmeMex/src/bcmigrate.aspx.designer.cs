namespace ObmeMex
{
    public partial class bcmigrate
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
