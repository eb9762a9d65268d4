/*
 * Exposes web methods that drop cached state: entries in the shared Cache instance, output-cache
 * entries for three handler URLs, and site map builders held by the site map provider. Each method
 * works on its own, so no call order is needed.
 */
using System.Web;
using System.Web.Services;
using VerticalPlatform.Caching;
using MelraDex.Web.Providers;

namespace ObmeMex.WebServices
{
    [WebService(Namespace = "http://dorriria.com/VerticalPlatform/Public/Services/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class CacheService : WebService
    {
        [WebMethod]
        public void Remove(string key)
        {
            Cache.Instance.RemoveItem(key);
        }

        [WebMethod]
        public void ClearCache()
        {
            Cache.Instance.Clear();
        }

        [WebMethod]
        public void ClearMinifierOutputCache()
        {
            string appPath = HttpContext.Current.Request.ApplicationPath;
            // At the site root ApplicationPath is "/", so blanking it avoids "//Handlers/...";
            // under "/shop" the first path becomes "/shop/Handlers/CommonJavaScript.ashx".
            if (appPath == "/") appPath = string.Empty;

            // RemoveOutputCacheItem needs an absolute virtual path, hence the application path
            // prefix.
            HttpResponse.RemoveOutputCacheItem(appPath + "/Handlers/CommonJavaScript.ashx");
            HttpResponse.RemoveOutputCacheItem(appPath + "/Handlers/CommonStyleSheet.ashx");
            HttpResponse.RemoveOutputCacheItem(appPath + "/Handlers/ControlJavaScript.ashx");
        }

        [WebMethod]
        public void RemoveSiteMapBuilder(int siteId)
        {
            // The "as" cast yields null for any other provider type, so the call then does nothing
            // instead of throwing.
            var sitemap = System.Web.SiteMap.Provider as VPSiteMapProvider;
            if (sitemap != null)
            {
                sitemap.RemoveBuilder(siteId);
            }
        }

        [WebMethod]
        public void ClearSiteMapBuilders()
        {
            var sitemap = System.Web.SiteMap.Provider as VPSiteMapProvider;
            if (sitemap != null)
            {
                sitemap.ClearBuilders();
            }
        }
    }
}
