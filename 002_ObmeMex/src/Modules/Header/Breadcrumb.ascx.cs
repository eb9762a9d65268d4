/*
 * Builds the page's breadcrumb trail as an HTML unordered list and puts the markup into a literal
 * just before rendering. OnPreRender reads the shared breadcrumb data in SiteContext to set the
 * order of items. The trail starts with the home link and an optional sub-home link taken from the
 * "shid" query value. Then come the current page's site-map ancestry and any links that modules
 * supplied, with the current page placed before or after those links, or hidden. Without
 * breadcrumb data the trail is the home link plus the current page. Every item goes through
 * WriteLinkLi or WriteLi, which HTML-encode the visible text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    public class Breadcrumb : ModuleBase
    {
        /// <summary>
        /// Receives the finished list markup built in OnPreRender.
        /// </summary>
        protected Literal ltlContent;

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The string is read inside the using block, before the writers are disposed.
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
            {
                // Matched by the RenderEndTag at the end; every li written in between nests inside
                // this ul.
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                if (SiteContext.Current.BreadcrumbData != null)
                {
                    List<NavigationLink> links = SiteContext.Current.BreadcrumbData.NavigationLinkList;
                    DisplayHomePageLink(htmlWriter);
                    DisplaySubhomePageLink(htmlWriter);
                    // Here the current page comes before the module links, so it is written as a
                    // link only when modules supplied at least one link and it is therefore not
                    // the last item. A null list and an empty list both give plain text.
                    if (!SiteContext.Current.BreadcrumbData.IsHideCurrentPage && !SiteContext.Current.BreadcrumbData.IsDisplayCurrentPageAtTheEnd)
                    {
                        if (links == null)
                        {
                            DisplayCurrentPage(htmlWriter, false);
                        }
                        else if (links.Count > 0)
                        {
                            DisplayCurrentPage(htmlWriter, true);
                        }
                        else
                        {
                            DisplayCurrentPage(htmlWriter, false);
                        }
                    }

                    // Writes nothing when links is null.
                    DisplayLinksFromModules(links, htmlWriter);

                    // The two flags give three layouts: hidden (current page nowhere), shown at
                    // the end as plain text after the module links, or the default placement
                    // before them.
                    if (!SiteContext.Current.BreadcrumbData.IsHideCurrentPage && SiteContext.Current.BreadcrumbData.IsDisplayCurrentPageAtTheEnd)
                    {
                        DisplayCurrentPage(htmlWriter, false);
                    }
                }
                else
                {
                    // Without breadcrumb data there is no sub-home link, and the current page's
                    // path ends in plain text.
                    DisplayHomePageLink(htmlWriter);
                    DisplayCurrentPage(htmlWriter, false);
                }

                htmlWriter.RenderEndTag();
                ltlContent.Text = stringWriter.ToString();
            }
        }

        private static void DisplayHomePageLink(HtmlTextWriter writer)
        {
            // HomepageId is read with .Value, so this path needs the site to have a home page id.
            VerticalPlatform.Core.Data.Entities.Page homePage = ServiceFactory.CreateService<PageService>().GetSitePage(SiteContext.Current.Site.HomepageId.Value);
            WriteLinkLi(writer, UrlBuilder.GetHomePageUrl(), homePage.Title, false);
        }

        private static void DisplaySubhomePageLink(HtmlTextWriter writer)
        {
            string subhomeId = HttpContext.Current.Request.QueryString["shid"];
            if (!string.IsNullOrEmpty(subhomeId))
            {
                int id;
                if (Int32.TryParse(subhomeId, out id))
                {
                    // Loads the site's sub-homes and picks the one with the matching Id; a
                    // non-numeric or unknown shid writes nothing.
                    SubHome subhome = ServiceFactory.CreateService<CategoryService>().GetSubHomesBySiteId(SiteContext.Current.Site.Id).Where(s => s.Id == id).FirstOrDefault();
                    if (subhome != null)
                    {
                        WriteLinkLi(writer, VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(subhome), subhome.DisplayName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the current site-map node and its ancestors, leaf first, and hands them to
        /// DisplayLinks, which writes them root first.
        /// </summary>
        private static void DisplayCurrentPage(HtmlTextWriter writer, bool isLink)
        {
            SiteMapNodeCollection nodeCollection = new SiteMapNodeCollection();
            var provider = SiteMap.Provider as VPSiteMapProvider;

            SiteMapNode currentNode = null;
            if (SiteContext.Current.BreadcrumbData != null)
            {
                // Search for current node....
                if (string.IsNullOrEmpty(SiteContext.Current.BreadcrumbData.CurrentPage))
                {
                    SiteMapNode node = provider.FindSiteMapNodeFromKey(SiteContext.Current.CurrentPage.Name);
                    // With no override title currentNode stays null, and the fallback below picks
                    // up the unmodified node.
                    if (node != null && !string.IsNullOrEmpty(SiteContext.Current.BreadcrumbData.CurrentPageTitle))
                    {
                        currentNode = node.Clone();
                        currentNode.Title = SiteContext.Current.BreadcrumbData.CurrentPageTitle.GetPureText();
                    }
                }
                else
                {
                    currentNode = provider.FindSiteMapNodeFromKey(SiteContext.Current.BreadcrumbData.CurrentPage);
                }
            }

            // Used when there is no breadcrumb data, when no override title is set, or when the
            // named node is not found.
            if (currentNode == null)
            {
                currentNode = provider.FindSiteMapNodeFromKey(SiteContext.Current.CurrentPage.Name);
            }

            if (currentNode != null)
            {
                VPSiteMapNode vpCurrentNode = currentNode as VPSiteMapNode;
                nodeCollection.Add(currentNode);
                // Climbs parent by parent until the root. vpCurrentNode is taken from the starting
                // node only, so the home-page check compares that node's PageId; when it is the
                // home page, no ancestors are added.
                while (currentNode.ParentNode != null)
                {
                    if (vpCurrentNode != null && vpCurrentNode.PageId == SiteContext.Current.Site.HomepageId)
                    {
                        break;
                    }

                    nodeCollection.Add(currentNode.ParentNode);
                    currentNode = currentNode.ParentNode;
                }
            }

            DisplayLinks(writer, nodeCollection, isLink);
        }

        /// <summary>
        /// The collection is leaf first, so it is read backwards: index Count-1 is the topmost
        /// ancestor and index 0 is the current page. For example [Product, Category, Root] is
        /// written as Root, Category, Product.
        /// </summary>
        private static void DisplayLinks(HtmlTextWriter writer, SiteMapNodeCollection nodeCollection, bool isLink)
        {
            for (var i = nodeCollection.Count - 1; i >= 0; i--)
            {
                string urlNavigate = nodeCollection[i].Url;
                // With a shid in the query, page nodes get a URL generated from their PageId in
                // place of the site-map URL.
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["shid"]))
                {
                    VPSiteMapNode vpNode = nodeCollection[i] as VPSiteMapNode;
                    if (vpNode != null)
                    {
                        urlNavigate = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl(ContentType.Page, vpNode.PageId, SiteContext.Current.Site.Id);
                    }
                }

                // Every ancestor is a link; the current page at index 0 is a link only when isLink
                // is true, and plain text otherwise.
                if (i > 0)
                {
                    WriteLinkLi(writer, urlNavigate, nodeCollection[i].Title, false);
                }
                else if (isLink)
                {
                    WriteLinkLi(writer, urlNavigate, nodeCollection[i].Title, false);
                }
                else
                {
                    WriteLi(writer, nodeCollection[i].Title);
                }
            }
        }

        /// <summary>
        /// Every link but the last is written as a link, and the last follows
        /// IsDisplayLastItemAsLink. With three links, indexes 0 and 1 are links and index 2 depends
        /// on the flag. Module URLs are URL-decoded before writing.
        /// </summary>
        private static void DisplayLinksFromModules(List<NavigationLink> links, HtmlTextWriter writer)
        {
            if (links != null)
            {
                var index = 0;
                foreach (var item in links)
                {
                    if (index < links.Count - 1)
                    {
                        WriteLinkLi(writer, item.NavigateUrl, item.DisplayName, true);
                    }
                    else
                    {
                        // BreadcrumbData is not null here, since this method is only called from
                        // the branch that checked it.
                        if (SiteContext.Current.BreadcrumbData.IsDisplayLastItemAsLink)
                        {
                            WriteLinkLi(writer, item.NavigateUrl, item.DisplayName, true);
                        }
                        else
                        {
                            WriteLi(writer, item.DisplayName);
                        }
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Href and Title are added after the li opens but before the a opens, because added
        /// attributes attach to the next RenderBeginTag call.
        /// </summary>
        private static void WriteLinkLi(HtmlTextWriter writer, string url, string name, bool decodeUrl)
        {
            if (decodeUrl)
            {
                url = HttpContext.Current.Server.UrlDecode(url);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            writer.AddAttribute(HtmlTextWriterAttribute.Title, name);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(HttpUtility.HtmlEncode(name));
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes a plain, unlinked item.
        /// </summary>
        private static void WriteLi(HtmlTextWriter writer, string text)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.Write(HttpUtility.HtmlEncode(text));
            writer.RenderEndTag();
        }
    }
}
