namespace ObmeMex.Containers.SliderContainer
{
    public partial class SliderContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHeader;

        protected global::System.Web.UI.WebControls.Literal ltlTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentPane;

        protected global::System.Web.UI.WebControls.Panel pnlSlides;
    }
}
