namespace ObmeMex.Modules.ProductDetail
{
    public partial class SelectedProducts
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl promptSpan;

        protected global::System.Web.UI.WebControls.HyperLink lnkSelProAction;

        protected global::System.Web.UI.WebControls.HyperLink lnkSelProCompare;

        protected global::System.Web.UI.WebControls.HyperLink clearSelectedProducts;

        protected global::System.Web.UI.WebControls.HiddenField hdnCategoryId;
    }
}
