namespace ObmeMex.Modules.CategoryModules
{
    public partial class RelatedCategories
    {
        protected global::System.Web.UI.WebControls.Literal relatedCategoryLiteral;
    }
}
