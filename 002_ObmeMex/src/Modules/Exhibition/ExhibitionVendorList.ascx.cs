/*
 * Renders the enabled vendors of the exhibition category named by the "excatid" query value as an
 * HTML list written into a literal. It sets the page title from the category. Each vendor's linked
 * logo, name and booth number come from three services. A missing, non-numeric or disabled
 * category ends the request with an HTTP 404.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.UI;
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Search;
using VerticalPlatform.Core.Utilities;
using MelraDex.Web.Providers;

namespace ObmeMex.Modules.Exhibition
{
	/// <summary>
	/// This module lists the vendors that are part of an exhibition
	/// </summary>
	public class ExhibitionVendorList : ModuleBase
	{
		#region Controls

		protected Literal ltlVendorList;

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			RenderVendorList();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Renders the vendor list
		/// </summary>
		private void RenderVendorList()
		{
			int exhibitionCategoryId = 0;
			// Every path through this method either renders the list or throws a 404, depending on
			// this query value.
			string exhibitionCategoryIdString = Request.QueryString["excatid"];
			if (!string.IsNullOrEmpty(exhibitionCategoryIdString))
			{
				if (int.TryParse(exhibitionCategoryIdString, out exhibitionCategoryId))
				{
					var exhibitionService = ServiceFactory.CreateService<ExhibitionService>();
					var productService = ServiceFactory.CreateService<ProductService>();
					var mediaService = ServiceFactory.CreateService<MediaService>();

					ExhibitionCategory exhibitionCategory = exhibitionService.GetExhibitionCategory(exhibitionCategoryId);

					// A disabled category is treated like a missing page rather than rendered
					// empty.
					if (!exhibitionCategory.Enabled)
					{
						throw new HttpException(404, "Page not found.", 404);
					}

					Title = exhibitionCategory.Name;

					ExhibitionVendorCollection exhibitionVendors = exhibitionService.GetExhibitionVendorsByExhibitionCategoryIdList(exhibitionCategoryId);
					IEnumerable<ExhibitionVendor> sortedVendors;

					// The comparison is an exact, case-sensitive string match. With the default
					// "False", vendors are sorted by creation date. Any other value, for example
					// "True" or "false", keeps the order returned by the service.
					if (GetSetting("ExhibitionVendorListCustomSorting", "False") == "False")
					{
						sortedVendors = from exhibitionVendor in exhibitionVendors where exhibitionVendor.Enabled orderby exhibitionVendor.Created select exhibitionVendor;
					}
					else
					{
						sortedVendors = from exhibitionVendor in exhibitionVendors where exhibitionVendor.Enabled select exhibitionVendor;
					}

					// Count() runs the query. When no vendor is enabled, nothing is written and
					// the literal keeps its existing text.
					if (sortedVendors != null && sortedVendors.Count() > 0)
					{
						StringWriter html = new StringWriter(CultureInfo.CurrentCulture);
						HtmlTextWriter htmlWriter = new HtmlTextWriter(html);

						foreach (ExhibitionVendor colExhibitionVendor in sortedVendors)
						{
							Vendor vendor = productService.GetVendor(colExhibitionVendor.VendorId);

							string vendorInfo = string.Format(CultureInfo.CurrentCulture, "{0} Booth #{1}", vendor.Name, colExhibitionVendor.Booth);

							// Each vendor becomes an li holding a linked logo image, followed by a
							// "serviceName" div with the bold name and the booth number.
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

							// Attributes added before RenderBeginTag attach to the next opened
							// tag. Here the title and href both go on the anchor.
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorInfo);
							StringDictionary parameters = new StringDictionary();
							parameters.Add("aexcatid", exhibitionCategoryId.ToString(CultureInfo.InvariantCulture));
							// The link carries the category id as "aexcatid" so that the vendor
							// page is generated for this category.
							string navigateUrl = UrlProvider.GenerateNavigateUrl(ContentType.ExhibitionVendor, colExhibitionVendor.Id, parameters, SiteContext.Current.Site.Id);
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigateUrl);
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
							// These title, alt and src attributes land on the img tag opened
							// below.
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, vendorInfo);
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, vendorInfo);
							// The logo is resolved under the Exhibition content type from the
							// vendor's LogoName.
							string imagePath = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Exhibition, colExhibitionVendor.LogoName);
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imagePath);
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
							htmlWriter.RenderEndTag();
							htmlWriter.RenderEndTag();

							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "serviceName");
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
							htmlWriter.WriteEncodedText(vendor.Name);
							htmlWriter.RenderEndTag();

							htmlWriter.WriteEncodedText(string.Format(CultureInfo.CurrentCulture, " Booth #{0}", colExhibitionVendor.Booth));
							htmlWriter.RenderEndTag();
							htmlWriter.RenderEndTag();
						}

						ltlVendorList.Text = html.ToString();
					}
				}
				else
				{
					// This branch handles a category id that is present but not an integer.
					throw new HttpException(404, "Page not found.", 404);
				}
			}
			else
			{
				// This branch handles a missing or empty "excatid".
				throw new HttpException(404, "Page not found.", 404);
			}
		}

		#endregion
	}
}
