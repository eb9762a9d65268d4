namespace ObmeMex.Modules.VendorDetail
{
	public partial class VendorTopContent
	{
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl vendorTopContent;

		protected global::System.Web.UI.WebControls.Literal vendorTopContentLiteral;
	}
}
