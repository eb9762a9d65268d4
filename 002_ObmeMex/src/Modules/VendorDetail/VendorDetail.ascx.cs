/*
 * Renders a vendor profile block for the vendor id given in the query string. OnLoad resolves the
 * vendor, replacing a child vendor with its parent, and checks display settings. If the module may
 * render, it writes contact details into one or two columns, the vendor image and external link, a
 * description with an optional hidden read-more part, and related product and service category
 * links. All of this goes into literal controls as HTML strings built with HtmlTextWriter. It then
 * builds a click-through tracking script and web analytics data. The page reads breadcrumb,
 * analytics and metadata through the provider methods, which depend on the _vendor that OnLoad
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using ObmeMex.BreadCrumb;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Utilities;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Web.UI;
using Action = VerticalPlatform.Core.Data.Entities.Action;

namespace ObmeMex.Modules.VendorDetail
{
    /// <summary>
    /// Displays the vendor detail
    /// </summary>
    public class VendorDetail : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IContentMetadataProvider
    {
        /// <summary>
        /// CSS class names passed to RenderSocialLink, one for each social contact type handled in
        /// RenderWebsiteDetail.
        /// </summary>
        private const string FacebookCSSClass = "fw_facebook";

        private const string TwitterCSSClass = "fw_twitter";

        private const string LinkedInCSSClass = "fw_linkedin";

        private const string GooglePlusCSSClass = "fw_googleplus";

        private const string YouTubeCSSClass = "fw_youtube";

        /// <summary>
        /// Appended to the holder's class attribute when ShouldRenderVendorProfileModule forces the
        /// module to render as a fallback.
        /// </summary>
        private const string DefaultVendorDetailClass = "default";

        /// <summary>
        /// Id parsed from the "vendor" query value. It keeps the requested id even after _vendor is
        /// replaced by its parent, and the category methods use this id rather than _vendor.Id.
        /// </summary>
        private int _vendorId;

        /// <summary>
        /// Set in OnLoad and used by every render, analytics and provider method. After OnLoad it
        /// holds the parent vendor whenever the requested vendor has one.
        /// </summary>
        private Vendor _vendor;

        /// <summary>
        /// Visibility flags for contact sections. They stay false until LoadVendorParameters sets
        /// them, so it must run before any contact is rendered.
        /// </summary>
        private bool _showAddress;
        private bool _showEmail;
        private bool _showPhoneNumbers;
        private bool _showWebsite;
        /// <summary>
        /// When true, the international contact (list index 1) goes in the first column and the
        /// local contact (index 0) in the second.
        /// </summary>
        private bool _displayInternationalContactFirst;

        /// <summary>
        /// Service instances created once per control instance and shared by the render methods.
        /// </summary>
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        /// <summary>
        /// Set only when CanRenderModule returns false. The module then renders no contact, image,
        /// description or category content.
        /// </summary>
        private bool _isEmpty;

        /// <summary>
        /// Container element whose class attribute gets the default class appended in the fallback
        /// case of ShouldRenderVendorProfileModule.
        /// </summary>
        protected HtmlGenericControl VendorDeatailModuleHolder;
        protected HyperLink lnkVendor;
        protected System.Web.UI.WebControls.Image imgVendor;
        /// <summary>
        /// Targets for the HTML strings built in OnLoad. The second column is filled only when two
        /// or more contacts are shown.
        /// </summary>
        protected Literal ltlContactInfoFirstColumn;
        protected Literal ltlContactInfoSecondColumn;
        protected Literal vendorDescriptionLiteral;
        /// <summary>
        /// Receives the category markup built by RenderCategoryDetail.
        /// </summary>
        protected Literal ltlCategoryContent;

        // Breadcrumb
        private Breadcrumb _breadCrumb = new Breadcrumb();

        // Analytics
        private WebAnalytics _webAnalytics = new WebAnalytics();

        // Click Thorugh Tracking
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Reports whether CanRenderModule rejected this vendor during OnLoad.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        /// <summary>
        /// Handles Load event
        /// </summary>
        /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data</param>
        protected override void OnLoad(EventArgs e)
        {
            // The whole module is built here in a fixed order. First the vendor is resolved and
            // validated, then contacts, image, description and categories are rendered. Tracking
            // script, analytics and dependent modules are set up last, even when the module is
            // empty.
            base.OnLoad(e);

            // A missing or empty value throws "Vendor id not specified". A non-integer value such
            // as "abc" fails TryParse and throws "Invalid vendor id".
            string vendor = Request.QueryString["vendor"];
            if (!string.IsNullOrEmpty(vendor))
            {
                if (!int.TryParse(vendor, out _vendorId))
                {
                    throw new ModuleException("Invalid vendor id");
                }
            }
            else
            {
                throw new ModuleException("Vendor id not specified");
            }

            // An unknown id gives null here, which is reported as a module error rather than a
            // 404.
            _vendor = _productService.GetVendor(_vendorId);
            if (_vendor == null)
            {
                throw new ModuleException("Vendor is not available.");
            }
            // A disabled vendor yields an HTTP 404 instead of a module error.
            if (!_vendor.Enabled)
            {
                throw new HttpException(404, "Page not found", 404);
            }

            // A child vendor is shown as its parent. Later name, contact, image and analytics data
            // all come from the parent.
            if (_vendor.ParentVendorId.HasValue)
            {
                // Fetch the parent vendor
                _vendor = _productService.GetVendor(_vendor.ParentVendorId.Value);
            }

            // Checks the parent fetched above as well, so a disabled parent also gives a 404.
            if (!_vendor.Enabled)
            {
                throw new HttpException(404, "Page not found", 404);
            }

            // The control title gets a suffix, while the page title is just the vendor name.
            Title = _vendor.Name + " Corporate Profile";

            SiteContext.Current.CurrentPage.Title = _vendor.Name;

            ContactService contactService = ServiceFactory.CreateService<ContactService>();
            var vendorContactInformationList = new ContactInformationCollection();

            // Only the exact string "True" enables the setting, because the comparison is ordinal
            // and case-sensitive.
            var displayAllVendorContactDetails = GetSetting("DisplayAllVendorContactDetails", "False") == "True";

            // The display mode chosen by the setting decides which profile display settings
            // CanRenderModule checks.
            if (CanRenderModule(displayAllVendorContactDetails))
            {
                if (displayAllVendorContactDetails)
                {
                    // All contact records of the vendor are fetched. In the other mode the service
                    // picks contacts by the current user's location.
                    vendorContactInformationList = contactService.GetContactInformationList(ContactEntityType.VendorProductDirectory, _vendor.Id);
                }
                else
                {
                    vendorContactInformationList = contactService.GetVendorContactInformation(ContactEntityType.VendorProductDirectory, _vendor.Id, SiteContext.Current.CurrentUser.Location);
                }



                // Every contact rendered in this method shares one writer over one StringWriter,
                // so output accumulates across RenderContactInformation calls.
                var sw = new StringWriter(CultureInfo.CurrentCulture);
                var writer = new HtmlTextWriter(sw);

                // When true, the local office title becomes the current user's country name.
                var showCountryNameForCountry = GetSetting("VendorDetailShowCountryNameForLocalOffice", "False") == "True";

                // Location parameters
                LoadVendorParameters();

                //That is a legacy behavior.
                if (displayAllVendorContactDetails)
                {
                    // Each contact is appended to the same buffer. Each pass reassigns the whole
                    // buffer, so after the loop the first column holds every contact.
                    foreach (var vendorContact in vendorContactInformationList)
                    {
                        RenderContactInformation(vendorContact, writer);
                        ltlContactInfoFirstColumn.Text = sw.ToString();
                    }
                }
                else
                {
                    // In location mode index 0 is the local contact and index 1 the international
                    // one. Any entries past the second are not rendered.
                    if (vendorContactInformationList.Count > 1)
                    {
                        // The vendor link comes from the local contact's websites, whichever
                        // column it ends up in.
                        SetVendorExternalLink(vendorContactInformationList[0].Websites);
                        // The title is shortened to "International" when the local title shows a
                        // country name, so the two headings match in style.
                        var internationalTitle = "International Office";
                        if (showCountryNameForCountry)
                        {
                            internationalTitle = "International";
                        }



                        // Each column uses the same StringWriter, so the builder is emptied
                        // between the two calls.
                        if (_displayInternationalContactFirst)
                        {

                            ltlContactInfoFirstColumn.Text = RenderContactInfoWithTitle(internationalTitle, vendorContactInformationList[1], writer, false, sw);
                            // RenderContactInfoWithTitle returns the whole buffer. Without this
                            // clear, the second column would repeat the first column's markup
                            // before its own.
                            var stringBuilder = sw.GetStringBuilder();
                            stringBuilder.Remove(0, stringBuilder.Length);
                            ltlContactInfoSecondColumn.Text = RenderContactInfoWithTitle("Local Office", vendorContactInformationList[0], writer, showCountryNameForCountry, sw);
                        }
                        else
                        {
                            ltlContactInfoFirstColumn.Text = RenderContactInfoWithTitle("Local Office", vendorContactInformationList[0], writer, showCountryNameForCountry, sw);
                            var stringBuilder = sw.GetStringBuilder();
                            stringBuilder.Remove(0, stringBuilder.Length);
                            ltlContactInfoSecondColumn.Text = RenderContactInfoWithTitle(internationalTitle, vendorContactInformationList[1], writer, false, sw);
                        }
                    }
                    else if (vendorContactInformationList.Count > 0)
                    {
                        // Same external link source as in the two-contact case.
                        SetVendorExternalLink(vendorContactInformationList[0].Websites);
                        RenderContactInformation(vendorContactInformationList[0], writer);
                        ltlContactInfoFirstColumn.Text = sw.ToString();
                    }
                }



                // Contact rendering is finished, so the shared buffer is no longer needed.
                sw.Dispose();
                writer.Dispose();

                // May hide both the image and the external link set above.
                DisplayVendorImage(_vendor);

                RenderDescription();

                // The requested id is passed, not the parent id held in _vendor.
                var displayProductCategories = RenderProductCategories(displayAllVendorContactDetails, _vendorId);
                if (displayProductCategories)
                {
                    RenderCategoryDetail();
                }
            }
            else
            {
                // The module is flagged empty, but tracking and analytics below still run for this
                // vendor.
                _isEmpty = true;
            }
            //Click through tracking
            CreateClickThroughTrackingCode();

            // Web Analytics
            SetWebAnalyticsData();

            // Reads the script produced by CreateClickThroughTrackingCode, so it must come after
            // that call.
            AddStartupScripts();

            UpdateDependentModules();
            //Creating annonymous passthrough paramater string for reporting clickthroughlink
            StringDictionary passThoroughParameters = new StringDictionary();
            // The vendor id is stored in invariant culture so the string does not depend on the
            // request culture.
            passThoroughParameters.Add("VendorId", _vendor.Id.ToString(CultureInfo.InvariantCulture));
        }

        #region Utility

        /// <summary>
        /// Writes a title div and then the contact into the shared writer. It returns everything
        /// written to stringWriter so far, so the caller must clear the buffer before the next call
        /// to get only that section.
        /// </summary>
        private string RenderContactInfoWithTitle(string title, ContactInformation contactInfo, HtmlTextWriter writer,bool displayCountryNameAsLocalOfficeTitle, StringWriter stringWriter)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "contactTitle");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // When the flag is set, the passed title is ignored and the current user's country
            // name is written instead.
            if(displayCountryNameAsLocalOfficeTitle)
            {
                writer.Write(SiteContext.Current.CurrentUser.Country.Name);
            }
            else
            {
                writer.Write(title);
            }
            writer.RenderEndTag();

            RenderContactInformation(contactInfo, writer);
            return stringWriter.ToString();
        }

        /// <summary>
        /// A null contact writes nothing, not even the vendor name. Otherwise the sections always
        /// come in the same order: name, address, phones, emails, websites.
        /// </summary>
        private void RenderContactInformation(ContactInformation contact, HtmlTextWriter writer)
        {
            if (contact == null)
                return;

            RenderVendorName(writer);
            RenderAddressDetail(contact, writer);
            RenderPhoneDetail(contact, writer);
            RenderEmail(contact, writer);
            RenderWebsiteDetail(contact, writer);
        }

        /// <summary>
        /// Each section checks its own visibility flag. If the section is hidden or has no emails,
        /// no markup is written for it.
        /// </summary>
        private void RenderEmail(ContactInformation contact, HtmlTextWriter writer)
        {
            if (contact.Emails != null && contact.Emails.Count > 0 && _showEmail)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "email");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write("Email");
                writer.Write(": ");

                // Entries whose Email is null are skipped. The "Email:" label is still written
                // even if every entry is null.
                foreach (EmailInformation email in contact.Emails)
                {
                    if (email.Email != null)
                    {
                        writer.Write(email.Email.EmailAddress);
                        writer.WriteBreak();
                    }
                }

                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// The vendor name heading is written for every contact. The "fn org" class, like "adr",
        /// "tel", "locality", "region" and "postal-code" below, follows the hCard microformat class
        /// names.
        /// </summary>
        private void RenderVendorName(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "fn org");
            writer.RenderBeginTag(HtmlTextWriterTag.H5);
            writer.Write(_vendor.Name);
            writer.RenderEndTag();
        }

        /// <summary>
        /// The outer "adr" div is always written, so a hidden or missing address leaves an empty
        /// div. Only the first address is used.
        /// </summary>
        private void RenderAddressDetail(ContactInformation contact, HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "adr");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            if (contact.Addresses != null && contact.Addresses.Count > 0)
            {
                if (_showAddress)
                {
                    var addr = contact.Addresses[0];
                    if (addr.Address != null)
                    {
                        if (!string.IsNullOrEmpty(addr.Address.Address1))
                        {
                            // Render the address lines
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "address1");
                            writer.RenderBeginTag(HtmlTextWriterTag.Div);
                            writer.Write(addr.Address.Address1);
                            writer.RenderEndTag();
                        }

                        if (!string.IsNullOrEmpty(addr.Address.Address2))
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "address2");
                            writer.RenderBeginTag(HtmlTextWriterTag.Div);
                            writer.Write(addr.Address.Address2);
                            writer.RenderEndTag();
                        }

                        // The locality line is written when any of city, state or postal code is
                        // present. For example, "Austin", "TX", "78701" gives "Austin, TX 78701".
                        // A postal code alone gives "78701" with no separators. A city alone gives
                        // "Austin " followed by an empty postal span.
                        if (!string.IsNullOrEmpty(addr.Address.City) || !string.IsNullOrEmpty(addr.Address.State) || !string.IsNullOrEmpty(addr.Address.PostalCode))
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "locality");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(addr.Address.City);
                            writer.RenderEndTag();
                            // The comma is written only when both city and state are present.
                            if (!string.IsNullOrEmpty(addr.Address.City) && !string.IsNullOrEmpty(addr.Address.State))
                            {
                                writer.Write(", ");
                            }
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "region");
                            writer.AddAttribute(HtmlTextWriterAttribute.Title, addr.Address.State);
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(addr.Address.State);
                            writer.RenderEndTag();
                            // The space before the postal code is written when either city or
                            // state is present, even if the postal code is empty.
                            if (!string.IsNullOrEmpty(addr.Address.City) || !string.IsNullOrEmpty(addr.Address.State))
                            {
                                writer.Write(" ");
                            }
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "postal-code");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            writer.Write(addr.Address.PostalCode);
                            writer.RenderEndTag();
                            writer.WriteBreak();
                        }

                        // The stored country value is resolved through LocationService. If no
                        // country is found, no country line is written.
                        var country = ServiceFactory.CreateService<LocationService>().GetCountry(addr.Address.Country);
                        if (country != null)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "country");
                            writer.RenderBeginTag(HtmlTextWriterTag.Div);
                            writer.Write(country.Name);
                            writer.RenderEndTag();
                        }
                    }
                }
            }

            writer.RenderEndTag();
        }

        /// <summary>
        /// Only entries whose ContactType is Phone are listed. Entries of any other contact type
        /// are skipped, but the "Phone:" label is still written.
        /// </summary>
        private void RenderPhoneDetail(ContactInformation contact, HtmlTextWriter writer)
        {
            if (contact.Phones != null && contact.Phones.Count > 0 && _showPhoneNumbers)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "tel");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "type");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Phone");
                writer.RenderEndTag();
                writer.Write(": ");

                foreach (PhoneInformation phone in contact.Phones)
                {
                    if (phone.Phone != null && phone.Phone.ContactType == ContactType.Phone)
                    {
                        writer.Write(phone.Phone.Number);
                        writer.WriteBreak();
                    }
                }
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Each website entry is rendered only when its UrlId resolves to a Url. The contact type
        /// then picks either a plain website link or a social link. Types not named in the switch
        /// write nothing.
        /// </summary>
        private void RenderWebsiteDetail(ContactInformation contact, HtmlTextWriter writer)
        {
            if (contact.Websites != null && contact.Websites.Count > 0 && _showWebsite)
            {
                foreach (WebsiteInformation website in contact.Websites)
                {
                    if (website.Website != null)
                    {
                        if (website.Website.UrlId != null)
                        {
                            Url url = _urlService.GetUrlByUrlId((int)website.Website.UrlId);
                            if (url != null)
                            {
                                switch (website.Website.ContactType)
                                {
                                    case ContactType.Website:
                                        // A click-through id is created for each website link and
                                        // set as the anchor's id attribute. The anchor's
                                        // "clickthrough" class lets the tracking script find it.
                                        string ClicktrhoughURL = _leadService.CreateClickthroughLinkId(0, 0, ModuleInstanceId, true, false);
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "website");
                                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                                        writer.Write("Website: ");

                                        writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                                        writer.AddAttribute(HtmlTextWriterAttribute.Href, url.UrlText);
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "fn url external clickthrough");
                                        writer.AddAttribute(HtmlTextWriterAttribute.Title, _vendor.Name);
                                        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClicktrhoughURL);
                                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                                        writer.Write(url.UrlName);
                                        writer.RenderEndTag();

                                        writer.RenderEndTag();
                                        break;
                                    // Each social case calls RenderSocialLink with its CSS class,
                                    // a title, and link text from a module setting with a fixed
                                    // default.
                                    case ContactType.FaceBook:
                                        RenderSocialLink(writer, FacebookCSSClass, "Facebook Page",
                                                         url.UrlText,
                                                         GetSetting("VendorDetailFacebookText",
                                                                    "find us on facebook"));
                                        break;
                                    case ContactType.Twitter:
                                        RenderSocialLink(writer, TwitterCSSClass, "Twitter Page", url.UrlText,
                                                         GetSetting("VendorDetailTwitterText",
                                                                    "follow us on twitter"));
                                        break;
                                    case ContactType.LinkedIn:
                                        RenderSocialLink(writer, LinkedInCSSClass, "LinkedIn Page",
                                                         url.UrlText,
                                                         GetSetting("VendorDetailLinkedInText",
                                                                    "follow us on LinkedIn"));
                                        break;
                                    case ContactType.GooglePlus:
                                        RenderSocialLink(writer, GooglePlusCSSClass, "GooglePlus Page",
                                                         url.UrlText,
                                                         GetSetting("VendorDetailGooglePlusText",
                                                                    "find us on Google+"));
                                        break;
                                    case ContactType.YouTube:
                                        RenderSocialLink(writer, YouTubeCSSClass, "YouTube Page", url.UrlText,
                                                         GetSetting("VendorDetailYouTubeText",
                                                                    "follow us on YouTube"));
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Render the vendor's description
        /// </summary>
        private void RenderDescription()
        {
            // A description without "##" becomes a single paragraph. Otherwise text before the
            // first "##" is the visible excerpt, and the rest goes into a paragraph hidden with
            // display:none. For example, "Intro##More" gives the excerpt "Intro" and the hidden
            // text "More".
            string description = _vendor.Description;

            if (!string.IsNullOrWhiteSpace(description))
            {
                // A "##" at index 0 gives 0, which fails the > 0 test below. In that case the
                // whole description, including the marker, is used as the excerpt.
                int splitExcerpt = description.IndexOf("##", StringComparison.InvariantCulture);

                string excerptText = splitExcerpt > 0 ? description.Substring(0, splitExcerpt) : description;
                string readMoreText = splitExcerpt > 0 ? description.Substring(splitExcerpt + "##".Length) : string.Empty;

                StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
                HtmlTextWriter writer = new HtmlTextWriter(sw);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendor-description");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "readmore-excerpt");
                writer.RenderBeginTag(HtmlTextWriterTag.P);
                writer.Write(excerptText);
                writer.RenderEndTag();

                // The hidden paragraph and the "readmore-lnk" anchor are written only when
                // non-blank text follows the marker. The anchor has no text and an href of "#".
                if (!string.IsNullOrWhiteSpace(readMoreText))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "readmore-desc");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.P);
                    writer.Write(readMoreText);
                    writer.RenderEndTag();

                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "readmore-lnk");
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();

                // A blank description leaves this literal unchanged.
                vendorDescriptionLiteral.Text = sw.ToString();
            }
        }


        #region Category

        /// <summary>
        /// Collects leaf categories for the requested vendor and its enabled child vendors. It
        /// splits them into product and service lists by MatrixType, drops disabled ones, sorts
        /// each list by name and renders a headed section for each non-empty list.
        /// </summary>
        private void RenderCategoryDetail()
        {
            CategoryCollection categories = _categoryService.GetLeafCategories(_vendorId);

            VendorCollection childVendors = new VendorCollection();
            // Only enabled child vendors of the requested id on the current site add categories.
            childVendors.AddRange(
                _productService.GetChildVendorsByParentVendorId(SiteContext.Current.Site.Id, _vendorId)
                    .Where(x => x.Enabled));

            foreach (var vendor in childVendors)
            {
                // A child vendor's category is added only when EntityComparer finds no match
                // already in the collection.
                categories.AddRange(
                    _categoryService.GetLeafCategories(vendor.Id).Where(category => !categories.Contains(category, new EntityComparer<Category>())));
            }

            // Categories whose MatrixType is neither Product nor Service appear in neither list.
            var productCategories =
                categories.Where(category => category.MatrixType == MatrixType.Product && category.Enabled).OrderBy(x => x.Name).ToList();
            var serviceCategories =
                categories.Where(category => category.MatrixType == MatrixType.Service && category.Enabled).OrderBy(x => x.Name).ToList();

            var sw = new StringWriter(CultureInfo.CurrentCulture);
            var writer = new HtmlTextWriter(sw);

            // The outer wrapper is always written, so a vendor with no categories produces an
            // empty "vendorProducts module" div.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorProducts module");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            if (productCategories.Count > 0)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.H3);
                writer.Write("Related Product Categories");
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "categories module");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                RenderCategorySection(productCategories, writer);

                writer.RenderEndTag();
            }

            if (serviceCategories.Count > 0)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.H3);
                writer.Write("Related Service Categories");
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "categories module");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                RenderCategorySection(serviceCategories, writer);

                writer.RenderEndTag();
            }

            writer.RenderEndTag();

            ltlCategoryContent.Text = sw.ToString();
        }


        /// <summary>
        /// Splits the sorted categories into two lists. The first gets (n + 1) / 2 items, so 5
        /// categories give 3 in column1 and 2 in column2. With one category, column2 is not
        /// written.
        /// </summary>
        private void RenderCategorySection(List<Category> categories, HtmlTextWriter writer)
        {
            if (categories.Count > 0)
            {
                StringDictionary passThorughParameters = new StringDictionary();
                // When the first parent vendor has a different id than the requested one, its id
                // is added as "vids" alongside "vendor" in the generated category links.
                VendorCollection parentVendorCollection = _productService.GetParentVendorsIfAvailable(_vendorId.ToString());
                if (parentVendorCollection.FirstOrDefault().Id != _vendorId)
                {
                    passThorughParameters.Add("vids", parentVendorCollection.FirstOrDefault().Id.ToString(CultureInfo.InvariantCulture));
                }
                passThorughParameters.Add("vendor", _vendorId.ToString(CultureInfo.InvariantCulture));

                Category category = null;

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "column1");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                for (int i = 0; i < (categories.Count + 1) / 2; i++)
                {
                    category = categories[i];
                    writer.RenderBeginTag(HtmlTextWriterTag.Li);

                    // A category with its own UrlId links to that URL, opening in a new window if
                    // the Url says so. If the UrlId does not resolve, the anchor has no href.
                    if (category.UrlId != null)
                    {
                        Url url = _urlService.GetUrlByUrlId((int)category.UrlId);
                        if (url != null)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Href, url.UrlText);
                            if (url.NewWindow)
                            {
                                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                            }
                        }
                    }
                    else
                    {
                        // Without a UrlId, the link is built for the product directory category
                        // page, with the pass-through parameters gathered above.
                        string link = GenerateNavigateUrl(ContentType.ProductDirectoryCategory, category.Id,
                            passThorughParameters);
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, link);
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, category.Name);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write(category.Name);
                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }

                writer.RenderEndTag();

                if (categories.Count > 1)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "column2");
                    writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // Links in this column are always built with GenerateNavigateUrl, without
                    // looking at category.UrlId.
                    for (int i = (categories.Count + 1) / 2; i < categories.Count; i++)
                    {
                        category = categories[i];
                        writer.RenderBeginTag(HtmlTextWriterTag.Li);
                        string link = GenerateNavigateUrl(ContentType.ProductDirectoryCategory, category.Id,
                            passThorughParameters);
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, link);
                        writer.AddAttribute(HtmlTextWriterAttribute.Title, category.Name);
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.Write(category.Name);
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }

                    writer.RenderEndTag();
                }
            }



        }

        #endregion

        /// <summary>
        /// Points lnkVendor at the first entry of type Website that has a UrlId. The loop stops at
        /// that entry even if its Url does not resolve, so later entries are never tried.
        /// </summary>
        private void SetVendorExternalLink(WebsiteInformationCollection websiteInformationList)
        {
            foreach (WebsiteInformation websiteInformation in websiteInformationList)
            {
                if (websiteInformation.Website.ContactType == ContactType.Website)
                {
                    if (websiteInformation.Website.UrlId != null)
                    {
                        Url url = _urlService.GetUrlByUrlId((int)websiteInformation.Website.UrlId);
                        if(url == null)
                        {
                            break;
                        }
                        lnkVendor.NavigateUrl = url.UrlText;
                         
                        var parameter = ServiceFactory.CreateService<SiteService>()
                                            .GetSiteParameter(SiteContext.Current.Site.Id,
                                                              ParameterType.VendorProfileExternalLinkOpensAsNewWindow);
                        // A new window is used only when the site parameter value is exactly
                        // "True".
                        if (parameter != null && parameter.ParameterValue == "True")
                        {
                            lnkVendor.Target = "_blank";
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Displays the vendor image
        /// </summary>
        /// <param name="vendor"></param>
        private void DisplayVendorImage(Vendor vendor)
        {
            // The image and the vendor link are hidden together when the vendor has no image or
            // the media service returns an empty path. In that case the external link set earlier
            // is never shown.
            if (vendor != null && vendor.HasImage)
            {
                string imagePath = ServiceFactory.CreateService<MediaService>().GetContentImage(SiteContext.Current.Site, ContentType.Vendor, vendor.Id);
                if (String.IsNullOrEmpty(imagePath))
                {
                    imgVendor.Visible = false;
                    lnkVendor.Visible = false;
                }
                else
                {
                    imgVendor.ImageUrl = imagePath;
                    imgVendor.AlternateText = vendor.Name;
                    imgVendor.ToolTip = vendor.Name;
                }
            }
            else
            {
                imgVendor.Visible = false;
                lnkVendor.Visible = false;
            }
        }

        /// <summary>
        /// Fills the analytics object that GetWebAnalytics returns. The profile type records
        /// whether the tabbed vendor profile is active for the vendor.
        /// </summary>
        private void SetWebAnalyticsData()
        {
            _webAnalytics.VendorId = _vendor.Id.ToString(CultureInfo.InvariantCulture);
            _webAnalytics.VendorName =  WebAnalytics.FormatWebAnalyticsVariable(_vendor.Name);
            _webAnalytics.VendorProfileType = _productService.IsTabbedVendorProfileActive(_vendor.Id) ? WebAnalytics.EnhancedVendorProfile : WebAnalytics.StandardVendorProfile;

            // The category is optional. A non-numeric catid makes int.Parse throw, while an
            // unknown id just leaves the category fields unset.
            string catid = Request.QueryString["catid"];
            if (!string.IsNullOrEmpty(catid))
            {
                Category category = _categoryService.GetById(int.Parse(catid, CultureInfo.InvariantCulture));
                if (category != null)
                {
                    _webAnalytics.CategoryId = category.Id.ToString(CultureInfo.InvariantCulture);
                    _webAnalytics.CategoryName = category.Name;

                }
            }

        }

        /// <summary>
        /// Begin and End bracket the tracking objects. The script holds the vendor and a website
        /// action with Id 0 titled "Vendor Website".
        /// </summary>
        private void CreateClickThroughTrackingCode()
        {
            //Creating Tracking script object
            clickThroughTracking.BeginTrackingScript(ModuleInstanceId);
            clickThroughTracking.AddTrackingObject(null, null, _vendor, 0, null, 0, false, 0);


            var action = new Action();
            action.Id = 0;
            action.ActionType = ActionType.WebSite;
            action.Title = "Vendor Website";

            clickThroughTracking.AddTrackingObject(action, true, false);
            clickThroughTracking.EndTrackingScript();

        }

        /// <summary>
        /// The script is registered under a fixed key, so when several instances render on one page
        /// only the first one's script is added.
        /// </summary>
        private void AddStartupScripts()
        {
            //Create script
            // Add script block with a key
            string clickThroughInitStartupScript = clickThroughTracking.GetTrackingCode();

            if (!string.IsNullOrEmpty(clickThroughInitStartupScript))
            {
                string clickThroughStartupScriptKey = "VendorDetail";

                // Check if key exists already
                if (!SiteContext.Current.PageScripts.ContainsKey(clickThroughStartupScriptKey))
                {
                    // A document-ready call binding clickThroughTrack to elements with class
                    // "VendorDeatailModule" is prepended to the generated tracking code.
                    string clickThroughStartUp = @"$(document).ready(function() {$("".VendorDeatailModule"").clickThroughTrack({});});" + clickThroughInitStartupScript;
                    SiteContext.Current.PageScripts.Add(clickThroughStartupScriptKey, clickThroughStartUp);
                }
            }

        }

        /// <summary>
        /// All four visibility flags start true, and a parameter hides its section only when its
        /// value is exactly "0". Any other value, or no parameter, keeps the section visible.
        /// </summary>
        private void LoadVendorParameters()
        {
            _showAddress = true;
            _showEmail = true;
            _showPhoneNumbers = true;
            _showWebsite = true;

            VendorParameterCollection collection = _productService.GetVendorParameters(_vendor.Id.ToString(CultureInfo.InvariantCulture));

            var param = collection.Where(v => v.ParameterType == ParameterType.IsAddressVisible).FirstOrDefault();
            if (param != null)
            {
                if (param.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                {
                    _showAddress = false;
                }
            }

            param = collection.Where(v => v.ParameterType == ParameterType.IsEmailVisible).FirstOrDefault();
            if (param != null)
            {
                if (param.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                {
                    _showEmail = false;
                }
            }

            param = collection.Where(v => v.ParameterType == ParameterType.IsPhoneVisible).FirstOrDefault();
            if (param != null)
            {
                if (param.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                {
                    _showPhoneNumbers = false;
                }
            }

            param = collection.Where(v => v.ParameterType == ParameterType.IsWebsiteVisible).FirstOrDefault();
            if (param != null)
            {
                if (param.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
                {
                    _showWebsite = false;
                }
            }

            param = collection.Where(v => v.ParameterType == ParameterType.IsInternationalContactInformationDisplayed).FirstOrDefault();
            // International-first ordering is turned on only by the value "1". Otherwise the field
            // keeps its default of false.
            if (param != null && param.ParameterValue == "1")
            {
                _displayInternationalContactFirst = true;
            }
        }

        /// <summary>
        /// Writes a "social_link" div containing an anchor that opens in a new window. Inside the
        /// anchor is a div with the given class and title, holding the link text.
        /// </summary>
        private void RenderSocialLink(HtmlTextWriter writer, string className, string title,
                                      string url, string linkText)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "social_link");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            writer.RenderBeginTag(HtmlTextWriterTag.A);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
            writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write(linkText);
            writer.RenderEndTag();

            writer.RenderEndTag();

            writer.RenderEndTag();
        }

        /// <summary>
        /// In all-contacts mode the vendor is checked against the combined product directory
        /// branch, vendor detail and tabbed profile flags. Otherwise only the vendor detail setting
        /// is checked.
        /// </summary>
        private bool CanRenderModule(bool displayAllContacts)
        {
            var display = false;

            if (displayAllContacts)
            {
                display = ShouldRenderVendorProfileModule(_vendor.Id, VendorProfileDisplaySettings.ProductDirectoryBranch|VendorProfileDisplaySettings.VendorDetail|VendorProfileDisplaySettings.TabbedProfile);
            }
            else
            {
                display = ShouldRenderVendorProfileModule(_vendor.Id, VendorProfileDisplaySettings.VendorDetail);//Render only for Vendor detail module
            }
            return display;
        }

        /// <summary>
        /// For the VendorDetail setting alone, a negative answer from the service is overridden
        /// when the tabbed profile is not active. The module then renders with the default class
        /// appended, so a holder class "x" becomes "x default".
        /// </summary>
        public bool ShouldRenderVendorProfileModule(int vendorId, VendorProfileDisplaySettings setting)
        {
               var shouldRenderVendorProfileModule = _productService.ShouldRenderVendorProfileModule(vendorId, setting, SiteContext.Current.CurrentPage.Name);

            if (setting == VendorProfileDisplaySettings.VendorDetail && !shouldRenderVendorProfileModule && !_productService.IsTabbedVendorProfileActive(vendorId))
            {
                shouldRenderVendorProfileModule = true;
                VendorDeatailModuleHolder.Attributes.Add("class", string.Format("{0} {1}",VendorDeatailModuleHolder.Attributes["class"], DefaultVendorDetailClass));
            }
            return shouldRenderVendorProfileModule;
        }

        /// <summary>
        /// Categories are shown when the module setting is exactly "True". Otherwise, in location
        /// mode they are shown only when the tabbed profile is inactive for the vendor. In
        /// all-contacts mode with the setting off they are not shown.
        /// </summary>
        private bool RenderProductCategories(bool displayAllContacts, int vendorId)
        {
            var displayProductCategories = GetSetting("DisplayProductCategories", "False") == "True";
            if (!displayAllContacts && !displayProductCategories)
            {
                // In case, the vendor details module is being rendered without the "display all contact details" flag and
                // if it is being rendered without tab on the vendor profile page, we should show the category
                displayProductCategories = (!_productService.IsTabbedVendorProfileActive(vendorId)) || displayProductCategories;
            }
            return displayProductCategories;
        }

        #endregion

        #region IBreadcrumbProvider Members

        /// <summary>
        /// Create a breadcrumb for the current page.
        /// </summary>
        /// <returns></returns>
        public Breadcrumb GetBreadcrumb()
        {
            // Breadcrumb items are built from _vendor, so this needs OnLoad to have run first.
            BreadcrumbManager breadCrumbManager = new BreadcrumbManager(Request, Response);
            breadCrumbManager.PopulateBreadcrumbItems(_vendor);
            _breadCrumb.NavigationLinkList.AddRange(breadCrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        #endregion

        #region IWebAnalyticsProvider Members

        public WebAnalytics GetWebAnalytics()
        {
            // Returns the object filled by SetWebAnalyticsData during OnLoad.
            return _webAnalytics;
        }

        #endregion

        #region IContentMetadataProvider Members

        public ContentMetadata GetContentMetadata()
        {
            // Returns null when no vendor has been loaded. Otherwise it returns metadata for the
            // vendor content type and the resolved vendor's id.
            ContentMetadata contentMetadata = null;
            if (_vendor != null)
            {
                contentMetadata = ServiceFactory.CreateService<ContentService>().GetContentMetadata((int)ContentType.Vendor, _vendor.Id);
            }

            return contentMetadata;
        }

        #endregion


    }
}
