using System;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the site's pages; tells modules when the page has loaded and when it has been prepared for rendering.</summary>
	public class PageBase : System.Web.UI.Page
	{
		public event EventHandler PageLoadCompleted;

		public event EventHandler PageRendered;

		protected virtual void OnPageLoadCompleted(EventArgs e)
		{
			PageLoadCompleted?.Invoke(this, e);
		}

		protected virtual void OnPageRendered(EventArgs e)
		{
			PageRendered?.Invoke(this, e);
		}
	}
}
