namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl exhibitionListDiv;
        protected global::ObmeMex.Controls.Pager PagerExhibitionList;
    }
}
