namespace ObmeMex.Modules.CategoryModules
{
    public partial class CategoryQuickLinks
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl quickLinksHtml;
    }
}
