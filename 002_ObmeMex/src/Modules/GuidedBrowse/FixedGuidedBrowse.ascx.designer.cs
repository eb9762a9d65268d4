namespace ObmeMex.Modules.GuidedBrowse
{
    public partial class FixedGuidedBrowse
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl guidedBrowseCurrentOptionSegmentsTitle;

        protected global::System.Web.UI.WebControls.Literal currentOptionSegmentsTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl guidedBrowseAlphabeticalIndex;

        protected global::System.Web.UI.WebControls.Literal alphabeticalIndex;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl guidedBrowseCurrentOptionsSegments;

        protected global::System.Web.UI.WebControls.Literal currentOptionsSegments;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl guidedBrowseNextLevelOptions;

        protected global::System.Web.UI.WebControls.Literal nextLevelOptions;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl guidedBrowseResults;

        protected global::System.Web.UI.WebControls.Literal results;
    }
}
