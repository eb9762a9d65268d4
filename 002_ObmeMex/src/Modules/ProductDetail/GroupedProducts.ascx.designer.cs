namespace ObmeMex.Modules.ProductDetail
{
    public partial class GroupedProducts
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divGroupedProducts;

        protected global::System.Web.UI.WebControls.Literal ltlGroupedProducts;
    }
}
