namespace ObmeMex.Modules.ProductDetail
{
	public partial class ProductContactInformation
	{
		protected global::System.Web.UI.WebControls.Literal ltlVendorImage;
		protected global::System.Web.UI.WebControls.Literal ltlContactInfoFirstColumn;
		protected global::System.Web.UI.WebControls.Literal ltlContactInfoSecondColumn;
	}
}
