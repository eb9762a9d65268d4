namespace ObmeMex.Modules.VendorDetail
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web.UI;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    /// <summary>
    /// The Office Setup Module.
    /// </summary>
    public class OfficeSetup : ModuleBase
    {
        /// <summary>
        /// Used to delimit multiple values stored in content attributes.
        /// </summary>
        private const char Delimiter = ',';

        /// <summary>
        /// Set the CSS class.
        /// </summary>
        private const string RowClass = "defaultRowVendor";

        /// <summary>
        /// The odd row class.
        /// </summary>
        private const string OddRowClass = "oddRowVendor";

        /// <summary>
        /// The module container.
        /// </summary>
        protected HtmlGenericControl divOfficeSetupModule;

        /// <summary>
        /// The vendors place holder.
        /// </summary>
        protected PlaceHolder phVendors;

        /// <summary>
        /// The save link.
        /// </summary>
        protected HyperLink lnkSave;

        /// <summary>
        /// The display mode default to "One Column".
        /// </summary>
        private string _displayMode = string.Empty;

        /// <summary>
        /// The product service.
        /// </summary>
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();

        /// <summary>
        /// The lead type default to "PrimaryLeadForm".
        /// </summary>
        private string _leadTypeSetting = string.Empty;

        /// <summary>
        /// The submit button text.
        /// </summary>
        private string _submitButtonText = string.Empty;

        /// <summary>
        /// The image size.
        /// </summary>
        private ThumbImagesSize _imageSize;

        /// <summary>
        /// The lead service.
        /// </summary>
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();

        /// <summary>
        /// The show vendor image flag.
        /// </summary>
        private bool _showVendorImage;

        /// <summary>
        /// The show vendor description flag.
        /// </summary>
        private bool _showVendorDescription;

        /// <summary>
        /// The has image.
        /// </summary>
        private bool _hasImage;

        /// <summary>
        /// The has description.
        /// </summary>
        private bool _hasDescription;

        /// <summary>
        /// The lead URL.
        /// </summary>
        private string _leadFormUrl = string.Empty;

        /// <summary>
        /// The num chars.
        /// </summary>
        private int _descriptionLength;

        /// <summary>
        /// Gets the office setup content id.
        /// </summary>
        /// <value>The office setup content id.</value>
        protected string OfficeSetupContentId
        {
            get
            {
                // The id includes the module instance id so that several instances on one page get
                // different ids.
                return "officeSetupContent_" + this.ModuleInstanceId;
            }
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Settings must be read before rendering. RenderVendorList uses the lead type, sizes
            // and flags that this call sets.
            this.GetOfficeSetupSettings();
            this.RenderVendorList(this._showVendorDescription, this._showVendorImage);
            this.SetSubmitButtonText();
            this.UpdateDependentModules();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender" /> event.
        /// Render javascript.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // This runs in PreRender because it relies on _leadFormUrl and _leadTypeSetting, which
            // OnLoad has already filled in.
            this.AddStartupScripts();
        }

        /// <summary>
        /// Renders the vendor list sub set.
        /// </summary>
        /// <param name="vendors">The vendors.</param>
        /// <param name="officeSetups">The office setups.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="imageSize">Size of the image.</param>
        /// <param name="showDescription">The show description.</param>
        /// <param name="showImage">The show image.</param>
        /// <param name="actionId">The action id.</param>
        /// <param name="descriptionLength">Length of the description.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <returns>Html writer containing the rendered list.</returns>
        private static HtmlTextWriter RenderVendorListSubSet(VendorCollection vendors, VendorOfficeSetupCollection officeSetups, string className, ThumbImagesSize imageSize, bool showDescription, bool showImage, int actionId, int descriptionLength, HtmlTextWriter htmlWriter)
        {
            // An empty subset writes nothing. With a single vendor in two-column mode, only the
            // left list appears.
            if (vendors.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, className);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                // The header and footer both carry the check-all and uncheck-all links, so the
                // links appear above and below each list.
                htmlWriter = RenderVendorListHeader(showDescription, showImage, htmlWriter);
                int i = 0;

                foreach (Vendor vendor in vendors)
                {
                    string cssClass = RowClass;
                    i++;
                    // The counter starts at 1 for the first row, so rows 1, 3, 5 get
                    // "defaultRowVendor oddRowVendor" and rows 2, 4 get "defaultRowVendor" only.
                    if (i % 2 == 1)
                    {
                        cssClass = RowClass + " " + OddRowClass;
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osSelectCol");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osVendor");
                    // Checkbox ids and values use the invariant culture, so the vendor id appears
                    // as plain digits whatever the current culture is.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "chkVendorList_" + vendor.Id.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, vendor.Id.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag(); // input
                    htmlWriter.RenderEndTag(); // div

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osVendorNameCol");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.WriteEncodedText(vendor.Name);
                    htmlWriter.RenderEndTag(); // div

                    if (showDescription)
                    {
                        // The match must agree on action, vendor and current site. If there is no
                        // match, the description cell is still written, empty, so the columns stay
                        // aligned.
                        VendorOfficeSetup officeSetup = officeSetups.FirstOrDefault(item => item.ActionId == actionId && item.VendorId == vendor.Id && item.SiteId == SiteContext.Current.Site.Id);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osVendorDescCol");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        if (officeSetup != null)
                        {
                            string description = officeSetup.Description;
                            // A length of 0 or less, including the default when the setting is
                            // absent, writes the full description.
                            if (descriptionLength > 0)
                            {
                                description = HtmlHelper.TruncateHtml(officeSetup.Description, descriptionLength, string.Empty);
                                htmlWriter.Write(description);
                                // The ellipsis test uses the length of the raw description. For
                                // example, 250 characters with a limit of 100 gives the truncated
                                // text followed by "...".
                                if (officeSetup.Description.Length > descriptionLength)
                                {
                                    htmlWriter.Write("...");
                                }
                            }
                            else
                            {
                                htmlWriter.Write(officeSetup.Description);
                            }
                        }

                        htmlWriter.RenderEndTag(); // div
                    }

                    if (showImage)
                    {
                        htmlWriter = RenderVendorImage(vendor, imageSize, htmlWriter);
                    }

                    htmlWriter.RenderEndTag(); // li
                }

                htmlWriter = RenderVendorListFooter(htmlWriter);
                htmlWriter.RenderEndTag(); // ul
            }

            return htmlWriter;
        }

        /// <summary>
        /// Renders the vendor list footer.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <returns>Footer html.</returns>
        private static HtmlTextWriter RenderVendorListFooter(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorRowFooterCSSClass");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osSelectAllColFooter");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter = RenderSelectLinks(htmlWriter);
            htmlWriter.RenderEndTag(); // div
            htmlWriter.RenderEndTag(); // li
            return htmlWriter;
        }

        /// <summary>
        /// Renders the vendor image.
        /// </summary>
        /// <param name="vendor">The vendor.</param>
        /// <param name="imageSize">Size of the image.</param>
        /// <param name="writer">The writer.</param>
        /// <returns>Vendor image element.</returns>
        private static HtmlTextWriter RenderVendorImage(Vendor vendor, ThumbImagesSize imageSize, HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "osVendorImgCol");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The image cell is always written, even when there is no logo or no image URL, so
            // rows keep the same column layout.
            if (vendor.HasImage)
            {
                string imageUrl = ServiceFactory.CreateService<MediaService>().GetContentImage(SiteContext.Current.Site, ContentType.VendorLogo, vendor.Id, imageSize);
                string vendorUrl = UrlBuilder.GetVendorDetailPageUrl(vendor.Id);

                if (!string.IsNullOrEmpty(imageUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, "lnkVendor" + vendor.Id.ToString(CultureInfo.InvariantCulture));
                    // When no detail page URL exists, the anchor is still rendered but without an
                    // href.
                    if (!string.IsNullOrEmpty(vendorUrl))
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, vendorUrl);
                    }

                    writer.RenderBeginTag(HtmlTextWriterTag.A);

                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorImage");
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, "imgVendor_" + vendor.Id.ToString(CultureInfo.InvariantCulture));
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, vendor.Name);
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, vendor.Name);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img); // img
                    writer.RenderEndTag(); // img

                    writer.RenderEndTag(); // a
                }
            }

            writer.RenderEndTag(); // div

            return writer;
        }

        /// <summary>
        /// Renders the vendor list header.
        /// </summary>
        /// <param name="showDescription">The show description.</param>
        /// <param name="showImage">The show image.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <returns>Vendor list header html.</returns>
        private static HtmlTextWriter RenderVendorListHeader(bool showDescription, bool showImage, HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorRowHeader");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osSelectColHeader");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter = RenderSelectLinks(htmlWriter);

            htmlWriter.RenderEndTag(); // div
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osNameColHeader");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.Write("Supplier");

            htmlWriter.RenderEndTag(); //div

            if (showDescription)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osDescColHeader");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write("Description");
                htmlWriter.RenderEndTag(); //div
            }

            if (showImage)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "osImgColHeader");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write("Logo");
                htmlWriter.RenderEndTag(); //div
            }

            htmlWriter.RenderEndTag(); // li
            return htmlWriter;
        }

        /// <summary>
        /// Renders the select links.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <returns>Select links html.</returns>
        private static HtmlTextWriter RenderSelectLinks(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectLink");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectAll");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("CHECK ALL");
            htmlWriter.RenderEndTag(); // a

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectNone");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("UNCHECK ALL");
            htmlWriter.RenderEndTag(); // a

            htmlWriter.RenderEndTag(); // div
            return htmlWriter;
        }

        /// <summary>
        /// Sets the button text.
        /// </summary>
        private void SetSubmitButtonText()
        {
            // If no text is configured, the link keeps the text given in the markup.
            if (!string.IsNullOrEmpty(this._submitButtonText))
            {
                this.lnkSave.Text = this._submitButtonText;
            }
        }

        /// <summary>
        /// Renders the vendor list.
        /// </summary>
        /// <param name="showDescription">The show description.</param>
        /// <param name="showImage">The show image.</param>
        private void RenderVendorList(bool showDescription, bool showImage)
        {
            var sw = new StringWriter(CultureInfo.CurrentCulture);
            var htmlWriter = new HtmlTextWriter(sw);
            VendorCollection vendors = new VendorCollection();

            VerticalPlatform.Core.Data.Entities.Action action = this._leadService.GetAction(SiteContext.Current.Site.Id, VerticalPlatform.Core.Data.Entities.ActionType.OfficeSetup, this._leadTypeSetting);
            int actionId = action.Id;

            // Vendors are sorted by name before any column split. In two-column mode the list then
            // reads alphabetically across the columns.
            vendors.AddRange(this._productService.GetOfficeSetupVendorsByActionId(actionId, SiteContext.Current.Site.Id).OrderBy(x => x.Name));

            VendorOfficeSetupCollection officeSetups = new VendorOfficeSetupCollection();
            if (showDescription)
            {
                officeSetups = this._productService.GetVendorOfficeSetupsByActionIdSiteId(actionId, SiteContext.Current.Site.Id);
                // The description column is kept only if at least one office setup has non-empty
                // text. Otherwise the header and every cell for that column are dropped.
                this._hasDescription = officeSetups.FirstOrDefault(item => !string.IsNullOrEmpty(item.Description)) != null;
                showDescription = showDescription && this._hasDescription;
            }

            if (showImage)
            {
                // The logo column follows the same rule. It is shown only if at least one listed
                // vendor has an image.
                this._hasImage = vendors.FirstOrDefault(item => item.HasImage) != null;
                showImage = showImage && this._hasImage;
            }

            VendorCollection left = new VendorCollection();
            VendorCollection right = new VendorCollection();
            // When no vendors are found, nothing is added to the placeholder and the display mode
            // setting is not read.
            if (vendors != null && vendors.Count > 0)
            {
                // retrieve the display mode
                string tmpDisplayMode = this.GetSetting("OfficeSetupVendorListDisplayMode");
                // If the setting is missing, the display mode is one column. Any value other than
                // exactly "Two Columns" after trimming, compared case-sensitively, also renders
                // one column.
                if (!string.IsNullOrEmpty(tmpDisplayMode))
                {
                    this._displayMode = tmpDisplayMode.Trim();
                }
                else
                {
                    this._displayMode = "One Column";
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorList");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                if (this._displayMode == "Two Columns")
                {
                    // Vendors alternate between the columns by index. For 5 vendors, indexes 0, 2
                    // and 4 go left and 1 and 3 go right. The left column never holds fewer than
                    // the right.
                    for (int i = 0; i <= vendors.Count - 1; i++)
                    {
                        if (i % 2 == 0)
                        {
                            left.Add(vendors[i]);
                        }
                        else
                        {
                            right.Add(vendors[i]);
                        }
                    }

                    // Each column is rendered as its own list with its own header, footer and row
                    // striping.
                    htmlWriter = RenderVendorListSubSet(left, officeSetups, "vendorsTwoColumnLeft", this._imageSize, showDescription, showImage, actionId, this._descriptionLength, htmlWriter);
                    htmlWriter = RenderVendorListSubSet(right, officeSetups, "vendorsTwoColumnright", this._imageSize, showDescription, showImage, actionId, this._descriptionLength, htmlWriter);
                }
                else
                {
                    htmlWriter = RenderVendorListSubSet(vendors, officeSetups, "vendorsOneColumn", this._imageSize, showDescription, showImage, actionId, this._descriptionLength, htmlWriter);
                }

                htmlWriter.RenderEndTag(); // div
                // The finished markup is added as one literal, so the list is not made of server
                // controls and keeps no state of its own.
                this.phVendors.Controls.Add(new LiteralControl(sw.ToString()));

                htmlWriter.Dispose();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Gets the office setup settings.
        /// </summary>
        private void GetOfficeSetupSettings()
        {
            // get lead type
            string tmpLeadType = this.GetSetting("OfficeSetupLeadType");
            // An empty or missing lead type falls back to "PrimaryLeadForm". The same value is
            // used for the action lookup and for the lead URL.
            if (!string.IsNullOrEmpty(tmpLeadType))
            {
                this._leadTypeSetting = tmpLeadType.Trim();
            }
            else
            {
                this._leadTypeSetting = "PrimaryLeadForm";
            }

            // get lead URL
            string tmpLeadFormUrl = this.GetSetting("OfficeSetupLeadPageUrl");

            if (!string.IsNullOrEmpty(tmpLeadFormUrl))
            {
                this._leadFormUrl = tmpLeadFormUrl.Trim();
            }

            // get submit button text
            string tmpSubmitButtonText = this.GetSetting("OfficeSetupLeadSubmitButtonText");

            if (!string.IsNullOrEmpty(tmpSubmitButtonText))
            {
                this._submitButtonText = tmpSubmitButtonText.Trim();
            }

            // get description length
            string tmpLength = this.GetSetting("OfficeSetupVendorDescriptionLength");
            if (!string.IsNullOrEmpty(tmpLength))
            {
                // A value that is not an integer throws FormatException here and stops the module
                // from loading.
                this._descriptionLength = int.Parse(tmpLength, CultureInfo.InvariantCulture);
            }

            // retrieve the size of the image
            string tmpImageSize = this.GetSetting("OfficeSetupThumbnailImageSize", string.Empty);
            if (!string.IsNullOrEmpty(tmpImageSize))
            {
                // Enum.Parse is case-sensitive as called, and an unknown name throws. Without the
                // setting, _imageSize stays at the enum's default value.
                this._imageSize = (ThumbImagesSize)Enum.Parse(typeof(ThumbImagesSize), tmpImageSize);
            }

            // retrieve the Show Vendor Image flag.
            this._showVendorImage = this.GetBooleanSetting("OfficeSetupShowVendorImage", false);

            // retrieve the Show Vendor Description flag.
            this._showVendorDescription = this.GetBooleanSetting("OfficeSetupShowVendorDescription", false);
        }

        /// <summary>
        /// Add Javascript to the page.
        /// </summary>
        private void AddStartupScripts()
        {
            string key = "OfficeSetup_" + this.ModuleInstanceId;
            // The key is per module instance. Each instance registers its own script once, and
            // running this again for the same instance adds nothing.
            if (!SiteContext.Current.PageScripts.ContainsKey(key))
            {
                // lead URL rendering.
                string leadURL;
                // There are three URL forms. With no setting, the URL is built from the site and
                // the lead type. A value not starting with "http" (checked case-insensitively) is
                // treated as a page path. A value starting with "http", which includes "https", is
                // treated as a full URL.
                if (string.IsNullOrEmpty(this._leadFormUrl))
                {
                    leadURL = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, this._leadTypeSetting, string.Empty, string.Empty);
                }
                else if (!this._leadFormUrl.ToLowerInvariant().StartsWith("http", StringComparison.InvariantCulture))
                {
                    leadURL = UrlBuilder.GetLeadFormUrl(this._leadFormUrl, SiteContext.Current.Site.Id, this._leadTypeSetting, string.Empty);
                }
                else
                {
                    leadURL = UrlBuilder.GetLeadFormUrlFromFullUrl(this._leadFormUrl, SiteContext.Current.Site.Id, this._leadTypeSetting);
                }

                // The module instance id goes into the class list as well, so the client script
                // can find this instance's container even when the same module appears more than
                // once on a page.
                string elementId = "os_" + this.ModuleInstanceId.ToString();
                string moduleClassName = "OfficeSetupModule " + elementId;
                this.divOfficeSetupModule.Attributes.Add("Class", moduleClassName);

                // The lead URL and the element id are pasted between single quotes in the script
                // text, with the lead URL encoded as a JavaScript string literal. The
                // ContentType.VendorLogo number is passed as an integer, not as a name.
                string scriptString = "var officeSetup = new VP.OfficeSetup('" + elementId + "', '" + System.Web.HttpUtility.JavaScriptStringEncode(leadURL) + "', '" + "cids" + "', '" + "ctid" + "', '" + ((int)ContentType.VendorLogo).ToString() + "');officeSetup.Init();";
                SiteContext.Current.PageScripts.Add(key, scriptString);
            }
        }
    }
}
