/*
 * Binds the site-map menu, adjusts each item, and then appends account actions. For each bound
 * node, the MenuItemDataBound handler sets the text, the selection and a Value of "visible" or
 * "hidden". It also picks the URL from page parameters: a substitute page id, an external URL, the
 * home page URL, a shid-aware page URL, or the node's own URL. After binding, RenderMenuActions
 * adds the site's enabled menu actions filtered by sign-in state, grouping them under one root
 * item when there are more than two.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    public class NavigationMenu : ModuleBase
    {
        protected Menu mnuNavigation;
        protected SiteMapDataSource smdsMap;

        private readonly SecurityManager _securityManager = new SecurityManager();
        private readonly PageService _pageService = ServiceFactory.CreateService<PageService>();
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Action items are added after DataBind, so they follow the site-map items.
            mnuNavigation.DataBind();
            RenderMenuActions();
        }

        protected void mnuNavigation_MenuItemDataBound(object sender, MenuEventArgs e)
        {
            VPSiteMapNode node = e.Item.DataItem as VPSiteMapNode;
            if (!string.IsNullOrEmpty(node.NavigationTitle))
            {
                e.Item.Text = node.NavigationTitle;
            }

            // Value serves as a marker, not an identifier: "visible" by default, switched to
            // "hidden" below for hidden nodes and for sign-in-only nodes seen by anonymous users.
            // The item is created in both cases.
            e.Item.Value = "visible";

            if (node.PageId == SiteContext.Current.CurrentPage.Id)
            {
                e.Item.Selected = true;
            }

            if (!node.Visible)
            {
                e.Item.Value = "hidden";
            }
            else
            {
                // LogIntoView nodes skip all the URL parameter lookups below and keep their
                // default URL.
                if (node.LogIntoView)
                {
                    if (!_securityManager.IsAuthenticated)
                    {
                        e.Item.Value = "hidden";
                    }
                }
                else
                {
                    // When ExcludeFromNavigation holds a page id, the item points at that page. A
                    // non-numeric value leaves navigationURL empty, and the URL parameter is then
                    // not read because its branch is skipped.
                    PageParameter pageParameter = _pageService.GetPageParameter(node.PageId, ParameterType.ExcludeFromNavigation);

                    string navigationURL = string.Empty;
                    bool isExternalLink = false;

                    if (pageParameter != null && !string.IsNullOrEmpty(pageParameter.ParameterValue))
                    {
                        int pageId = 0;
                        if (Int32.TryParse(pageParameter.ParameterValue, out pageId))
                        {
                            navigationURL = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(ContentType.Page, pageId, this.SiteId);
                        }
                    }
                    else
                    {
                        // The URL parameter is read only when no ExcludeFromNavigation value
                        // exists, and it is treated as an external link.
                        pageParameter = _pageService.GetPageParameter(node.PageId, ParameterType.URL);
                        if (pageParameter != null && !string.IsNullOrEmpty(pageParameter.ParameterValue))
                        {
                            navigationURL = pageParameter.ParameterValue;
                            isExternalLink = true;
                        }
                    }

                    if (!string.IsNullOrEmpty(navigationURL))
                    {
                        e.Item.NavigateUrl = navigationURL;
                        if (isExternalLink)
                        {
                            PageParameter openInNewTab = _pageService.GetPageParameter(node.PageId, ParameterType.OpenURLInNewTab);
                            // Only true or false, any casing, is read; any other value leaves the
                            // target unset.
                            bool openNewTab;
                            if (openInNewTab != null && Boolean.TryParse(openInNewTab.ParameterValue, out openNewTab) && openNewTab)
                            {
                                e.Item.Target = "_blank";
                            }
                        }
                    }
                    else if (node.PageId == SiteContext.Current.Site.HomepageId)
                    {
                        e.Item.NavigateUrl = VerticalPlatform.Core.Web.UrlProvider.GenerateHomepageUrl();
                    }
                    else
                    {
                        // With a shid in the query, the URL is regenerated from the page id,
                        // matching what the breadcrumb does.
                        if (!string.IsNullOrEmpty(Request.QueryString["shid"]))
                        {
                            e.Item.NavigateUrl = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(ContentType.Page, node.PageId, SiteContext.Current.Site.Id);
                        }
                        else
                        {
                            e.Item.NavigateUrl = node.NavigateUrl;
                        }
                    }
                }
            }
        }

        private void RenderMenuActions()
        {
            // Enabled actions are sorted by their numeric MenuActionType, highest first, and
            // mapped through ProcessMenuActionItem. The nulls, actions that do not apply to the
            // current sign-in state, are dropped.
            List<MenuItem> menuActions = (from MenuAction mnuItem in (from MenuAction action in _siteService.GetMenuActionListBySiteId(SiteId).Where(action => action.Enabled) orderby (int)action.MenuActionType descending select action) select ProcessMenuActionItem(mnuItem)).Where(item => item != null).ToList();
            Action<MenuItemCollection, List<MenuItem>> actionItems = (x, y) =>
            {
                foreach (MenuItem menuAction in y)
                {
                    x.Add(menuAction);
                }
            };
            if (menuActions.Any())
            {
                // More than two actions go under one root item with empty text and Value
                // "nav-root-action"; one or two are added straight to the top level.
                if (menuActions.Count > 2)
                {
                    MenuItem rootActionItem = new MenuItem() { Text = string.Empty, Value = "nav-root-action" };
                    actionItems(rootActionItem.ChildItems, menuActions);
                    mnuNavigation.Items.Add(rootActionItem);
                }
                else
                {
                    actionItems(mnuNavigation.Items, menuActions);
                }
            }
        }

        /// <summary>
        /// Logout and UserProfile apply only to authenticated users, and Login and CreateAccount
        /// only to anonymous ones. Any other type returns null.
        /// </summary>
        private MenuItem ProcessMenuActionItem(MenuAction action)
        {
            MenuItem menuItem = null;

            switch (action.MenuActionType)
            {
                case MenuActionType.Logout:
                    if (_securityManager.IsAuthenticated)
                    {
                        menuItem = GenerateMenuItem(action, "on-click");
                    }

                    break;
                case MenuActionType.UserProfile:
                    if (_securityManager.IsAuthenticated)
                    {
                        int userProfilePageId = ServiceFactory.CreateService<PageService>().GetPageIdForSiteByName(SiteContext.Current.Site.Id, "UserProfile");
                        menuItem = GenerateMenuItem(action, "on-click", VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(ContentType.Page, userProfilePageId, SiteContext.Current.Site.Id));
                    }

                    break;
                case MenuActionType.CreateAccount:
                    if (!_securityManager.IsAuthenticated)
                    {
                        menuItem = GenerateMenuItem(action, "on-click");
                    }

                    break;
                case MenuActionType.Login:
                    if (!_securityManager.IsAuthenticated)
                    {
                        menuItem = GenerateMenuItem(action, "on-click");
                    }

                    break;
            }

            return menuItem;
        }

        /// <summary>
        /// Value packs the data into one string: "nav-menu-action:", the custom CSS, "|", then
        /// key=value pairs. For example, CSS "btn" on a Login action gives
        /// "nav-menu-action:btn|on-click=Login". NavigateUrl stays null unless a url is passed,
        /// which only UserProfile does.
        /// </summary>
        private MenuItem GenerateMenuItem(MenuAction action, string dataAttribute, string url = null)
        {
            List<string> settings = new List<string>() { action.MenuActionCustomCss };
            Dictionary<string, string> customAttributes = new Dictionary<string, string>() { { dataAttribute, action.MenuActionType.ToString() } };
            MenuItem item = new MenuItem()
            {
                Text = action.MenuActionText,
                ToolTip = action.MenuActionText,
                Value = "nav-menu-action:" + string.Join(",", settings) + "|" + string.Join(",", customAttributes.Select(x => x.Key + "=" + x.Value)),
                NavigateUrl = url
            };
            return item;
        }
    }
}
