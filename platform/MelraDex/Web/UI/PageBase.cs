using System;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the site's pages; tells modules when the page has been prepared for rendering.</summary>
	public class PageBase : System.Web.UI.Page
	{
		public event EventHandler PageRendered;

		/// <summary>Raised when the page's modules have loaded (before the page is prepared for rendering).</summary>
		public event EventHandler PageLoadCompleted;

		protected virtual void OnPageLoadCompleted(EventArgs e)
		{
			PageLoadCompleted?.Invoke(this, e);
		}

		protected virtual void OnPageRendered(EventArgs e)
		{
			PageRendered?.Invoke(this, e);
		}

		private readonly System.Collections.Generic.List<string> _controlJavaScripts = new System.Collections.Generic.List<string>();

		/// <summary>Adds a control's script file (~/...js) to the page's combined control script, once.</summary>
		public void AddControlJavaScript(string path)
		{
			if (!_controlJavaScripts.Contains(path))
			{
				_controlJavaScripts.Add(path);
			}
		}

		/// <summary>Includes the control scripts added while the page was prepared, combined by the ControlJavaScript handler.</summary>
		protected override void OnPreRenderComplete(EventArgs e)
		{
			base.OnPreRenderComplete(e);
			if (_controlJavaScripts.Count > 0)
			{
				ClientScript.RegisterClientScriptInclude(typeof(PageBase), "ControlJavaScript",
					ResolveUrl("~/Handlers/ControlJavaScript.ashx") + "?f=" + System.Web.HttpUtility.UrlEncode(string.Join(",", _controlJavaScripts)));
			}
		}
	}
}
