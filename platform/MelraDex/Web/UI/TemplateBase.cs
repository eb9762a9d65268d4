using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.CompositeEntities;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the page templates: puts the page's module instances into the panes whose ID equals their Pane.</summary>
	public class TemplateBase : UserControl
	{
		public PageBase PageBase { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			foreach (ModuleInformation module in SiteContext.Current.CurrentPageModuleInformation)
			{
				Control pane = FindControl(module.Instance.Pane ?? string.Empty);
				if (module.Instance.Enabled && pane != null)
				{
					pane.Controls.Add(LoadModule(module));
				}
			}
		}

		/// <summary>Loads the instance's .ascx, hands it its instance and, for a container, fills it with its children.</summary>
		private ModuleBase LoadModule(ModuleInformation module)
		{
			var control = (ModuleBase)LoadControl(module.Definition.Path);
			control.InjectModuleInfo(module);
			var container = control as ContainerBase;
			if (container != null)
			{
				foreach (ModuleInformation child in module.Children)
				{
					if (!child.Instance.Enabled)
					{
						continue;
					}

					ModuleBase childControl = LoadModule(child);
					if (childControl is ContainerBase)
					{
						var placeHolder = new PlaceHolder();
						placeHolder.Controls.Add(childControl);
						container.AddNestedPane(placeHolder);
					}
					else
					{
						container.AddModule(childControl);
					}
				}
			}

			return control;
		}
	}
}
