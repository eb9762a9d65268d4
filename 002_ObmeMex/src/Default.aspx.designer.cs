namespace ObmeMex
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phShortcutIcon;

        protected global::System.Web.UI.WebControls.PlaceHolder phCanonicalTag;

        protected global::System.Web.UI.WebControls.PlaceHolder phMetaDescription;

        protected global::System.Web.UI.WebControls.PlaceHolder phMetaKeywords;

        protected global::System.Web.UI.WebControls.PlaceHolder phMetaRobots;

        protected global::System.Web.UI.WebControls.PlaceHolder openGraphMetaTags;

        protected global::MelraDex.Web.UI.StyleSheetCombiner VpStyles;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderPageSpecificStyles;

        protected global::System.Web.UI.WebControls.PlaceHolder phIESpecific;

        protected global::System.Web.UI.WebControls.PlaceHolder phHeaderScript;

        protected global::System.Web.UI.WebControls.PlaceHolder phMetaReferrer;

        protected global::System.Web.UI.WebControls.PlaceHolder phSchemaAttributes;

        protected global::System.Web.UI.WebControls.PlaceHolder phCustomAdCode;

        protected global::System.Web.UI.WebControls.PlaceHolder phWebAnalyticsTop;

        protected global::MelraDex.Web.UI.VPForm frmMain;

        protected global::System.Web.UI.WebControls.PlaceHolder phTemplate;

        protected global::System.Web.UI.WebControls.PlaceHolder phWebAnalyticsBottom;

        protected global::System.Web.UI.WebControls.PlaceHolder phBody;
    }
}
