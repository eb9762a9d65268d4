namespace ObmeMex.Modules.ProductDetail
{
    public partial class ProductSharing
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProductSharing;

        protected global::System.Web.UI.WebControls.Literal ltlProductSharing;

        protected global::System.Web.UI.WebControls.HiddenField hdnProductId;

        protected global::System.Web.UI.WebControls.HiddenField hdnPrivacyPolicy;

        protected global::System.Web.UI.WebControls.HiddenField hdnUserInfo;

        protected global::System.Web.UI.WebControls.HiddenField hdnProductUrl;
    }
}
