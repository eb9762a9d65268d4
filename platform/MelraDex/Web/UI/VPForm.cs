using System;
using System.Web.UI.HtmlControls;

namespace MelraDex.Web.UI
{
	/// <summary>The page's form; posts back to the URL the browser requested, not to the rewritten ~/Default.aspx.</summary>
	public class VPForm : HtmlForm
	{
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Action = Context.Request.RawUrl;
		}
	}
}
