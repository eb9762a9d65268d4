using System.Web.UI.WebControls;

namespace MelraDex.Web.UI
{
	/// <summary>Holds the site's common style sheet links (written in the markup); hidden when a page disables custom styles.</summary>
	public class StyleSheetCombiner : PlaceHolder
	{
	}
}
