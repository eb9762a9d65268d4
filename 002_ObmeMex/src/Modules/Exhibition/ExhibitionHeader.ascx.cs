/*
 * Fills the exhibition page header, sets the page title and registers a client script on the
 * vendor page. On Load, EnsureVendorEnabled looks up the exhibition vendor from exvid, then
 * LoadDetails loads the exhibition from exid; either ends the request with a 404 when its record
 * is disabled, and a missing exhibition does too. LoadDetails then fills the logo, title, link and
 * date line. On PreRender, SetPageTitle builds the title and loads the vendor, and only then is
 * the vendor script built, because that script reads _vendor. The three entity fields are the
 * shared state, filled in this order across the page lifecycle.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionHeader : ModuleBase
    {
        private readonly ExhibitionService _exhibitionService = ServiceFactory.CreateService<ExhibitionService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        /// <summary>
        /// Assigned only in SetPageTitle during PreRender, so it is still null throughout Load.
        /// </summary>
        private Vendor _vendor;
        /// <summary>
        /// Assigned by LoadDetails. Later methods read it without a null check because a missing
        /// exhibition has already ended the request with a 404.
        /// </summary>
        private VerticalPlatform.Core.Data.Entities.Exhibition _exhibition;
        /// <summary>
        /// Stays null when exvid is absent, and SetPageTitle treats null as "not a vendor page".
        /// </summary>
        private ExhibitionVendor _exhibitionVendor;

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The vendor check runs before the exhibition is loaded, so a disabled exhibition
            // vendor gives a 404 even when the exhibition is valid.
            EnsureVendorEnabled();
            LoadDetails();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // SetPageTitle has to run first, since it is the only place _vendor is loaded and the
            // script below reads the vendor name.
            SetPageTitle();
            var scriptKey = "ExhibitionHeader";
            // The key stops the script from being registered twice when this module appears more
            // than once on a page.
            if (!(SiteContext.Current.PageScripts.ContainsKey(scriptKey)))
            {
                // get web analytics support ON or OFF flag
                var siteService = ServiceFactory.CreateService<SiteService>();
                SiteParameter siteParameter = siteService.GetSiteParameter(SiteId, ParameterType.WebAnalyticsSupportON);
                var isWebAnalyticsSupportOn = false;
                // Only the exact string "True" turns analytics on. A missing parameter or any
                // other value leaves it off.
                if ((siteParameter != null) && (siteParameter.ParameterValue == "True"))
                {
                    isWebAnalyticsSupportOn = true;
                }
                
                // The script is registered only on the page named ExhibitionVendor. On other pages
                // nothing is added and the key stays free.
                if (SiteContext.Current.CurrentPage.Name == "ExhibitionVendor")
                {
                    // script for exhibition vendor header
                    var vendorName = _vendor != null ? _vendor.Name : string.Empty;
                    // String values sit inside single quotes, so they pass through
                    // JavaScriptStringEncode. The exhibition ID is an integer formatted with the
                    // invariant culture. The bool is lower-cased into a JavaScript literal, for
                    // example WebAnalyticsSupportOn = false;.
                    var script = "VP.ExhibitionHeader.VendorPage = true;" + 
                        "VP.ExhibitionHeader.VendorName = '" + HttpUtility.JavaScriptStringEncode(vendorName) + "';" + 
                        "VP.ExhibitionHeader.ExhibitionId = '" + _exhibition.Id.ToString(CultureInfo.InvariantCulture) + "';" + 
                        "VP.ExhibitionHeader.BoothId = '" + HttpUtility.JavaScriptStringEncode(_exhibitionVendor != null ? _exhibitionVendor.Booth : string.Empty) + "';" +
                        "VP.ExhibitionHeader.WebAnalyticsSupportOn = " + isWebAnalyticsSupportOn.ToString().ToLower(CultureInfo.InvariantCulture) + ";";

                    SiteContext.Current.PageScripts.Add(scriptKey, script);
                }                
            }
        }

        private void EnsureVendorEnabled()
        {
            var exhibitionVendorId = Request.QueryString["exvid"];
            if (!string.IsNullOrEmpty(exhibitionVendorId))
            {
                // int.Parse throws for a non-numeric exvid, so such a request fails with an
                // exception rather than a 404.
                _exhibitionVendor = _exhibitionService.GetExhibitionVendorById(int.Parse(exhibitionVendorId, CultureInfo.InvariantCulture));
                if (!_exhibitionVendor.Enabled)
                {
                    throw new HttpException(404, "Page not found.", 404);
                }
            }            
        }

        /// <summary>
        /// Loads the details.
        /// </summary>
        private void LoadDetails()
        {
            var exhibitionId = 0;
            if (!string.IsNullOrEmpty(Request.QueryString["exid"]))
            {
                // When exid is absent, 0 is passed to GetExhibition. A non-numeric exid throws
                // here.
                exhibitionId = int.Parse(Request.QueryString["exid"], CultureInfo.InvariantCulture);
            }
            // get the exhibition
            _exhibition = _exhibitionService.GetExhibition(exhibitionId);
            // A missing or disabled exhibition ends the request with HTTP 404 before any header
            // control is filled.
            if (_exhibition == null)
            {
                throw new HttpException(404, "Page not found.", 404);
            }
            if (_exhibition != null)
            {
                if (!_exhibition.Enabled)
                {
                    throw new HttpException(404, "Page not found.", 404);
                } 
                ltlHeaderTitle.Text = _exhibition.Name;
                imgHeaderLogo.ImageUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Exhibition,
                    _exhibition.LogoName);
                lnkHeaderLink.NavigateUrl = UrlProvider.GenerateNavigateUrl(ContentType.Exhibition, exhibitionId, SiteContext.Current.Site.Id);
                // The header line is the formatted date range and the exhibition title, separated
                // by one space.
                ltlHeaderInfo.Text = string.Format(CultureInfo.CurrentCulture, "{0} {1}", CreateHeaderInfoDateString(), _exhibition.Title);
            }
        }

        /// <summary>
        /// Sets the page title.
        /// </summary>
        private void SetPageTitle()
        {
            // Title precedence: on a vendor page, exhibition-category-vendor, or exhibition-vendor
            // when there is no category; otherwise exhibition-category, or the exhibition name
            // alone. For example, exhibition "Expo", category "Pumps" and vendor "V" give
            // "Expo-Pumps-V".
            var pageTitle = string.Empty;
            ExhibitionCategory exhibitionCategory = null;

            // get the exhibition category
            if (!string.IsNullOrEmpty(Request.QueryString["excatid"]))
            {
                exhibitionCategory = _exhibitionService.GetExhibitionCategory(int.Parse(Request.QueryString["excatid"], CultureInfo.InvariantCulture));
            }

            if (_exhibitionVendor != null)
            {
                // get the vendor
                var productService = ServiceFactory.CreateService<ProductService>();
                _vendor = productService.GetVendor(_exhibitionVendor.VendorId);
                // If no vendor record is found for the exhibition vendor, pageTitle stays empty
                // and the empty title is applied below.
                if (_vendor != null)
                {
                    // get the active exhibition category
                    if (!string.IsNullOrEmpty(Request.QueryString["aexcatid"]))
                    {
                        // On a vendor page, the active category from aexcatid replaces the one
                        // from excatid when both are given.
                        exhibitionCategory = _exhibitionService.GetExhibitionCategory(int.Parse(Request.QueryString["aexcatid"], CultureInfo.InvariantCulture));
                    }

                    if (exhibitionCategory != null)
                    {
                        pageTitle = string.Format(CultureInfo.CurrentCulture, "{0}-{1}-{2}", _exhibition.Name, exhibitionCategory.Name, _vendor.Name);
                    }
                    else
                    {
                        pageTitle = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", _exhibition.Name, _vendor.Name);
                    }
                }
            }
            else if (exhibitionCategory != null)
            {
                pageTitle = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", _exhibition.Name, exhibitionCategory.Name);
            }
            else
            {
                pageTitle = _exhibition.Name;
            }
            // The same title goes on this control's Title and on the current page entry in
            // SiteContext.
            Title = pageTitle;
            SiteContext.Current.CurrentPage.Title = pageTitle;
        }

        /// <summary>
        /// Creates the header info date string.
        /// </summary>
        /// <returns>custome date string</returns>
        private string CreateHeaderInfoDateString()
        {
            // Chooses how much of the two dates to repeat, using the current culture's abbreviated
            // month name ("MMM"). The same day prints one date; the same month and year share the
            // month and year; the same year with different months shares only the year; anything
            // else prints both dates in full.
            var customeDate = string.Empty;
            // Months are compared before years, so the same month in different years falls through
            // to the branch that prints both full dates.
            if (_exhibition.StartDate.Month == _exhibition.EndDate.Month)
            {
                if (_exhibition.StartDate.Year == _exhibition.EndDate.Year)
                {
                    if (_exhibition.StartDate.Day == _exhibition.EndDate.Day)
                    {
                        // Start and end on day 4 of March in year Y give "Mar 4, Y".
                        customeDate = string.Format(CultureInfo.CurrentCulture, "{0} {1}, {2}", _exhibition.StartDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.StartDate.Day, _exhibition.StartDate.Year);
                    }
                    else
                    {
                        // Days 3 and 5 of March in year Y give "Mar 3 - 5, Y".
                        customeDate = customeDate = string.Format(CultureInfo.CurrentCulture, "{0} {1} - {2}, {3}", _exhibition.StartDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.StartDate.Day, _exhibition.EndDate.Day, _exhibition.StartDate.Year);
                    }
                }
                else
                {
                    // The same month in different years prints both dates in full, for example
                    // "Mar 3, Y - Mar 5, Y+1".
                    customeDate = customeDate = string.Format(CultureInfo.CurrentCulture, "{0} {1}, {2} - {3} {4}, {5}", _exhibition.StartDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.StartDate.Day, _exhibition.StartDate.Year, _exhibition.EndDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.EndDate.Day, _exhibition.EndDate.Year);
                }
            }
            else
            {
                if (_exhibition.StartDate.Year == _exhibition.EndDate.Year)
                {
                    // Different months of one year print the year once, after a comma with no
                    // space, for example "Mar 30 - Apr 2,Y".
                    customeDate = customeDate = string.Format(CultureInfo.CurrentCulture, "{0} {1} - {2} {3},{4}", _exhibition.StartDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.StartDate.Day, _exhibition.EndDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.EndDate.Day, _exhibition.StartDate.Year);
                }
                else
                {
                    // Different months and years, for example "Dec 30, Y - Jan 2, Y+1".
                    customeDate = customeDate = string.Format(CultureInfo.CurrentCulture, "{0} {1}, {2} - {3} {4}, {5}", _exhibition.StartDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.StartDate.Day, _exhibition.StartDate.Year, _exhibition.EndDate.ToString("MMM", CultureInfo.CurrentCulture), _exhibition.EndDate.Day, _exhibition.EndDate.Year);
                }
            }
            return customeDate;
        }
    }
}
