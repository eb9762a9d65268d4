namespace ObmeMex.Modules.Articles
{
    public partial class CategoryBrowser
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phCategories;
    }
}
