/*
 * Sets up the header search box. OnLoad writes a hidden input holding the search results page URL,
 * reads the SearchHeaderTruncationLength setting, and shows the autocomplete container and spinner
 * only when SearchAutoComplete is true. OnPreRender then queues a script that sets
 * window.truncationLength to the value read in OnLoad.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Header
{
    public class Search : ModuleBase
    {
        protected HtmlGenericControl autoCompleteSpinner;
        protected Literal ltlHiddenUrl;
        protected HtmlGenericControl autoCompleteContainer;

        private int _truncationLength = 30;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string url = UrlBuilder.GetSearchResultsPageUrl();

            ltlHiddenUrl.Text = "<input type='hidden' id='hdnSearchResultsPageUrl' value='" + url + "' />";

            int defaultTruncationLength = 30;
            int truncationLength;
            // A non-numeric setting makes TryParse give 0, and 0 falls back to 30; for example
            // "abc" gives 30 and "45" gives 45.
            Int32.TryParse(GetSetting("SearchHeaderTruncationLength", "30"), out truncationLength);
            _truncationLength = truncationLength == 0 ? defaultTruncationLength : truncationLength;

            bool searchAutoComplete = GetBooleanSetting("SearchAutoComplete", false);

            // Both controls are hidden first and shown again only when autocomplete is on.
            autoCompleteContainer.Visible = false;
            autoCompleteSpinner.Visible = false;
            if (searchAutoComplete)
            {
                autoCompleteContainer.Visible = true;
                autoCompleteSpinner.Visible = true;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The key includes ModuleInstanceId, so each instance on a page adds its own script
            // entry.
            string key = "Search" + this.ModuleInstanceId.ToString();
            string keyValue = "window.truncationLength =" + _truncationLength.ToString() + ";";
            SiteContext.Current.PageScripts.Add(key, keyValue);
        }
    }
}
