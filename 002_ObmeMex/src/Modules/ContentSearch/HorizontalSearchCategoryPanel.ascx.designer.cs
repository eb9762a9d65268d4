namespace ObmeMex.Modules.ContentSearch
{
    public partial class HorizontalSearchCategoryPanel
    {
        protected global::System.Web.UI.WebControls.Literal ltlSearchCategoryTitle;

        protected global::System.Web.UI.WebControls.Literal ltlCategoryInfo;

        protected global::System.Web.UI.WebControls.Literal ltlSearchAspects;

        protected global::System.Web.UI.WebControls.Literal ltlSearchOptions;

        protected global::System.Web.UI.WebControls.Literal ltlVendorFilter;
    }
}
