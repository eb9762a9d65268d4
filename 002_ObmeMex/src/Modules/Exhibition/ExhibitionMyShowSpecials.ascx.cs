/*
 * Shows a "My Show Specials" link whose text counts the specials saved in the visitor's mySpecials
 * cookie, and passes the current exhibition ID to client script. During Init, the cookie's
 * pipe-separated IDs are checked one by one against the exhibition service. Only enabled specials
 * are counted and written back to the response cookie, which drops unknown, disabled or malformed
 * entries. When nothing valid remains, the link gets its plain text and a disabled CSS class.
 * PreRender registers the exhibition ID script once per page.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionMyShowSpecials : ModuleBase
    {
        private readonly ExhibitionService _exhibitionService = ServiceFactory.CreateService<ExhibitionService>();

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            DisplayMySpecialsCount();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var scriptKey = "ExhibitionShowSpecial";
            // The key keeps the script from being added more than once per page.
            if (!(SiteContext.Current.PageScripts.ContainsKey(scriptKey)))
            {
                var exhibitionId = 0;
                if (!string.IsNullOrEmpty(Request.QueryString["exid"]))
                {
                    // A missing exid leaves 0, while a non-numeric one throws. For example,
                    // exid=12 produces VP.ExhibitionShowSpecials.ExhibitionId = '12';.
                    exhibitionId = int.Parse(Request.QueryString["exid"], CultureInfo.InvariantCulture);
                }
                var script = "VP.ExhibitionShowSpecials.ExhibitionId = '" + exhibitionId + "';";
                SiteContext.Current.PageScripts.Add(scriptKey, script);
            }
        }

        private void DisplayMySpecialsCount()
        {
            // A missing cookie, an empty value or no enabled special all end in the reset state.
            if (Request.Cookies["mySpecials"] != null)
            {
                var exhibitionVendorSpecialIds = Request.Cookies["mySpecials"].Value;
                if (!string.IsNullOrEmpty(exhibitionVendorSpecialIds))
                {
                    // Example: for "12|x|7" where 7 is disabled, "x" fails TryParse and is
                    // skipped, 12 is counted and 7 is dropped. The count is 1 and the cookie is
                    // rewritten as "12". A repeated ID is counted and kept once for each
                    // occurrence.
                    var exhibitionVendorSpecialIdList = exhibitionVendorSpecialIds.Split('|');
                    var mySpecialsCount = 0;
                    var validExhibitionVendorSpecialsString = string.Empty;
                    foreach (var exhibitionVendorSpecialIdString in exhibitionVendorSpecialIdList)
                    {
                        int exhibitionVendorSpecialId;
                        if (!int.TryParse(exhibitionVendorSpecialIdString, NumberStyles.Integer, CultureInfo.InvariantCulture, out exhibitionVendorSpecialId))
                        {
                            continue;
                        }
                        // One service lookup per token, so the work grows with the number of IDs
                        // in the cookie.
                        var exhibitionVendorSpecial = _exhibitionService.GetExhibitionVendorSpecialById(exhibitionVendorSpecialId);
                        if (exhibitionVendorSpecial != null && exhibitionVendorSpecial.Enabled)
                        {
                            mySpecialsCount++;
                            if (!string.IsNullOrEmpty(validExhibitionVendorSpecialsString))
                            {
                                validExhibitionVendorSpecialsString = validExhibitionVendorSpecialsString + "|" + exhibitionVendorSpecialIdString;
                            }
                            else
                            {
                                validExhibitionVendorSpecialsString = exhibitionVendorSpecialIdString;
                            }
                        }
                    }
                    // The cleaned list replaces the cookie value in the response even when it is
                    // empty. This happens only when the request cookie had a value.
                    Response.Cookies["mySpecials"].Value = validExhibitionVendorSpecialsString;
                    if (mySpecialsCount != 0)
                    {
                        lnkSpecialsPopup.Text = "My Show Specials (" + mySpecialsCount.ToString(CultureInfo.CurrentCulture) + ")";
                    }
                    else
                    {
                        ResetMyShowSpecials();
                    }
                }
                else
                {
                    ResetMyShowSpecials();
                }
            }
            else
            {
                ResetMyShowSpecials();
            }
        }

        private void ResetMyShowSpecials()
        {
            lnkSpecialsPopup.Text = "My Show Specials";
            // Appends to the existing CssClass instead of replacing it, so classes set in the
            // markup are kept.
            lnkSpecialsPopup.CssClass = lnkSpecialsPopup.CssClass + " disabled";
        }
    }
}
