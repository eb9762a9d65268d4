using VerticalPlatform.Core.Web;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

namespace MelraDex.Web.Providers
{
	/// <summary>The current site's pages as a site map, built once per site and kept until the admin site removes the
	/// site's builder (CacheService, when pages change): the home page is the
	/// root, the menu's start; top-level pages (no ParentPageId) are its children but have no parent page, so a
	/// breadcrumb's chain of parents ends below the home page. Sorted by SortOrder.</summary>
	public class VPSiteMapProvider : SiteMapProvider
	{
		private readonly ConcurrentDictionary<int, SiteMapTree> _builders = new ConcurrentDictionary<int, SiteMapTree>();

		private class SiteMapTree
		{
			public SiteMapNode Root;
			public Dictionary<string, SiteMapNode> Parents = new Dictionary<string, SiteMapNode>();
			public Dictionary<string, SiteMapNodeCollection> Children = new Dictionary<string, SiteMapNodeCollection>();
			public Dictionary<string, SiteMapNode> ByKey = new Dictionary<string, SiteMapNode>(System.StringComparer.OrdinalIgnoreCase);
		}

		private SiteMapTree Tree
		{
			get
			{
				Site site = SiteContext.Current.Site;
				return _builders.GetOrAdd(site.Id, id => Build(site));
			}
		}

		private SiteMapTree Build(Site site)
		{
			var tree = new SiteMapTree();
			List<Page> pages = ServiceFactory.CreateService<PageService>().GetPagesBySiteId(site.Id);
			var nodes = pages.ToDictionary(p => p.Id, p => new VPSiteMapNode(this, p.Name, p.Id == site.HomepageId ? UrlProvider.GenerateHomepageUrl() : p.Url, p.Title)
			{
				PageId = p.Id, NavigationTitle = p.NavigationTitle, Visible = p.Visible, LogIntoView = p.LogIntoView,
				NavigateUrl = p.Id == site.HomepageId ? UrlProvider.GenerateHomepageUrl() : p.Url,
			});
			tree.Root = nodes[site.HomepageId.Value];
			foreach (SiteMapNode node in nodes.Values)
			{
				tree.ByKey[node.Key] = node;
				tree.Children[node.Key] = new SiteMapNodeCollection();
			}

			foreach (Page page in pages.Where(p => nodes[p.Id] != tree.Root))
			{
				VPSiteMapNode parent;
				if (page.ParentPageId.HasValue && nodes.TryGetValue(page.ParentPageId.Value, out parent))
				{
					tree.Parents[nodes[page.Id].Key] = parent;
					tree.Children[parent.Key].Add(nodes[page.Id]);
				}
				else
				{
					tree.Children[tree.Root.Key].Add(nodes[page.Id]);
				}
			}

			return tree;
		}

		/// <summary>Drops the site's built site map; the next request builds it from the pages.</summary>
		public void RemoveBuilder(int siteId)
		{
			SiteMapTree tree;
			_builders.TryRemove(siteId, out tree);
		}

		public void ClearBuilders()
		{
			_builders.Clear();
		}

		/// <summary>The node of the site's page with the given name; null when none.</summary>
		public override SiteMapNode FindSiteMapNodeFromKey(string key)
		{
			SiteMapNode node;
			return Tree.ByKey.TryGetValue(key, out node) ? node : null;
		}

		protected override SiteMapNode GetRootNodeCore()
		{
			return Tree.Root;
		}

		public override SiteMapNode FindSiteMapNode(string rawUrl)
		{
			string path = rawUrl.Split('?')[0];
			return Tree.ByKey.Values.FirstOrDefault(n => string.Equals(n.Url, path, System.StringComparison.OrdinalIgnoreCase));
		}

		public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
		{
			SiteMapNodeCollection children;
			return Tree.Children.TryGetValue(node.Key, out children) ? SiteMapNodeCollection.ReadOnly(children) : new SiteMapNodeCollection();
		}

		public override SiteMapNode GetParentNode(SiteMapNode node)
		{
			SiteMapNode parent;
			return Tree.Parents.TryGetValue(node.Key, out parent) ? parent : null;
		}
	}
}
