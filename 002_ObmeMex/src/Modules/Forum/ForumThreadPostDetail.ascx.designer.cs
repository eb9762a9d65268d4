namespace ObmeMex.Modules.Forum
{
	public partial class ForumThreadPostDetail
	{
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divPost;
		protected global::System.Web.UI.WebControls.HyperLink lnkBack;
	}
}
