using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the containers: a module instance that holds other modules and shows its title in ltlTitle.</summary>
	public abstract class ContainerBase : ModuleBase
	{
		public List<ModuleBase> ChildModules { get; } = new List<ModuleBase>();

		public ContainerSettings Settings { get; } = new ContainerSettings();

		/// <summary>Places a child module; each container decides where.</summary>
		protected abstract void AddControl(ModuleBase control);

		protected void AddControl(Control parent, ModuleBase control)
		{
			parent.Controls.Add(control);
		}

		/// <summary>Places a nested pane (a container inside this one).</summary>
		protected virtual void AddPlaceholder(PlaceHolder placeHolder)
		{
			FindControl("contentPane")?.Controls.Add(placeHolder);
		}

		internal void AddModule(ModuleBase module)
		{
			module.ParentContainer = this;
			ChildModules.Add(module);
			AddControl(module);
		}

		internal void AddNestedPane(PlaceHolder placeHolder)
		{
			AddPlaceholder(placeHolder);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			var title = FindControl("ltlTitle") as Literal;
			if (title != null)
			{
				title.Text = Title;
			}

			var header = FindControl("divHeader") as HtmlControl;
			if (header != null)
			{
				header.Visible = !string.IsNullOrEmpty(Title);
			}
		}
	}
}
