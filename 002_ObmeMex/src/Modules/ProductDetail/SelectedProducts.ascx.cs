/*
 * On load, points the compare link at the horizontal matrix page and the action link at the
 * primary lead form. It copies "catid" into a hidden field, sets the prompt text from a setting
 * with a default sentence, and shows the clear-all link only when its setting is on.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.ProductDetail
{
    public partial class SelectedProducts : ModuleBase
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            lnkSelProCompare.NavigateUrl = UrlBuilder.GetHorizontalMatrixPageUrl(SiteId);
            lnkSelProAction.NavigateUrl = UrlBuilder.GetLeadFormUrl(SiteId, "PrimaryLeadForm", string.Empty, string.Empty);
            // Copies the raw query-string value, which is null when "catid" is absent; it is not
            // parsed here.
            hdnCategoryId.Value = Request.QueryString["catid"];

            promptSpan.InnerText = GetSetting("SelectedProductsSelectPrompt", "Select products to compare by checking the boxes next to the items.");
            clearSelectedProducts.Visible = GetBooleanSetting("SelectedProductsEnableClearAllButton", false);
        }
    }
}
