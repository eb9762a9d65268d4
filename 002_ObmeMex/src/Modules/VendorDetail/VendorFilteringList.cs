/*
 * Renders a checkbox list of the parent vendors for the category named in the query string, so a
 * page can offer vendor filters. During init, GetQueryStringValues copies the raw vids and catid
 * values into fields. RenderVendors then loads the category, fetches its parent vendors with the
 * current user's location, and writes an unordered list into a string buffer that becomes the
 * inner HTML of divParentVendors. Vendor ids listed in vids are rendered pre-checked. IsEmpty
 * reports true when the category is missing, unparsable or a search category, or when it has no
 * parent vendors.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.VendorDetail
{
    public class VendorFilteringList : ModuleBase
    {
        #region Data

        /// <summary>
        /// Set by RenderVendors when there is nothing to show, and exposed through IsEmpty.
        /// </summary>
        private bool _isEmpty = false;        
        /// <summary>
        /// Holds the comma-separated vendor ids from vids, and stays empty when that parameter is
        /// absent or whitespace.
        /// </summary>
        private string _vendorIds = string.Empty;
        private string _categoryId = string.Empty;
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        protected HtmlGenericControl divParentVendors;

        #endregion Data

        #region Properties

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Raises the Initialise event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Times the whole init, including the query read and rendering, and logs it under the
            // label Init.
            System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
            w.Start();
            base.OnInit(e);

            GetQueryStringValues();

            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture)))
            {
                RenderVendors(htmlWriter);
                // This runs even when RenderVendors returned early, in which case the div receives
                // an empty string.
                divParentVendors.InnerHtml = htmlWriter.InnerWriter.ToString();
            }
            w.Stop();
            LogTime((int)w.ElapsedMilliseconds,"Init");

        }
        #endregion Event Handlers

        #region Private Methods

        private void GetQueryStringValues()
        {
            string vendorIds = Request.QueryString["vids"];
            if (!string.IsNullOrWhiteSpace(vendorIds))
            {
                _vendorIds = vendorIds;
            }

            string categoryId = Request.QueryString["catid"];

            if (!string.IsNullOrWhiteSpace(categoryId))
            {
                _categoryId = categoryId;
            }
        }

        private void RenderVendors(HtmlTextWriter htmlWriter)
        {
            Category category = null;
            int categoryIdValue;
            // An empty or non-numeric catid leaves category null, so the module reports empty
            // instead of throwing.
            if (int.TryParse(_categoryId, out categoryIdValue))
            {
                category = _categoryService.GetById(categoryIdValue);
            }

            if (category == null || category.IsSearchCategory)
            {
                _isEmpty = true;
                return;
            }

            System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
            // Passes the loaded category's Id together with the current user's location. The
            // elapsed milliseconds are logged separately from the rendering time.
            VendorCollection vendors = _productService.GetParentVendorsByCategoryId(category.Id, SiteContext.Current.CurrentUser.Location);
            w.Stop();
            LogTime((int)w.ElapsedMilliseconds, "GetParentVendorsByCategoryId");

            if (vendors.Count > 0)
            {
                w.Restart();

                string[] vendorIds = null;
                if (!string.IsNullOrWhiteSpace(_vendorIds))
                {
                    // Split keeps tokens exactly as sent. For example, vids=3,5 yields "3" and
                    // "5", while "3, 5" yields " 5", which matches no vendor id below.
                    vendorIds = _vendorIds.Split(',');
                }

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                // Vendors are listed alphabetically by name, whatever order the service returns
                // them in.
                foreach (Vendor vendor in vendors.OrderBy(x => x.Name))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    // The writer holds these attributes and attaches them to the next
                    // RenderBeginTag, which is the input, not the li that is already open.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, vendor.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");

                    if (vendorIds != null)
                    {
                        // A vendor is checked when the invariant-culture string of its id equals
                        // one of the tokens from vids.
                        if (vendorIds.Contains(vendor.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                        {
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Checked, "True");
                        }
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.WriteEncodedText(vendor.Name);
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderEndTag();
                }
                w.Stop();
                LogTime((int)w.ElapsedMilliseconds, "Rendering Vendors");
            }
            else
            {
                _isEmpty = true;
            }
        }
		#endregion Private Methods
    }
}
