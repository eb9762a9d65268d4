using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web.Providers;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the page templates: puts the page's module instances into the panes whose ID equals their Pane.</summary>
	public class TemplateBase : UserControl
	{
		public PageBase PageBase { get; set; }

		private readonly List<ModuleBase> _modules = new List<ModuleBase>();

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

			// The page's ad code (OnPreRender) and analytics code (OnPreRenderComplete) read what the loaded modules provide.
			Page.PreRender += (s, a) => SiteContext.Current.AdvertisementPositions = string.Join(",", _modules.OfType<IAdvertisementProvider>().Select(p => p.GetAdvertisementPositions()).Where(p => !string.IsNullOrEmpty(p)));
			Page.PreRenderComplete += (s, a) =>
			{
				SiteContext.Current.ContentMetadataList.AddRange(_modules.OfType<IContentMetadataProvider>().Select(p => p.GetContentMetadata()).Where(m => m != null));
				WebAnalytics merged = null;
				foreach (IWebAnalyticsProvider provider in _modules.OfType<IWebAnalyticsProvider>())
				{
					if (merged == null)
					{
						merged = provider.GetWebAnalytics();
					}
					else
					{
						merged.Merge(provider.GetWebAnalytics());
					}
				}

				if (merged != null)
				{
					SiteContext.Current.WebAnalyticsData = merged;
				}
			};
		}

		/// <summary>Loads the instance's .ascx, hands it its instance and, for a container, fills it with its children.</summary>
		private ModuleBase LoadModule(ModuleInformation module)
		{
			var control = (ModuleBase)LoadControl(module.Definition.Path);
			control.InjectModuleInfo(module);
			_modules.Add(control);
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
