namespace ObmeMex.Modules.Forum
{
	public partial class ForumThread
	{
		protected global::System.Web.UI.WebControls.Literal ltlTopicDescription;

		protected global::System.Web.UI.WebControls.HyperLink lnkNewThread;

		protected global::ObmeMex.Controls.Pager PagerPostListTop;

		protected global::System.Web.UI.WebControls.Repeater rptrForumThread;

		protected global::ObmeMex.Controls.Pager PagerPostListBottom;

		protected global::System.Web.UI.WebControls.HiddenField hdnSortOrder;
	}
}
