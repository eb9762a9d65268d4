/*
 * Shows a random subset of the site's tabbed vendors, each as a list row. A row has a linked name
 * and, when the vendor has one, a truncated profile blurb with a "Read More" link. OnLoad fills
 * the vendor collection before rendering, and the count and summary length come from module
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Search;
using VerticalPlatform.Core.Utilities;
using MelraDex.Web.Providers;
using Seed = VerticalPlatform.Core.Search.Seed;
using VerticalPlatform.Core.Web;

namespace ObmeMex.Modules.VendorDetail
{
	/// <summary>
	/// Lists a random selection of tabbed vendors
	/// </summary>
	public class FeaturedVendors : ModuleBase
	{

		#region Fields
		private ProductService _productService = ServiceFactory.CreateService<ProductService>();
		private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();

		/// <summary>
		/// Filled in OnLoad before RenderVendors reads it.
		/// </summary>
		private VendorCollection _vendors;
		#endregion

		#region Controls

		protected HtmlGenericControl FeaturedVendorsModuleHolder;
		protected Literal featuredVendors;
		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            _vendors = _productService.GetTabbedVendors(SiteContext.Current.Site.Id);
            RenderVendors();

            UpdateDependentModules();
		}


        /// <summary>
        /// Generate a list of vendors
        /// </summary>
        private void RenderVendors()
        {

          
            // The default of "0" means Take(0), so no vendors render when the setting is absent.
            int numOfVendoersToDisplay = int.Parse(GetSetting("FeaturedVendorsToDisplay", "0"));

            StringWriter html = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(html);
            // Ordering by a fresh Guid per element shuffles the list. With 10 tabbed vendors and a
            // setting of 3, three distinct vendors are picked at random on each load.
            IEnumerable<Vendor> vendorList = _vendors.OrderBy(x => Guid.NewGuid()).Take(numOfVendoersToDisplay);

            foreach (Vendor vendor in vendorList)
            {
                RenderVendor(vendor, htmlWriter);
            }

            featuredVendors.Text = html.ToString();
        }

		/// <summary>
		/// Renders a vendor to an HTML writer
		/// </summary>
		/// <param name="vendor"></param>
		/// <param name="writer"></param>
        private void RenderVendor(Vendor vendor, HtmlTextWriter writer)
		{

			// This setting is re-read for every vendor, because the value is shortened below when
			// the blurb is shorter.
			int veiwDetailsCharCount = int.Parse(GetSetting("FeaturedVendorsSummaryLength", "0"));

            // The same fixed URL is used for the title link and the "Read More" link.
            FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Vendor, vendor.Id);

            VendorParameter vendorParameter = _productService.GetVendorParameter(vendor.Id, ParameterType.ProfileBlurb);

				writer.AddAttribute(HtmlTextWriterAttribute.Class, "articleListRow");
				writer.RenderBeginTag(HtmlTextWriterTag.Li);

					writer.AddAttribute(HtmlTextWriterAttribute.Class, "articleListTitle");
					writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, fixedUrl.Url);
					writer.AddAttribute(HtmlTextWriterAttribute.Title, vendor.Name);
					writer.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");
					writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText(vendor.Name);
					writer.RenderEndTag();
					writer.RenderEndTag();
				// Vendors without a blurb get only the title row.
				if (vendorParameter != null && !string.IsNullOrEmpty(vendorParameter.ParameterValue))
				{
					// Clamps the cut length to the blurb. For example, a 40-character blurb with a
					// setting of 150 gives Substring(0, 40), the whole text followed by "... ".
					if (vendorParameter.ParameterValue.Length < veiwDetailsCharCount)
					{
						veiwDetailsCharCount = vendorParameter.ParameterValue.Length;
					}

					writer.AddAttribute(HtmlTextWriterAttribute.Class, "articleListSummary");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.WriteEncodedText(vendorParameter.ParameterValue.Substring(0, veiwDetailsCharCount) + "... ");
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, fixedUrl.Url);
                        writer.AddAttribute(HtmlTextWriterAttribute.Title, vendor.Name);
                        writer.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                            writer.Write("Read More");
                        writer.RenderEndTag();
                    writer.RenderEndTag(); // articleListSummary
				}

			// Closes the li opened for the row, whether or not a summary was written.
			writer.RenderEndTag();  // article list row

		}

		#endregion

	}
}
