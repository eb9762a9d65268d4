using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;

namespace MelraDex.Web
{
	/// <summary>The current request's site, page and the data modules share while the page is built.</summary>
	public class SiteContext
	{
		private const string ItemKey = "MelraDex.Web.SiteContext";

		/// <summary>The request's context; null until the rewriter has found the request's site.</summary>
		public static SiteContext Current
		{
			get { return HttpContext.Current == null ? null : HttpContext.Current.Items[ItemKey] as SiteContext; }
			set { HttpContext.Current.Items[ItemKey] = value; }
		}

		public Site Site { get; set; }
		/// <summary>The visitor: location (anywhere until known) and account.</summary>
		public User CurrentUser { get; set; } = new User();
		public Page CurrentPage { get; set; }
		/// <summary>The page's module instances (top level; containers hold their children).</summary>
		public List<ModuleInformation> CurrentPageModuleInformation { get; set; }
		public FixedUrl FixedUrl { get; set; }
		/// <summary>The absolute URL the browser requested.</summary>
		public string Url { get; set; }
		public string QueryString { get; set; }
		public string ParameterizedFixedUrl { get; set; }
		public string CanonicalTag { get; set; }
		public Hashtable Properties { get; } = new Hashtable();
		public Dictionary<string, string> OpenGraphTags { get; set; }
		/// <summary>Scripts run on document ready, in the order added.</summary>
		public Dictionary<string, string> PageScripts { get; } = new Dictionary<string, string>();
		public List<ContentMetadata> ContentMetadataList { get; } = new List<ContentMetadata>();
		public ArticleFilterParameters ArticleFilter { get; set; }

		/// <summary>The products the primary content of the page is about ("1,2").</summary>
		public string ProductIdList { get; set; }
		/// <summary>Values for the page's web-analytics code; null until a module or page sets them.</summary>
		public WebAnalytics WebAnalyticsData { get; set; }
		public bool IsSearchResultsExist { get; set; }
		/// <summary>The site's root URL for the request ("http://host/").</summary>
		public System.Uri BaseUrl
		{
			get { return new System.Uri(HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/")); }
		}

		/// <summary>The access code of the request, when the platform gave it one to quote in feedback; null otherwise.</summary>
		public string RequestInfoAccessCode { get; set; }

		/// <summary>A description of the page's content that a module sets (a category's, say).</summary>
		public string Description { get; set; }
		/// <summary>The entries the page's search result modules add for the search header.</summary>
		public List<VerticalPlatform.Core.Data.CompositeEntities.SearchResultData> SearchHeaderData { get; } = new List<VerticalPlatform.Core.Data.CompositeEntities.SearchResultData>();
		private Providers.Breadcrumb _breadcrumbData;

		/// <summary>The page heading: the current page's title.</summary>
		public string HeaderTitle
		{
			get { return CurrentPage.Title; }
		}

		/// <summary>The page's breadcrumb: that of the first module on the page that provides one; null when none does.</summary>
		public Providers.Breadcrumb BreadcrumbData
		{
			get
			{
				if (_breadcrumbData == null && HttpContext.Current.Handler is System.Web.UI.Control)
				{
					Providers.IBreadcrumbProvider provider = FindControl<Providers.IBreadcrumbProvider>((System.Web.UI.Control)HttpContext.Current.Handler);
					_breadcrumbData = provider == null ? null : provider.GetBreadcrumb();
				}

				return _breadcrumbData;
			}
		}

		private static T FindControl<T>(System.Web.UI.Control control) where T : class
		{
			foreach (System.Web.UI.Control child in control.Controls)
			{
				T found = child as T ?? FindControl<T>(child);
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}

		/// <summary>OAS ad positions ("&lt;OAS_LISTPOS&gt;") and query ("&lt;OAS_QUERY&gt;") set by the page's ad modules.</summary>
		public string AdvertisementPositions { get; set; }
		public string AdvertisementQuery { get; set; }
		/// <summary>Ids ("1,2") of the reviews of the products a matrix listed.</summary>
		public string ReviewIdList { get; set; }

		/// <summary>Makes the page current and loads its module instances with their definitions and settings.</summary>
		public void LoadPage(int pageId)
		{
			LoadPage(pageId, ServiceFactory.CreateService<PageService>().GetPage(pageId));
		}

		/// <summary>As LoadPage(pageId), for a page the caller has already read.</summary>
		internal void LoadPage(int pageId, Page page)
		{
			CurrentPage = page;
			var moduleService = ServiceFactory.CreateService<ModuleService>();
			Dictionary<int, ModuleDefinition> definitions = moduleService.GetModuleDefinitionsByPageId(pageId).ToDictionary(d => d.Id);
			ILookup<int, ModuleInstanceSetting> settings = moduleService.GetModuleInstanceSettingsByPageId(pageId).ToLookup(s => s.ModuleInstanceId);
			var all = new List<ModuleInformation>();
			foreach (ModuleInstance instance in moduleService.GetModuleInstanceByPageId(pageId))
			{
				var module = new ModuleInformation
				{
					Instance = instance,
					Definition = definitions.ContainsKey(instance.ModuleDefinitionId) ? definitions[instance.ModuleDefinitionId] : null,
					ModuleInstanceSettings = new ModuleInstanceSettingsCollection(),
				};
				module.ModuleInstanceSettings.AddRange(settings[instance.Id]);
				all.Add(module);
			}

			foreach (ModuleInformation module in all)
			{
				module.Children = all.Where(c => c.Instance.ParentId == module.Instance.Id).ToList();
			}

			CurrentPageModuleInformation = all.Where(m => m.Instance.ParentId == null).ToList();
		}
	}
}
