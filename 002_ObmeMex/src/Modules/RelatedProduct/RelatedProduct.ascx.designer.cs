namespace ObmeMex.Modules.RelatedProduct
{
    public partial class RelatedProduct
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divRelatedProduct;

        protected global::System.Web.UI.WebControls.Literal ltlRelatedProduct;

        protected global::ObmeMex.Controls.Pager pgrRelatedProduct;
    }
}
