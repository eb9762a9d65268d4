/*
 * Shows a vendor's stored summary text on the vendor profile page. OnLoad reads the vendor id from
 * the query string and checks the Summary display setting for the current page. If both pass, it
 * copies the VendorSummary parameter into the vendorSummary element as inner HTML. A missing id, a
 * refused check or an empty parameter marks the module empty instead, and UpdateDependentModules
 * runs afterwards in every case.
 */
using System;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.VendorDetail
{
    public class VendorSummary : ModuleBase
    {
        #region Data

        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private int _vendorId;
        private bool _isEmpty = false;

        protected HtmlGenericControl vendorSummary;

        #endregion Data

        #region Properties

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The title is set before any check, so it is present even when the module ends up
            // empty.
            Title = "Vendor Summary";
            LoadQueryStringData();

            // A missing or non-numeric vendor value leaves _vendorId at 0, which short-circuits
            // the display check.
            if (_vendorId > 0 &&
                _productService.ShouldRenderVendorProfileModule(
                        _vendorId,
                        VendorProfileDisplaySettings.Summary,
                        MelraDex.Web.SiteContext.Current.CurrentPage.Name))
            {
                VendorParameter vendorParameter = _productService.GetVendorParameter(_vendorId, ParameterType.VendorSummary);

                if (vendorParameter != null && !string.IsNullOrEmpty(vendorParameter.ParameterValue))
                {
                    // The stored value is used as markup as it stands, without encoding.
                    vendorSummary.InnerHtml = vendorParameter.ParameterValue;
                }
                else {
                    _isEmpty = true;
                }
            }
            else {
                _isEmpty = true;
            }
            UpdateDependentModules();
        }

        // Load query string data
        private void LoadQueryStringData() {
            if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
            {
                int vendorId;
                if (int.TryParse(Request.QueryString["vendor"], out vendorId))
                {
                    _vendorId = vendorId;
                }
            }
        }

        #endregion Event Handlers
    }
}
