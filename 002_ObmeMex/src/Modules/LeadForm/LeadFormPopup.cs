/*
 * Adds the base form, lead form, popup and bluebird scripts to a page through an extension method.
 */
using System.Web;

namespace ObmeMex.Modules.LeadForm
{
    public static class LeadFormPopup
    {
        public static void EnableLeadFormPopupScripts(this System.Web.UI.Page parentPage)
        {
            string baseFormScript = "~/Modules/BaseForm.js";
            string leadFormScript = "~/Modules/LeadForm/LeadForm.js";
            string leadFormPopupScript = "~/Modules/LeadForm/LeadFormPopup.js";
            string bluebirdScript = "~/Modules/LeadForm/bluebird.min.js";

            // Only a _Default page gets them, and only when the browser is not reported as a
            // mobile device; any other page gets nothing.
            if (parentPage is _Default defaultPage && !HttpContext.Current.Request.Browser.IsMobileDevice)
            {
                defaultPage.AddControlJavaScript(baseFormScript);
                defaultPage.AddControlJavaScript(leadFormScript);
                defaultPage.AddControlJavaScript(leadFormPopupScript);
                defaultPage.AddControlJavaScript(bluebirdScript);
            }
        }
    }
}
