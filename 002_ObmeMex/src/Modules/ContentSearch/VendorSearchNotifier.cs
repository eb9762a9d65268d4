/*
 * Shows a notice above site-wide search results that suggests filtering by company when the search
 * matches vendors. OnInit reads the search text and the maximum vendor count, and OnLoad renders
 * before calling the base load. Rendering runs only without a vendor query parameter: it queries
 * Elasticsearch for matching vendors, has ProductService group them into a dictionary of vendors
 * with their vendor collections, and writes either a single-company prompt or a list of company
 * links. The resulting HTML goes into the notifier literal, and IsEmpty becomes true on every path
 * that produces no markup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Controls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;
using MelraDex.Web.Data.CompositeEntities;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.Modules.ContentSearch
{
    public class VendorSearchNotifier : ModuleBase
    {
        private readonly ElasticsearchService _searchService = ServiceFactory.CreateService<ElasticsearchService>();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();

        private bool _isEmpty;
        private string _searchText;
        /// <summary>
        /// Caps how many vendors RenderMultipleVendors lists, and is also doubled to size the
        /// vendor search.
        /// </summary>
        private int _maxVendorsCount;

        protected Literal notifier;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            PopulateEntitiesFromQueryString();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Rendering happens before base.OnLoad is called, so notifier text and IsEmpty are
            // already set when the base load runs.
            RenderNotifier();
            base.OnLoad(e);
        }
        #endregion Event Handlers

        private void PopulateEntitiesFromQueryString()
        {
            // Null when the search parameter is absent; it is passed to the search unchanged.
            _searchText = this.Request.QueryString["search"];

            int count;

            // A missing setting yields the default "100", while a present but non-integer value
            // falls back to 10.
            if (int.TryParse(GetSetting("VendorSearchNotifierMaxCount", "100"), out count))
            {
                _maxVendorsCount = count;
            }
            else
            {
                _maxVendorsCount = 10;
            }
        }

        private void RenderNotifier()
        {
            using (StringWriter swriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(swriter))
                {
                    // Any non-empty vendor parameter suppresses the notifier entirely and marks
                    // the module empty.
                    if (string.IsNullOrEmpty(Request.QueryString["vendor"]))
                    {
                        SiteSearchInformation siteSearchInformation = new SiteSearchInformation();
                        siteSearchInformation.Index = SiteContext.Current.Site.Code;
                        siteSearchInformation.SearchText = _searchText;
                        // Requests twice the display cap, e.g. a cap of 100 asks for 200 vendor
                        // documents.
                        siteSearchInformation.Size = (_maxVendorsCount * 2);
                        siteSearchInformation.Country = SiteContext.Current.CurrentUser.Country;

                        SiteSearchVendorResultDocument vdoc = _searchService.SearchSiteWideFilteredVendors(siteSearchInformation);

                        if (vdoc.Vendors != null
                            && vdoc.Vendors.Any())
                        {
                            // The matched vendor ids are joined into one comma-separated string;
                            // the returned keys decide how many companies are shown, and each
                            // value's ids are appended to that key's link id.
                            Dictionary<Vendor, VendorCollection> vendorsToRender = _productService.GetChildVendorsOrganizedByParentVendor(
                                StringHelper.GetCommaSeparatedString<SiteSearchCommonResultDocument>(vdoc.Vendors, v => v.Id));

                            if (vendorsToRender.Any())
                            {
                                //Check if there is exactly one parent vendor
                                //Render single vendor section
                                if (vendorsToRender.Keys.Count() == 1)
                                {
                                    RenderSingleVendor(htmlWriter, vendorsToRender);
                                }
                                //Check if there is one or more than one parent vendors
                                //Render multiple vendors section
                                else if (vendorsToRender.Keys.Count() > 1)
                                {
                                    RenderMultipleVendors(htmlWriter, vendorsToRender);
                                }

                                //Render the whole section
                                if (!string.IsNullOrEmpty(swriter.ToString()))
                                {
                                    notifier.Text = swriter.ToString();
                                }
                                else
                                {
                                    _isEmpty = true;
                                }
                            }
                            else
                            {
                                _isEmpty = true;
                            }
                        }
                        else
                        {
                            _isEmpty = true;
                        }
                    }
                    else
                    {
                        this._isEmpty = true;
                    }
                }
            }
        }

        private void RenderSingleVendor(HtmlTextWriter htmlWriter, Dictionary<Vendor, VendorCollection> vendorToRender)
        {
            // The dictionary has exactly one key on this path.
            Vendor singleVendor = vendorToRender.Keys.FirstOrDefault();

            if ((singleVendor != null)
                && (singleVendor.Enabled))
            {
                // Tags are stripped and entities decoded to plain text; WriteEncodedText below
                // re-encodes it for both the message and the link.
                string encodedVendorName = WebUtility.HtmlDecode(StringHelper.RemoveHtmlTags(singleVendor.Name));
                // The link id lists the vendor's own id first, then the ids from its collection,
                // passed through RemoveEndingComma, e.g. vendor 7 with 8 and 9 gives vendor_7,8,9.
                string commaSeparatedVendorsLink = StringHelper.RemoveEndingComma(string.Format("{0},{1}", singleVendor.Id, StringHelper.GetCommaSeparatedString<Vendor>(vendorToRender[singleVendor], cv => cv.Id)));
                string content = string.Format("Filter search results by the company, {0}. Close deeper search terms and click the company name to filter.", encodedVendorName);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "notification_message");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                htmlWriter.WriteEncodedText(content);
                // These attributes are added after the H3 is opened, so they land on the anchor
                // nested inside the heading after the message text.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "yes vendor_link");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "vendor_" + commaSeparatedVendorsLink);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.WriteEncodedText(encodedVendorName);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }


        private void RenderMultipleVendors(HtmlTextWriter htmlWriter, Dictionary<Vendor, VendorCollection> vendorsToRender)
        {
            string content = "Your search matches multiple companies. Use the list below to filter your results.";

            IEnumerable<Vendor> filtteredVendors;

            // At or below the cap the dictionary's own order is kept; above it vendors are sorted
            // by name and cut to the cap, e.g. 14 vendors with a cap of 10 show the first 10
            // alphabetically.
            if (vendorsToRender.Keys.Count <= _maxVendorsCount)
            {
                filtteredVendors = vendorsToRender.Keys;
            }
            else
            {
                filtteredVendors = from vendor in vendorsToRender.Keys orderby vendor.Name select vendor;
                filtteredVendors = filtteredVendors.Take(_maxVendorsCount);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "notification_message");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            htmlWriter.WriteEncodedText(content);
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "multiple_vendors");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            // Null and disabled vendors are skipped after the cap is applied, so the list can hold
            // fewer entries than the cap and may even be empty under its heading.
            foreach (Vendor item in filtteredVendors)
            {
                if ((item != null)
                    && (item.Enabled))
                {
                    string encodedVendorName = WebUtility.HtmlDecode(StringHelper.RemoveHtmlTags(item.Name));
                    string checkedVendor = StringHelper.RemoveEndingComma(string.Format("{0},{1}", item.Id, StringHelper.GetCommaSeparatedString<Vendor>(vendorsToRender[item], v => v.Id)));
                    // The li is opened before the attributes are added, so class, href and id go
                    // on the anchor.
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendor_link");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "vendor_" + checkedVendor);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.WriteEncodedText(encodedVendorName);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }
            // Closes the multiple_vendors list opened before the loop.
            htmlWriter.RenderEndTag();
        }
    }
}
