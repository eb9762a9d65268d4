/*
 * Fills the header's home link with either the site's header image or the site name as text.
 * OnLoad shows exactly one of the two: the image when the site names a header image and the media
 * service resolves it to a non-empty URL, and the label otherwise. When a SiteContext exists, the
 * link points at the home page with the site name as its tooltip. Nothing is set when there is no
 * current SiteContext.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    public class HeaderImage : ModuleBase
    {
        protected HyperLink lnkHeader;
        protected System.Web.UI.WebControls.Image imgHeader;
        protected Label lblHeaderText;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SiteContext siteContext = SiteContext.Current;

            if (siteContext != null)
            {
                // No header image is configured, so the name is shown and the image is hidden.
                if (string.IsNullOrEmpty(siteContext.Site.HeaderImage))
                {
                    lblHeaderText.Text = siteContext.Site.Name;
                    imgHeader.Visible = false;
                }
                else
                {
                    string imageUrl = ServiceFactory.CreateService<MediaService>().GetContentImage(siteContext.Site, ContentType.Site, siteContext.Site.HeaderImage);
                    // A configured image that resolves to an empty URL also falls back to the
                    // text.
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        imgHeader.ImageUrl = imageUrl;
                        imgHeader.AlternateText = siteContext.Site.Name;
                        imgHeader.ToolTip = siteContext.Site.Name;
                        lblHeaderText.Visible = false;
                    }
                    else
                    {
                        lblHeaderText.Text = siteContext.Site.Name;
                        imgHeader.Visible = false;
                    }
                }

                lnkHeader.NavigateUrl = UrlBuilder.GetHomePageUrl();
                lnkHeader.ToolTip = siteContext.Site.Name;
            }
        }
    }
}
