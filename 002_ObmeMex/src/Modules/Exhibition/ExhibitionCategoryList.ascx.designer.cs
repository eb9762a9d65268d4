namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionCategoryList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl exhibitionCategoryList;
    }
}
