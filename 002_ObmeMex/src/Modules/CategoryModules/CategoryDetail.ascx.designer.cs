namespace ObmeMex.Modules.CategoryModules
{
    public partial class CategoryDetail
    {
        protected global::System.Web.UI.WebControls.Literal categoryDescriptionLiteral;
    }
}
