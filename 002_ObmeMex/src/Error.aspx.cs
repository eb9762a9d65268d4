/*
 * Reports the last server error: it clears it, steps one level into the inner exception, shows
 * that message HTML-encoded, logs it, and shows the full exception text only to local requests.
 */
using System;
using VerticalPlatform.Core;

namespace ObmeMex
{
	public class Error : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm frmError;
		protected System.Web.UI.WebControls.Literal ltlMessage;
		protected System.Web.UI.WebControls.Literal ltlException;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Exception ex = Server.GetLastError();

			Server.ClearError();

			// With no recorded error the details are hidden and the message literal is left unset.
			if (ex == null)
			{
				ltlException.Visible = false;
				return;
			}

			if (ex.InnerException != null)
				ex = ex.InnerException;

			ltlMessage.Text = System.Web.HttpUtility.HtmlEncode(ex.Message);

			Log.Error(ex);

			if (Request.IsLocal)
			{
				ltlException.Text = System.Web.HttpUtility.HtmlEncode(ex.ToString());
				ltlException.Visible = true;
			}
			else
				ltlException.Visible = false;
		}
	}
}
