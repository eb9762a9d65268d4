namespace ObmeMex.Modules.Article
{
    public partial class FeaturedVendorArticles
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl filteredVendorArticles;

        protected global::System.Web.UI.WebControls.Label messageLabel;

        protected global::System.Web.UI.WebControls.PlaceHolder featuredArticlesPlaceholder;

        protected global::ObmeMex.Controls.Pager vendorArticleListPager;
    }
}
