/*
 * Sets up a vendor-scoped search box and exposes the id of the vendor profile tab container to the
 * page through a hidden input. OnLoad reads the vendor id from the query string and asks the
 * product service whether the search box may appear for that vendor on the current page. If it
 * may, OnLoad fills the box's placeholder with the vendor's name and writes the hidden input into
 * the details literal. The container id comes from scanning the module's sibling controls for a
 * tab container whose custom CSS class contains vendorProfileTabContainer, and 0 is written when
 * none is found. IsEmpty becomes true only when the display check refuses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Util;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web.UI;
using ObmeMex.Containers.TabContainer;



namespace ObmeMex.Modules.VendorDetail
{
    public class VendorSearchBox : ModuleBase
    {
        #region Private / Protected Variables

        // Vendor Profile TabContainer Name.
        private const string TabContainerName = "containers_tabcontainer_tabcontainer_ascx";
        /// <summary>
        /// Matched as a substring of the container's custom CSS class, so it is also found inside
        /// longer class lists.
        /// </summary>
        private const string VendorProfileTabContainerClass = "vendorProfileTabContainer";

        protected HtmlInputText searchText;
        protected Literal details;

        #endregion Private / Protected Variables

        #region Constants

        // Search box placeholder text
        private const string SearchBoxPlaceHolderText = "Search for \"{0}\" products, articles, videos and other content.";
        #endregion Constants

        #region Variables available in front end

        private bool _isEmpty = false;
        /// <summary>
        /// Stays 0 when the vendor value is missing or non-numeric.
        /// </summary>
        private int _vendorId = 0;
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        #endregion Variables available in front end

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadQueryStringParameters();

            bool renderVendorProfileModules = true;
            // Without a valid vendor id, the display check is skipped and the module still renders
            // the hidden input. Whether a placeholder is set then depends on what GetVendor
            // returns.
            if (_vendorId > 0)
            {
                renderVendorProfileModules = _productService.ShouldRenderVendorProfileModule(
                    _vendorId,
                    VerticalPlatform.Core.Data.Entities.VendorProfileDisplaySettings.VendorSearchBox,
                    MelraDex.Web.SiteContext.Current.CurrentPage.Name);
            }

            if (renderVendorProfileModules)
            {
                VerticalPlatform.Core.Data.Entities.Vendor vendor = _productService.GetVendor(_vendorId);
                // The placeholder is set only for an enabled vendor with a name, after passing
                // that name through HtmlHelper.GetPureText. For example, a vendor named Delta
                // gives: Search for "Delta" products, articles, videos and other content.
                if (vendor != null && !string.IsNullOrEmpty(vendor.Name) && vendor.Enabled)
                {
                    searchText.Attributes.Add("placeholder",
                        string.Format(SearchBoxPlaceHolderText, HtmlHelper.GetPureText(vendor.Name)));
                }
                using (StringWriter output = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(output))
                    {
                        int tabContainerId = FindVendorProfileTabsContainerId();
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                        // Written with the fixed element id hiddenTabId, carrying the container id
                        // or 0 when no matching container exists.
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hiddenTabId");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, tabContainerId.ToString(CultureInfo.InvariantCulture));
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                        htmlWriter.RenderEndTag();

                        if (!string.IsNullOrEmpty(output.ToString()))
                        {
                            details.Text = output.ToString();
                        }
                    }
                }

            }
            else
            {
                _isEmpty = true;
                return;
            }
        }

        // Find vendor profile tab ..
        private int FindVendorProfileTabsContainerId()
        {
            int vendorTabContainerId = 0;

            TabContainer vendorTabContainer = GetVendorProfileTabContainer();
            if (vendorTabContainer != null)
            {
                // Returns the container's ModuleInstanceId; the 0 set above stands for no
                // container found.
                vendorTabContainerId = vendorTabContainer.ModuleInstanceId;
            }
            return vendorTabContainerId;
        }

        private TabContainer GetVendorProfileTabContainer()
        {
            TabContainer tabContainer = null;

            try
            {
                // Only the module's siblings under the same parent are searched, not the whole
                // page. If several controls match, the last one wins.
                foreach (Control controlIterator in this.Parent.Controls)
                {
                    // Compared by runtime type name, so only controls whose class has exactly this
                    // name are cast to TabContainer.
                    if (controlIterator.GetType().Name == TabContainerName)
                    {
                        TabContainer currentTabContainer = (TabContainer)controlIterator;
                        if (currentTabContainer.ModuleInstanceInformation.Instance.CustomCssClass.Contains(VendorProfileTabContainerClass))
                        {
                            tabContainer = currentTabContainer;
                        }
                    }
                } // collection iteration ended  
            }
            catch (ModuleException moduleException)
            {
                VerticalPlatform.Core.Log.Error(moduleException);
            }
            return tabContainer;
        }

        private void LoadQueryStringParameters()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
            {
                int vendorId;
                if (int.TryParse(Request.QueryString["vendor"], out vendorId))
                {
                    _vendorId = vendorId;
                }
            }
        }
    }
}
