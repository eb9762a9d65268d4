namespace ObmeMex.Modules.Matrix
{
    public partial class VendorMatrix
    {
        protected global::System.Web.UI.WebControls.GridView gvVendors;
    }
}
