namespace ObmeMex.Modules.Forum
{
	public partial class ForumUserProfile
	{
		protected global::System.Web.UI.WebControls.Literal ltlUserName;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanNickname;

		protected global::System.Web.UI.WebControls.Literal ltlNickName;

		protected global::System.Web.UI.WebControls.Literal ltlPostCount;

		protected global::System.Web.UI.WebControls.Literal ltlJoined;

		protected global::ObmeMex.Controls.Pager PagerPostListTop;

		protected global::System.Web.UI.WebControls.PlaceHolder phPostList;

		protected global::ObmeMex.Controls.Pager PagerPostListBottom;
	}
}
