namespace ObmeMex.Modules.ProductDetail
{
    public partial class ProductRating
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProductRating;

        protected global::System.Web.UI.WebControls.Literal ltlRating;
    }
}
