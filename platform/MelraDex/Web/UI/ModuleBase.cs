using System.Collections.Specialized;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Web;

namespace MelraDex.Web.UI
{
	/// <summary>Base of the modules: a user control placed on a page by a module instance, reading the instance's settings.</summary>
	public class ModuleBase : UserControlBase
	{
		private string _title;
		private string _titleLinkUrl;

		public ModuleInformation ModuleInstanceInformation { get; set; }

		public int ModuleInstanceId
		{
			get { return ModuleInstanceInformation.Instance.Id; }
		}

		public string Title
		{
			get { return _title ?? ModuleInstanceInformation?.Instance.Title; }
			set { _title = value; }
		}

		public string TitleLinkUrl
		{
			get { return _titleLinkUrl ?? ModuleInstanceInformation?.Instance.TitleLinkUrl; }
			set { _titleLinkUrl = value; }
		}

		/// <summary>True when the module has nothing to show (containers then leave it out).</summary>
		public virtual bool IsEmpty
		{
			get { return false; }
		}

		/// <summary>The container the module was placed in; null when it sits directly in a pane.</summary>
		public ContainerBase ParentContainer { get; set; }

		/// <summary>The page the module is on, when it is one of the site's pages.</summary>
		public PageBase PageBase
		{
			get { return Page as PageBase; }
		}

		public virtual void InjectModuleInfo(ModuleInformation moduleInfo)
		{
			ModuleInstanceInformation = moduleInfo;
		}

		/// <summary>The setting's value; defaultValue when the instance has no such setting.</summary>
		public string GetSetting(string settingName, string defaultValue)
		{
			ModuleInstanceSetting setting = ModuleInstanceInformation?.ModuleInstanceSettings?[settingName];
			return setting == null ? defaultValue : setting.Value;
		}

		public string GetSetting(string settingName)
		{
			return GetSetting(settingName, null);
		}

		public string GetSettingValue(string settingName, string defaultValue)
		{
			return GetSetting(settingName, defaultValue);
		}

		public string GetSettingValue(string settingName)
		{
			return GetSetting(settingName);
		}

		/// <summary>The setting converted to T; defaultValue when it is missing or does not convert.</summary>
		public T GetSetting<T>(string settingName, T defaultValue)
		{
			string value = GetSetting(settingName);
			try
			{
				return value == null ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (System.FormatException)
			{
				return defaultValue;
			}
		}

		/// <summary>The id of the page the module is on.</summary>
		public int PageId
		{
			get { return SiteContext.Current.CurrentPage.Id; }
		}

		/// <summary>The setting as a bool; false when it is missing or not a bool.</summary>
		public bool GetBooleanSetting(string settingName)
		{
			return GetBooleanSetting(settingName, false);
		}

		public bool GetBooleanSetting(string settingName, bool defaultValue)
		{
			bool value;
			return bool.TryParse(GetSetting(settingName), out value) ? value : defaultValue;
		}

		/// <summary>The URL of the content (or page, ContentType.Page) on the current site.</summary>
		public string GenerateNavigateUrl(ContentType contentType, int contentId)
		{
			return UrlProvider.GenerateNavigateUrl(contentType, contentId, null, SiteId);
		}

		public string GenerateNavigateUrl(ContentType contentType, int contentId, StringDictionary parameters)
		{
			return UrlProvider.GenerateNavigateUrl(contentType, contentId, parameters, SiteId);
		}

		/// <summary>The URL of the site's page of that name.</summary>
		public string GenerateNavigateUrl(string pageName, StringDictionary parameters)
		{
			return UrlProvider.GenerateNavigateUrl(pageName, parameters, SiteId);
		}

		/// <summary>Once the module knows it is empty: hides it (see SetProviderEmpty).</summary>
		protected virtual void UpdateDependentModules()
		{
			if (IsEmpty)
			{
				SetProviderEmpty();
			}
		}

		/// <summary>Hides the module, and its container when all that container holds is empty.</summary>
		protected void SetProviderEmpty()
		{
			Visible = false;
			if (ParentContainer != null && ParentContainer.ChildModules.TrueForAll(module => module.IsEmpty))
			{
				ParentContainer.Visible = false;
			}
		}

		/// <summary>Traces how long the module's load took.</summary>
		protected void LogTime(int milliseconds)
		{
			LogTime(milliseconds, "Load", null);
		}

		/// <summary>Traces how long a step of the module took.</summary>
		protected void LogTime(int milliseconds, string step)
		{
			LogTime(milliseconds, step, null);
		}

		protected void LogTime(int milliseconds, string step, StringDictionary details)
		{
			System.Diagnostics.Trace.WriteLine(GetType().Name + " " + step + ": " + milliseconds + " ms" + (details == null ? string.Empty : " (" + details.Count + " details)"));
		}
	}
}
