using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Caching;
using VerticalPlatform.Core.Util;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.StaticHtml
{
	public class StaticHtml : ModuleBase 
	{
		#region Properties
		
		protected HtmlGenericControl staticHtml;

		#endregion

		#region Event Handlers

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The "&nbsp;" default keeps the element from collapsing when the setting is absent;
			// an empty configured value leaves the element's markup content as it is.
			var html = this.GetSetting("Html", "&nbsp;");
			if (!string.IsNullOrEmpty(html))
			{
				staticHtml.InnerHtml = html;
			}
		}

		#endregion
	}
}
