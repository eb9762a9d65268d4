namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionHeader
    {
        protected global::System.Web.UI.WebControls.HyperLink lnkHeaderLink;
        protected global::System.Web.UI.WebControls.Image imgHeaderLogo;
        protected global::System.Web.UI.WebControls.Literal ltlHeaderTitle;
        protected global::System.Web.UI.WebControls.Literal ltlHeaderInfo;
    }
}
