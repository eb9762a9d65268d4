/*
 * Lists the enabled specials of the exhibition vendor linked to ArticleId as HTML inside a
 * container div. Each special gets an "Add to My Show Specials" button that calls a client-side
 * script. The button is rendered disabled when the special's id is already in the "mySpecials"
 * cookie.
 */
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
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
	/// Displays all the specials a vendor has
	/// </summary>
	public class ExhibitionVendorSpecial : ModuleBase
	{
		#region Controls

		protected HtmlGenericControl divExhibitionVendorSpecial;

		#endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ArticleId
        /// </summary>
        public int ArticleId
        {
            // The caller must set this before load. At its default of 0, that value is passed to
            // the vendor lookup unchanged.
            get;
            set;
        }

      

        #endregion


		#region Fields

        private ExhibitionService _exhibitionService = ServiceFactory.CreateService<ExhibitionService>();

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

		    // When no vendor matches the article, nothing is added to the container.
		    ExhibitionVendor exhibitionVendor = _exhibitionService.GetExhibitionVendorByArticle(ArticleId);
            if (exhibitionVendor != null)
            {
                // Only enabled specials are kept here, so the Enabled check inside the loop always
                // passes.
                IEnumerable<VerticalPlatform.Core.Data.Entities.ExhibitionVendorSpecial> specials = from vs in _exhibitionService.GetExhibitionVendorSpecialsByExhibitionVendorId(exhibitionVendor.Id) where vs.Enabled select vs;
                // The writer is created even when there are no specials, so an empty literal is
                // then added to the container.
                StringWriter html = new StringWriter(CultureInfo.CurrentCulture);

                // The heading and wrapper div are written only when at least one special exists.
                if (specials.Count() > 0)
                {
                    HtmlTextWriter htmlWriter = new HtmlTextWriter(html);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "companyInfo");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                    htmlWriter.Write("Company Specials");
                    htmlWriter.RenderEndTag();
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "companySpecial");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    foreach (VerticalPlatform.Core.Data.Entities.ExhibitionVendorSpecial vendorSpecial in specials)
                    {
                        if (vendorSpecial.Enabled)
                        {
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "companyListing");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
                            htmlWriter.WriteEncodedText(vendorSpecial.Title);
                            htmlWriter.RenderEndTag();
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                            htmlWriter.WriteEncodedText(vendorSpecial.Description);
                            htmlWriter.RenderEndTag();
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "button");

                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Add to My Show Specials");
                            // The script receives the special's id and the clicked anchor.
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.ExhibitionVendorSpecial.AddToMyShowSpecials(" + vendorSpecial.Id.ToString() + ", this)");
                            // The button is disabled when the cookie already lists this id.
                            if (this.IsAlreadyAddedToMySpecials(vendorSpecial.Id))
                            {
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                            }
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                            htmlWriter.Write("Add to My Show Specials");
                            htmlWriter.RenderEndTag();
                            htmlWriter.RenderEndTag();
                        }
                    }

                    // Closes the "companySpecial" wrapper div opened before the loop.
                    htmlWriter.RenderEndTag();
                }

                divExhibitionVendorSpecial.Controls.Add(new LiteralControl(html.ToString()));
            }

            
		}
		#endregion

		#region Private Helpers

        /// <summary>
        /// Checks to see if this special is part of the "my show specials"
        /// </summary>
        /// <param name="exhibitionVendorSpecialId"></param>
        /// <returns></returns>
        private bool IsAlreadyAddedToMySpecials(int exhibitionVendorSpecialId)
        {
            // Reads the "mySpecials" cookie as pipe-separated ids and skips entries that don't
            // parse. For example, "12|x|7" with id 7 returns true, "x" is ignored, and id 5
            // returns false. A missing or empty cookie returns false.
            bool added = false;
            if (Request.Cookies["mySpecials"] != null)
            {
                string cookieValue = Request.Cookies["mySpecials"].Value;
                if (!string.IsNullOrEmpty(cookieValue))
                {
                    string[] items = cookieValue.Split("|".ToCharArray());
                    foreach (string item in items)
                    {
                        int itemId = 0;
                        if (int.TryParse(item, out itemId))
                        {
                            if (exhibitionVendorSpecialId == itemId)
                                added = true;
                        }
                    }
                }
            }
            return added;
        }

		#endregion
	}
}
