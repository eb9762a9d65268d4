namespace ObmeMex.Modules.Matrix
{
    public partial class Matrix
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMatrixContent;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSearchCategoryMessage;
        protected global::System.Web.UI.WebControls.Literal ltlSearchCategoryMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divVerticalMatrixModule;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divToggleView;
        protected global::System.Web.UI.WebControls.Literal ltlToggleView;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSearchCategoryProductCountMessage;
        protected global::System.Web.UI.WebControls.Literal ltlSearchCategoryProductCountMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSearchResultMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContentSearchMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContentSearchLink;
        protected global::System.Web.UI.WebControls.Literal ltlHeader;
        protected global::ObmeMex.Controls.Pager pagerTop;
        protected global::System.Web.UI.WebControls.Literal ltlSortSectionTop;
        protected global::System.Web.UI.WebControls.PlaceHolder phRequestInfoButton;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFunctionPanelTop;
        protected global::System.Web.UI.WebControls.Literal ltlFunctionPanelTop;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl productList;
        protected global::System.Web.UI.WebControls.Literal ltlProductList;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFunctionPanelBottom;
        protected global::System.Web.UI.WebControls.Literal ltlFunctionPanelBottom;
        protected global::System.Web.UI.WebControls.Literal ltlOtherVendors;
        protected global::ObmeMex.Controls.Pager pagerBottom;
        protected global::ObmeMex.Controls.Tags tagCategory;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFeedbackLink;
        protected global::System.Web.UI.WebControls.PlaceHolder phCategoryArticle;
    }
}
