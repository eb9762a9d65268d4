using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace MelraDex.Web.UI
{
	/// <summary>Writes script (or other raw HTML) blocks into a placeholder of the page.</summary>
	public class ScriptManager
	{
		private readonly PlaceHolder _placeHolder;

		public ScriptManager(PlaceHolder placeHolder)
		{
			_placeHolder = placeHolder;
		}

		public void AddScript(string script)
		{
			_placeHolder.Controls.Add(new LiteralControl(script));
		}

		/// <summary>Adds the parameter's value; nothing when the parameter is missing.</summary>
		public void AddScript(SiteParameter parameter)
		{
			if (parameter != null)
			{
				AddScript(parameter.ParameterValue);
			}
		}
	}
}
