/*
 * Gives user controls the current request's site id from SiteContext.
 */
using System.Web.UI;

namespace MelraDex.Web.UI
{
	public class UserControlBase : UserControl
	{
		public int SiteId
		{
			get { return SiteContext.Current.Site.Id; }
		}
	}
}
