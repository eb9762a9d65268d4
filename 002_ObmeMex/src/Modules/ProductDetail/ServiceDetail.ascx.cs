/*
 * Builds the detail page for one service listing from query-string values. It reads pid and either
 * scatid or catid, then loads the product, its manufacturer (held as the vendor) and the category.
 * Most steps build HTML with an HtmlTextWriter over a StringWriter and assign the finished string
 * to one Literal. SetQueryStringParameterValues must run first, because every later step reads
 * _productId, _product, _vendor or _category, and it throws before any output when the product is
 * missing or disabled. GetBreadcrumb and GetWebAnalytics reuse the same loaded fields. The ppim
 * query value supplies the matrix position used in both the lead-form URL and the analytics data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities.Parameters;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Services;
using MelraDex.Web.Services;
using MelraDex.Web.Providers;
using VerticalPlatform.Core.Web.Providers;
using ObmeMex.BreadCrumb;
using ObmeMex.Modules.Articles;

namespace ObmeMex.Modules.ProductDetail
{
    /// <summary>
    /// Provides the service detail listing
    /// </summary>
    public partial class ServiceDetail : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider
    {

        /// <summary>
        /// The breadcrumb instance. 
        /// </summary>
        private Breadcrumb _breadCrumb = new Breadcrumb();

        /// <summary>
        /// The web analytics instance.
        /// </summary>
        private WebAnalytics _webAnalytics = new WebAnalytics();

        /// <summary>
        /// Instance of product service class
        /// </summary>
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();

        /// <summary>
        /// Instance of category service class
        /// </summary>
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// Instance of contact service class
        /// </summary>
        private ContactService _contactService = ServiceFactory.CreateService<ContactService>();

        /// <summary>
        /// Instance of url service class
        /// </summary>
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();

        /// <summary>
        /// Instance of site service class
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        /// <summary>
        /// Resolves country ids to display names for the vendor address block, through
        /// GetCountryName.
        /// </summary>
        private LocationService _locationService = ServiceFactory.CreateService<LocationService>();

        /// <summary>
        /// Turns stored media names into image URLs for gallery thumbnails and full-size gallery
        /// images; RenderVendorImage creates its own MediaService instead of using this one.
        /// </summary>
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// Service for getting the current page of the request.
        /// </summary>
        private PageService _pageService = ServiceFactory.CreateService<PageService>();

        /// <summary>
        /// Maps the referrer's path to a page record when GetWebAnalytics fills PreviousPage.
        /// </summary>
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();

        /// <summary>
        /// Player id written into every video object. SetBrightcovePlayerId replaces it when the
        /// site parameter has a non-empty value, and OnLoad calls that before RenderGallery reads
        /// it.
        /// </summary>
        private string _brightcovePlayerId = "YOUR_BRIGHTCOVE_PLAYER_ID";

        /// <summary>
        /// Set from pid. It stays 0 when pid is absent or empty, and MatrixPosition treats 0 as
        /// having no product to match.
        /// </summary>
        private int _productId;

        /// <summary>
        /// Set from scatid, or from catid when scatid is absent or empty; 0 when neither is given.
        /// SetLeadPageLinks passes this raw id on even when no category was found.
        /// </summary>
        private int _categoryId;

        /// <summary>
        /// Manufacturer of the product, loaded without a check. The image, specification, contact,
        /// related-category, lead-link and analytics steps all read _vendor.Id or _vendor.Name, so
        /// they rely on a vendor having been found.
        /// </summary>
        private Vendor _vendor = null;

        /// <summary>
        /// After SetQueryStringParameterValues returns, this is non-null and enabled, because that
        /// method throws in either other case.
        /// </summary>
        private Product _product = null;

        /// <summary>
        /// May be null when the category id is missing or unknown; SetPageTitle,
        /// RenderCategorySpecifications and GetWebAnalytics check for that.
        /// </summary>
        private Category _category = null;

        /// <summary>
        /// Backing value for MatrixPosition. It stays 0 unless a ppim value matches the current
        /// product.
        /// </summary>
        private int _matrixPosition;

        /// <summary>
        /// Literal holding the control to display vendor logo
        /// </summary>
        protected Literal ltlVendorImage;

        protected System.Web.UI.HtmlControls.HtmlGenericControl relatedContent;

        /// <summary>
        /// Receives the related content markup; RenderRelatedContentList hides it when that markup
        /// is empty.
        /// </summary>
        protected Literal ltlRelatedContent;
        /// <summary>
        /// Each of these literals receives one complete HTML string from the matching render step
        /// in OnLoad. A literal whose step renders nothing keeps whatever its markup declares.
        /// </summary>
        protected Literal ltlGallery;
        protected Literal ltlVendorSpecification;
        /// <summary>
        /// The three contact links all get the same URL and tooltip from SetLeadPageLinks.
        /// </summary>
        protected HyperLink lnkContactPartnerTop;
        protected Literal ltlDescription;
        protected HyperLink lnkContactPartnerBottom;
        protected HyperLink lnkContactVendor;
        protected Literal ltlCategorySpecification;
        protected Literal ltlVendorAddress;
        /// <summary>
        /// Holds the two related-category sections built by the parameterless
        /// RenderRelatedCategories.
        /// </summary>
        protected Literal ltlRelatedProducts;

        /// <summary>
        /// Gets the matrix position from querystring.
        /// </summary>
        /// <value>The matrix position.</value>
        private int MatrixPosition
        {
            // ppim is read as "<productId>_<position>" and checked again on every access. For
            // example, "42_3" with _productId 42 yields 3, while "17_3" leaves the stored value,
            // normally 0. A non-numeric part throws FormatException, and a value with no
            // underscore throws IndexOutOfRangeException on the second element.
            get
            {
                if (_productId > 0)
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["ppim"]))
                    {
                        string arrayOfQueryValues = Request.QueryString["ppim"];
                        // Only the part before the first underscore is compared with the current
                        // product, so a position meant for another product is ignored.
                        if (Convert.ToInt32(arrayOfQueryValues.Split('_')[0], CultureInfo.InvariantCulture) == _productId)
                        {
                            // Anything after a second underscore is dropped by the split, so
                            // "42_3_9" still yields 3.
                            _matrixPosition = Convert.ToInt32(arrayOfQueryValues.Split('_')[1], CultureInfo.InvariantCulture);
                        }
                    }
                }

                return _matrixPosition;
            }
        }

        /// <summary>
        /// True whenever firofb is present and non-empty, whatever its value, so "0" or "false"
        /// also count as true. GetWebAnalytics reads it to adjust the product rank.
        /// </summary>
        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool featuredItemRenderedOutsideFeaturedBlock = false;
                if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    featuredItemRenderedOutsideFeaturedBlock = true;
                }

                return featuredItemRenderedOutsideFeaturedBlock;
            }
        }

        /// <summary>
        /// Writes a self-closing param element inside the video object. AddAttribute only queues
        /// attributes for the next RenderBeginTag, so both attributes must be added before the tag
        /// opens.
        /// </summary>
        private static void RenderParam(HtmlTextWriter htmlWriter, string paramName, string paramValue)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, paramName);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, paramValue);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Param);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes one specification row: a div holding an h4 name and a p value. The name is
        /// written raw with Write, while the value is HTML-encoded. isAlternate adds the
        /// "alternate" class so the caller can stripe rows.
        /// </summary>
        private static void RenderSpecification(HtmlTextWriter htmlWriter, string specificationName, string specificationValue, bool isAlternate)
        {
            // Default classes for non-alternate rows; the alternate branch below swaps in the
            // three-class list.
            string cssClasses = "category module";
            if (isAlternate)
            {
                cssClasses = "category alternate module";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClasses);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "description");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
            htmlWriter.Write(specificationName);
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specification");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
            htmlWriter.WriteEncodedText(specificationValue);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a single div.tel labelled "Phone:" and then each number, HTML-encoded and
        /// followed by a line break. The first number follows the colon with no space.
        /// </summary>
        private static void RenderPhoneDetail(HtmlTextWriter htmlWriter, PhoneInformationCollection phoneInformationCollection)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "tel");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "type");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlWriter.Write("Phone");
            htmlWriter.RenderEndTag();
            htmlWriter.Write(":");
            foreach (var phoneInformation in phoneInformationCollection)
            {
                htmlWriter.WriteEncodedText(phoneInformation.Phone.Number);
                htmlWriter.WriteBreak();
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Falls back to the literal "Inquire" when the row has no Specification, or its value is
        /// null or empty, so every rendered row shows some value.
        /// </summary>
        private static string GetSpecificationValue(SpecificationInformation specificationInformation)
        {
            string specificationValue = "Inquire";

            if (specificationInformation.Specification != null && !string.IsNullOrEmpty(specificationInformation.Specification.SpecificationValue))
            {
                specificationValue = specificationInformation.Specification.SpecificationValue;
            }

            return specificationValue;
        }

        /// <summary>
        /// Load page
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            // Runs base loading first so the module base is set up before the query string and
            // services are used.
            base.OnLoad(e);

            // Must stay first: it fills the fields every following step reads. It ends the request
            // with ModuleException or a 404 HttpException for a missing or disabled product,
            // before any markup is built.
            SetQueryStringParameterValues();

            // Set the BrightcovePlayerId.
            SetBrightcovePlayerId();

            // Fills ltlDescription from the product's "description" specification.
            RenderServiceDescription();

            // Render the related content list.
            RenderRelatedContentList();

            // Depends on the player id set just above, because RenderVideo writes
            // _brightcovePlayerId into each video object.
            RenderGallery();

            // Each of the next steps writes to its own control, so their order does not change the
            // output; all except RenderCategorySpecifications read _vendor.
            RenderVendorImage();

            RenderVendorSpecifications();

            RenderCategorySpecifications();

            RenderContactInformation();

            RenderRelatedCategories();

            // Sets the page titles only when both product and category were resolved.
            SetPageTitle();
            // Runs last; it reads MatrixPosition, which parses ppim again.
            SetLeadPageLinks();
        }

        /// <summary>
        /// Header content goes to this control's Title and the SEO tag content goes to the current
        /// page's Title. With no category, both titles keep their earlier values.
        /// </summary>
        private void SetPageTitle()
        {
            if (_product != null && _category != null)
            {
                Title = _productService.GetProductDetailHeaderContent(_product.Id, _category.Id);
                SiteContext.Current.CurrentPage.Title = _productService.GetProductSeoTagContent(_product.Id, _category.Id);
            }

        }

        /// <summary>
        /// The ids are parsed with int.Parse, so a non-numeric pid, scatid or catid throws
        /// FormatException. scatid wins over catid: "?pid=42&amp;scatid=5&amp;catid=9" gives
        /// category 5.
        /// </summary>
        private void SetQueryStringParameterValues()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                _productId = int.Parse(Request.QueryString["pid"], CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(Request.QueryString["scatid"]))
            {
                _categoryId = int.Parse(Request.QueryString["scatid"], CultureInfo.InvariantCulture);
            }
            else if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                _categoryId = int.Parse(Request.QueryString["catid"], CultureInfo.InvariantCulture);
            }

            // The vendor is looked up before the product is validated, so this call also happens
            // for a product that is about to be rejected.
            _vendor = _productService.GetManufacturer(_productId);
            _product = _productService.GetProduct(_productId);

            // A missing product raises a module error rather than a 404.
            if (_product == null)
            {
                throw new ModuleException("Invalid product");
            }

            // A disabled product is reported as page-not-found with status 404.
            if (!_product.Enabled)
            {
                throw new HttpException(404, "Page not found", 404);
            }

            // The category is not validated here; SetPageTitle, RenderCategorySpecifications,
            // SetLeadPageLinks and the web analytics tolerate null.
            _category = _categoryService.GetById(_categoryId);
        }

        /// <summary>
        /// Wraps the product's "description" specification in a p element. The value is written
        /// raw, not encoded, so any HTML it holds reaches the page. With no specification,
        /// ltlDescription is left unchanged.
        /// </summary>
        private void RenderServiceDescription()
        {
            Specification specification = _productService.GetSpecification(ContentType.Product, _productId, "description");
            if (specification != null)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                htmlWriter.Write(specification.SpecificationValue);
                htmlWriter.RenderEndTag();

                // The text is taken from the StringWriter before disposal. The writers are
                // disposed only after the literal is set, and only on this path.
                ltlDescription.Text = stringWriter.ToString();
                htmlWriter.Dispose();
                stringWriter.Dispose();
            }
        }

        /// <summary>
        /// Render gallery elements to define a tabs html.
        /// </summary>
        /// <param name="htmlWriter">Html Writer object of current <see cref="HtmlTextWriter"/> context.</param>
        /// <param name="cssClass">A <see cref="String"/> that specifies child style sheet class.</param>
        /// <param name="multimediaItem">The <see cref="MultimediaEntry"/> instance for Gallery item.</param>
        private void RenderGalleryElement(HtmlTextWriter htmlWriter, string cssClass, MultimediaEntry multimediaItem)
        {
            // Writes one tab thumbnail as li > a > img. The anchor's "#gallery_<SortOrder>" href
            // matches the id that RenderImage or RenderVideo gives the panel for the same entry;
            // SortOrder 2 links "#gallery_2" to the panel with id "gallery_2". Two entries with
            // the same SortOrder would produce duplicate panel ids.
            if (!string.IsNullOrEmpty(cssClass))
            {
                // The class is added only when given; RenderGallery passes string.Empty, so tabs
                // normally have no class.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            }

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#gallery_" + multimediaItem.SortOrder.ToString());
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, multimediaItem.Title);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // Tabs use the ThumbnailImageLink image at a fixed 52x39 size, while panels use
            // MediaItemName.
            string imageUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, multimediaItem.ThumbnailImageLink);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "52px");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, "39px");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Render gallery item.
        /// </summary>
        /// <param name="htmlWriter">Html Writer object of current <see cref="HtmlTextWriter"/> context.</param>
        /// <param name="multimediaItem">The <see cref="MultimediaEntry"/> instance for Gallery item.</param>
        private void RenderGalleryDisplayElement(HtmlTextWriter htmlWriter, MultimediaEntry multimediaItem)
        {
            // Only Video and Image entries get a panel. Any other type still gets a tab from
            // RenderGalleryElement, but that tab has no matching panel.
            if (multimediaItem.MultimediaType == MultimediaType.Video)
            {
                RenderVideo(htmlWriter, multimediaItem.SortOrder, multimediaItem.MediaItemName);
            }
            else if (multimediaItem.MultimediaType == MultimediaType.Image)
            {
                RenderImage(htmlWriter, multimediaItem);
            }
        }

        /// <summary>
        /// Resolves a stored image name to a product-content URL and writes a bare img at 400x300,
        /// the same size the video parameters use.
        /// </summary>
        private void RenderImage(HtmlTextWriter htmlWriter, string imageUrl)
        {
            string imageHttpUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, imageUrl);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageHttpUrl);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "400px");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, "300px");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds an image panel div with id "gallery_&lt;SortOrder&gt;". A Popup link wraps the
        /// image in an anchor with popup sizing classes, a Regular link wraps it in a plain anchor
        /// to TargetLink, and any other link type leaves the image unlinked.
        /// </summary>
        private void RenderImage(HtmlTextWriter htmlWriter, MultimediaEntry multimediaItem)
        {
            string cssClasses = "ui-tabs-panel";
            // Popup entries also get "popup" on the panel itself, not only on the inner anchor.
            if (multimediaItem.LinkType == LinkType.Popup)
            {
                cssClasses = "popup ui-tabs-panel";
            }

            string elementId = "gallery_" + multimediaItem.SortOrder.ToString();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClasses);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, elementId);
            // The title is set on the panel div and, for popups, again on the anchor.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, multimediaItem.Title);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (multimediaItem.LinkType == LinkType.Popup)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, multimediaItem.TargetLink);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, multimediaItem.Title);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "popup w1000 h600");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                RenderImage(htmlWriter, multimediaItem.MediaItemName);
                htmlWriter.RenderEndTag();
            }
            else if (multimediaItem.LinkType == LinkType.Regular)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, multimediaItem.TargetLink);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                RenderImage(htmlWriter, multimediaItem.MediaItemName);
                htmlWriter.RenderEndTag();
            }
            else
            {
                RenderImage(htmlWriter, multimediaItem.MediaItemName);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds a video panel: a hidden empty div, the player loader script, an object holding
        /// the player parameters, and an inline call that starts the players. Each video panel
        /// repeats the loader script tag. The panel id is "gallery_&lt;index&gt;" so the tab can
        /// reach it.
        /// </summary>
        private void RenderVideo(HtmlTextWriter htmlWriter, int? index, string videoItemId)
        {
            // A nullable index that has no value formats as an empty string, which gives the id
            // "gallery_".
            string elementId = "gallery_" + index.ToString();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video ui-tabs-panel");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, elementId);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderEndTag();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, "//sadmin.brightcove.com/js/BrightcoveExperiences.js");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
            htmlWriter.RenderEndTag();

            // The object's id is the bare index, for example "2", unlike the panel's "gallery_2".
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, index.ToString());
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "BrightcoveExperience");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Object);

            RenderParam(htmlWriter, "bgcolor", "#FFFFFF");
            RenderParam(htmlWriter, "width", "400");
            RenderParam(htmlWriter, "height", "300");
            RenderParam(htmlWriter, "playerID", _brightcovePlayerId);
            RenderParam(htmlWriter, "publisherID", "YOUR_BRIGHTCOVE_PUBLISHER_ID");
            RenderParam(htmlWriter, "isVid", "true");
            RenderParam(htmlWriter, "isUI", "true");
            RenderParam(htmlWriter, "optimizedContentLoad", "true");
            // The entry's MediaItemName is passed as the video reference for the player.
            RenderParam(htmlWriter, "@videoPlayer", videoItemId);

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
            // Placed after the object so the object is already in the document when the inline
            // script runs.
            htmlWriter.Write("brightcove.createExperiences();");
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds the tabbed gallery in one pass, with two writers: tabs go into a ul and panels
        /// into div.sectionsHolder. The panel HTML is then spliced in after the ul, giving
        /// div#imageGalleryTabs &gt; ul(li...) + div.sectionsHolder(panels). With no entries,
        /// nothing is rendered and ltlGallery keeps its default.
        /// </summary>
        private void RenderGallery()
        {
            var multimediaItems = _productService.GetMultimediaItems(_productId);
            var multimediaEntries = _productService.GetMultimediaEntries(multimediaItems);
            if (multimediaEntries != null && multimediaEntries.Count > 0)
            {
                StringWriter tabStringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter tabWriter = new HtmlTextWriter(tabStringWriter);

                StringWriter sectionStringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter sectionWriter = new HtmlTextWriter(sectionStringWriter);

                tabWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ui-tabs tabs-bottom");
                tabWriter.AddAttribute(HtmlTextWriterAttribute.Id, "imageGalleryTabs");
                tabWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                tabWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                sectionWriter.AddAttribute(HtmlTextWriterAttribute.Class, "sectionsHolder");
                sectionWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                foreach (var multimediaItem in multimediaEntries)
                {
                    // Each entry adds one tab and at most one panel, so tab and panel order both
                    // follow the order of the entries collection.
                    RenderGalleryElement(tabWriter, string.Empty, multimediaItem);
                    RenderGalleryDisplayElement(sectionWriter, multimediaItem);
                }

                // Closes sectionsHolder before its text is read; the panel HTML would otherwise be
                // missing its closing tag.
                sectionWriter.RenderEndTag();

                // This closes the ul. The panel HTML is written between the ul and the outer div's
                // end tag so it stays inside div#imageGalleryTabs.
                tabWriter.RenderEndTag();
                tabWriter.Write(sectionStringWriter.ToString());
                tabWriter.RenderEndTag();

                ltlGallery.Text = tabStringWriter.ToString();
                sectionWriter.Dispose();
                sectionStringWriter.Dispose();
                tabWriter.Dispose();
                tabStringWriter.Dispose();
            }
        }

        private void RenderVendorSpecifications()
        {
            // Keeps only rows whose specification type is enabled. The sequence is lazy, so
            // Count() and each ElementAt below re-run the filter over the whole collection.
            var vendorSpecificationInfo = _productService.GetSpecificationInformation(ContentType.Manufacturer, _vendor.Id).Where(specificationInfo => specificationInfo.SpecificationType.Enabled);
            // The "Company Information" wrapper is written whenever any enabled row exists, even
            // if no row passes the inner test. In that case it contains an empty
            // itemSpecifications div.
            if (vendorSpecificationInfo.Count() > 0)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "companySpecifications");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                htmlWriter.WriteEncodedText("Company Information");
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "information module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "itemSpecifications module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                bool isAlternate = false;
                // Rows appear in collection order; only rows that pass the test below are written.
                for (int specificationIndex = 0; specificationIndex < vendorSpecificationInfo.Count(); specificationIndex++)
                {
                    // A row is written when its type is not "description" (compared in lower
                    // case), the type is visible, a Specification exists, and bit 4 of
                    // DisplayOptions is set. DisplayOptions 5 (binary 101) passes; 3 (binary 011)
                    // does not.
                    if (vendorSpecificationInfo.ElementAt(specificationIndex).SpecificationType.SpecType.ToLower(CultureInfo.CurrentCulture) != "description" &&
                        vendorSpecificationInfo.ElementAt(specificationIndex).SpecificationType.IsVisible && 
                        vendorSpecificationInfo.ElementAt(specificationIndex).Specification != null && 
                        (vendorSpecificationInfo.ElementAt(specificationIndex).Specification.DisplayOptions & 4) == 4)
                    {
                        RenderSpecification(htmlWriter, vendorSpecificationInfo.ElementAt(specificationIndex).SpecificationType.SpecType, GetSpecificationValue(vendorSpecificationInfo.ElementAt(specificationIndex)), isAlternate);
                        // Toggles only after a row is written, so skipped rows do not break the
                        // alternating stripes.
                        isAlternate = !isAlternate;
                    }
                }

                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                ltlVendorSpecification.Text = stringWriter.ToString();
                htmlWriter.Dispose();
                stringWriter.Dispose();
            }
        }

        /// <summary>
        /// Writes one category's section as an h3 link with href "#" and the category name, then a
        /// div of specification rows. It uses the same row test as the vendor block, and also
        /// requires the category specification type and the specification type to be enabled. A
        /// category with no specification information writes nothing.
        /// </summary>
        private void RenderCategorySpecification(Category category, HtmlTextWriter htmlWriter)
        {
            SpecificationInformationCollection specificationsInfo = _productService.GetSpecificationInformation(category.Id, ContentType.Product, _productId);

            if (specificationsInfo.Count > 0)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.WriteEncodedText(category.Name);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "itemSpecifications module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                bool isAlternate = false;

                foreach (SpecificationInformation specificationInfo in specificationsInfo)
                {
                    if (specificationInfo.CategorySpecificationType.Enabled &&
                        specificationInfo.SpecificationType.IsVisible &&
                        specificationInfo.SpecificationType.Enabled &&
                        specificationInfo.Specification != null &&
                        (specificationInfo.Specification.DisplayOptions & 4) == 4 && 
                        specificationInfo.SpecificationType.SpecType.ToLower(CultureInfo.CurrentCulture) != "description")
                    {
                        RenderSpecification(htmlWriter, specificationInfo.SpecificationType.SpecType, GetSpecificationValue(specificationInfo), isAlternate);
                        isAlternate = !isAlternate;
                    }
                }

                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// The current category's section is written first, then every other enabled category of
        /// the product. The current category is written even when disabled or absent from the
        /// product's list. Nothing is assigned when the product has no categories, even if
        /// _category is set.
        /// </summary>
        private void RenderCategorySpecifications()
        {
            CategoryCollection categories = _categoryService.GetCategoriesByProductId(_productId);
            if (categories.Count > 0)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                if (_category != null)
                {
                    RenderCategorySpecification(_category, htmlWriter);
                }

                foreach (Category category in categories)
                {
                    // When the category id is unresolved, every enabled category is rendered.
                    if (category.Enabled && (_category == null || category.Id != _category.Id))
                    {
                        RenderCategorySpecification(category, htmlWriter);
                    }
                }

                ltlCategorySpecification.Text = stringWriter.ToString();
                htmlWriter.Dispose();
                stringWriter.Dispose();
            }
        }

        /// <summary>
        /// Writes one div.adr per non-null address, using hCard-style class names. Each part is
        /// written only when present, and all text is HTML-encoded.
        /// </summary>
        private void RenderVendorAddressDetail(HtmlTextWriter htmlWriter, AddressInformationCollection addressInformationCollection)
        {
            foreach (AddressInformation addressInformation in addressInformationCollection)
            {
                Address address = addressInformation.Address;
                if (address != null)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "adr");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    // Address lines are joined with ", " only when both exist. "1 Main St" and
                    // "Suite 4" become "1 Main St, Suite 4", and a single line is written alone.
                    if (!string.IsNullOrEmpty(address.Address1) || !string.IsNullOrEmpty(address.Address2))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "address1");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        if (!string.IsNullOrEmpty(address.Address1) && !string.IsNullOrEmpty(address.Address2))
                        {
                            htmlWriter.WriteEncodedText(address.Address1);
                            htmlWriter.WriteEncodedText(", ");
                            htmlWriter.WriteEncodedText(address.Address2);
                        }
                        else if (!string.IsNullOrEmpty(address.Address1))
                        {
                            htmlWriter.WriteEncodedText(address.Address1);
                        }
                        else if (!string.IsNullOrEmpty(address.Address2))
                        {
                            htmlWriter.WriteEncodedText(address.Address2);
                        }

                        htmlWriter.RenderEndTag();
                    }

                    if (!string.IsNullOrEmpty(address.City))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "locality");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                        htmlWriter.WriteEncodedText(address.City);
                        htmlWriter.RenderEndTag();
                    }

                    // The ", " separator is written before the state whether or not a city was
                    // written, so an address with only a state begins with ", ".
                    if (!string.IsNullOrEmpty(address.State))
                    {
                        htmlWriter.WriteEncodedText(", ");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "state");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                        htmlWriter.WriteEncodedText(address.State);
                        htmlWriter.RenderEndTag();
                    }

                    // The postal code span follows the state with no separator, and a line break
                    // comes after it.
                    if (!string.IsNullOrEmpty(address.PostalCode))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "postal-code");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                        htmlWriter.WriteEncodedText(address.PostalCode);
                        htmlWriter.RenderEndTag();
                        htmlWriter.WriteBreak();
                    }

                    // A country id of 0 means no country. A non-zero id that does not resolve
                    // gives an empty country div.
                    if (address.Country != 0)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "country");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        htmlWriter.WriteEncodedText(this.GetCountryName(address.Country));
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Writes a div.website labelled "Website:". For each website whose UrlId resolves to a
        /// Url, it adds a link that opens in a new tab, titled with the vendor name and showing the
        /// encoded UrlName, followed by a break. The label is written even when no link resolves.
        /// </summary>
        private void RenderWebsiteDetail(HtmlTextWriter htmlWriter, WebsiteInformationCollection websiteInformationCollection)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "website");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.Write("Website:");

            foreach (WebsiteInformation websiteInformation in websiteInformationCollection)
            {
                Website website = websiteInformation.Website;
                if (website != null)
                {
                    if (website.UrlId != null)
                    {
                        Url urlItem = _urlService.GetUrlByUrlId(website.UrlId.Value);
                        if (urlItem != null)
                        {
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn url external");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, _vendor.Name);
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                            // The href comes straight from UrlText, while the visible text uses
                            // UrlName.
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, urlItem.UrlText);
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                            htmlWriter.WriteEncodedText(urlItem.UrlName);
                            htmlWriter.RenderEndTag();
                            htmlWriter.WriteBreak();
                        }
                    }
                }
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Returns the country name, or an empty string when the id is unknown, so the caller can
        /// write the result without a null check.
        /// </summary>
        private string GetCountryName(int countryId)
        {
            string countryName = string.Empty;

            Country countryInfo = _locationService.GetCountry(countryId);
            if (countryInfo != null)
            {
                countryName = countryInfo.Name;
            }

            return countryName;
        }

        /// <summary>
        /// Render vendor image to the page
        /// </summary>
        private void RenderVendorImage()
        {
            // Renders the vendor logo only when the vendor has an image and the resolved URL is
            // non-empty, at a fixed 134x100 size. The URL is looked up by content type
            // Manufacturer and vendor id.
            if (_vendor.HasImage)
            {
                MediaService smds = ServiceFactory.CreateService<MediaService>();

                string url = smds.GetContentImage(SiteContext.Current.Site, ContentType.Manufacturer, _vendor.Id);
                if (!string.IsNullOrEmpty(url))
                {
                    StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                    HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "companyLogo");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "logo");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, url);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, _vendor.Name); //web accessibility
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, _vendor.Name);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "134");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, "100");

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderEndTag();

                    ltlVendorImage.Text = stringWriter.ToString();
                    htmlWriter.Dispose();
                    stringWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Always renders the contact block, because the vendor name heading is written
        /// unconditionally. Address, phone and website parts appear only when contact information
        /// exists and the matching list is non-empty. The vendor description is appended to the
        /// same buffer after both divs close.
        /// </summary>
        private void RenderContactInformation()
        {
            // Set the contact information.
            ContactInformation contactInfo = _contactService.GetContactInformation(ContactEntityType.Vendor, _vendor.Id);

            // Set the predefined stringbuilders
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            // A single writer serves the contact block and the description, so both end up in
            // ltlVendorAddress.
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "contactInfo module");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "module");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn org");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
            htmlWriter.WriteEncodedText(_vendor.Name);
            htmlWriter.RenderEndTag();

            if (contactInfo != null)
            {
                if (contactInfo.Addresses.Count > 0)
                {
                    this.RenderVendorAddressDetail(htmlWriter, contactInfo.Addresses);
                }

                if (contactInfo.Phones.Count > 0)
                {
                    RenderPhoneDetail(htmlWriter, contactInfo.Phones);
                }

                if (contactInfo.Websites.Count > 0)
                {
                    RenderWebsiteDetail(htmlWriter, contactInfo.Websites);
                }
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            // Called after both divs close, so the description sits beside the contact block
            // rather than inside it.
            this.RendorVendorDescription(htmlWriter);

            ltlVendorAddress.Text = stringWriter.ToString();
            htmlWriter.Dispose();
            stringWriter.Dispose();
        }

        private void RendorVendorDescription(HtmlTextWriter htmlWriter)
        {
            // Looks up the vendor's "description" information for this site. It reads
            // .Specification directly, so it relies on the service returning an object even when
            // no description exists. The value is written raw into div.description.
            SpecificationInformation specificationInfo = _productService.GetSpecificationInformation(SiteId, ContentType.Manufacturer, _vendor.Id, "description");
            if (specificationInfo.Specification != null)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "description");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.Write(specificationInfo.Specification.SpecificationValue);
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes li &gt; a for a category. The URL carries vendor=&lt;vendor id&gt; as an extra
        /// parameter, and both the title and the text are the category name.
        /// </summary>
        private void WriteCategoryLink(HtmlTextWriter htmlWriter, Category category)
        {
            var parameterToAppend = new StringDictionary();
            parameterToAppend.Add("vendor", _vendor.Id.ToString(CultureInfo.InvariantCulture));

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            string url = GenerateNavigateUrl(ContentType.Category, category.Id, parameterToAppend);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, category.Name);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.WriteEncodedText(category.Name);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes an h3 and a div.categories holding two columns. MatrixProductType gives the
        /// "Related Service Categories" heading, and every other value gives "Related Product
        /// Categories".
        /// </summary>
        private void RenderRelatedCategories(HtmlTextWriter htmlWriter, IEnumerable<Category> categories, MatrixType matrixType)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);

            if (matrixType == MatrixType.MatrixProductType)
            {
                htmlWriter.WriteEncodedText("Related Service Categories");
            }
            else
            {
                htmlWriter.WriteEncodedText("Related Product Categories");
            }

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "categories module");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            RenderCategoriesIntoTwoColumns(htmlWriter, categories);

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Splits the categories into two lists filled column by column in input order, with the
        /// first column taking the larger half. For 5 categories that is 3 and 2, for 4 it is 2 and
        /// 2, and for 0 both lists are empty.
        /// </summary>
        private void RenderCategoriesIntoTwoColumns(HtmlTextWriter htmlWriter, IEnumerable<Category> categories)
        {
            // Rounds up for an odd count: (5 + 1) / 2 = 3. Count() and ElementAt re-enumerate the
            // lazy input on each call.
            int noOfCategoriesPerColumn = (categories.Count() % 2 == 0) ? categories.Count() / 2 : (categories.Count() + 1) / 2;

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "column1");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int counter = 0; counter < noOfCategoriesPerColumn; counter++)
            {
                WriteCategoryLink(htmlWriter, categories.ElementAt(counter));
            }

            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "column2");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            for (int counter = noOfCategoriesPerColumn; counter < categories.Count(); counter++)
            {
                WriteCategoryLink(htmlWriter, categories.ElementAt(counter));
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Lists the vendor's categories that have products, split into service categories
        /// (MatrixProductType) first and all other types second. Only enabled categories count, and
        /// a section is written only when it is non-empty. Nothing is rendered when no category is
        /// enabled.
        /// </summary>
        private void RenderRelatedCategories()
        {
            var categories = _categoryService.GetCategoriesByVendorIdProductExistence(_vendor.Id);
            if (categories.Where(C => C.Enabled).Count() > 0)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorProducts module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // Rendor service categories
                var relatedCategories = categories.Where(category => category.MatrixType == MatrixType.MatrixProductType && category.Enabled);
                if (relatedCategories.Count() > 0)
                {
                    this.RenderRelatedCategories(htmlWriter, relatedCategories, MatrixType.MatrixProductType);
                }

                // Rendor product categories
                relatedCategories = categories.Where(category => category.MatrixType != MatrixType.MatrixProductType && category.Enabled);
                if (relatedCategories.Count() > 0)
                {
                    // This argument only selects the heading; any value other than
                    // MatrixProductType produces the same "Related Product Categories" text.
                    this.RenderRelatedCategories(htmlWriter, relatedCategories, MatrixType.MatrixProductCategoryType);
                }

                htmlWriter.RenderEndTag();

                ltlRelatedProducts.Text = stringWriter.ToString();
                htmlWriter.Dispose();
                stringWriter.Dispose();
            }
        }

        /// <summary>
        /// Set the lead page links.
        /// </summary>
        private void SetLeadPageLinks()
        {
            // Chooses the target of all three contact links. When the category's application-form
            // parameter is true, it uses the product website URL for the current user's location;
            // otherwise, or when that URL is empty, it uses the primary lead form URL.
            bool hasThirdPartyWebUrl = false;
            string leadPageUrl = string.Empty;

            CategoryParameter categoryParameter = _categoryService.GetCategoryParameter(_categoryId, ParameterType.IsCategoryApplicationForm);
            if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue))
            {
                // Convert.ToBoolean accepts "True" or "false" in any letter case; any other
                // non-empty value throws FormatException.
                hasThirdPartyWebUrl = Convert.ToBoolean(categoryParameter.ParameterValue, CultureInfo.InvariantCulture);
            }

            if (hasThirdPartyWebUrl)
            {
                leadPageUrl = _urlService.GetProductWebsiteUrl(_product.Id, _vendor.Id, SiteContext.Current.CurrentUser.Location);
            }

            if ((!hasThirdPartyWebUrl) || string.IsNullOrEmpty(leadPageUrl))
            {
                // Url to proceed for lead generation
                leadPageUrl = UrlBuilder.GetLeadFormUrl(base.SiteId, "PrimaryLeadForm", _product.Id.ToString(CultureInfo.InvariantCulture), _categoryId, null, _product.Id + "_" + MatrixPosition);
            }

            // Produces, for example, "Contact Acme" for a vendor named Acme.
            string leadPageTooltipText = string.Format(CultureInfo.CurrentCulture, "Contact {0}", _vendor.Name);

            lnkContactPartnerTop.ToolTip = leadPageTooltipText;
            lnkContactPartnerTop.NavigateUrl = leadPageUrl;

            lnkContactPartnerBottom.ToolTip = leadPageTooltipText;
            lnkContactPartnerBottom.NavigateUrl = leadPageUrl;

            // Unlike the partner links, this link also displays the tooltip text as its visible
            // label.
            lnkContactVendor.ToolTip = leadPageTooltipText;
            lnkContactVendor.Text = leadPageTooltipText;
            lnkContactVendor.NavigateUrl = leadPageUrl;
        }

        #region IBreadcrumbProvider Members

        /// <summary>
        /// Gets the breadcrumb.
        /// </summary>
        /// <returns>Instance of breadcrumb discovered by this provider.</returns>
        public Breadcrumb GetBreadcrumb()
        {
            // Builds the breadcrumb from the product and category loaded during OnLoad, so it must
            // be called after OnLoad. It also writes the breadcrumb cookie to the response. Links
            // are appended to the shared _breadCrumb, so a second call would add them again.
            BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);

            breadcrumbManager.PopulateBreadcrumbItems(_product, _category);

            breadcrumbManager.SetBreadcrumbCookie();

            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";

            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        /// <summary>
        /// Sets the BrightcovePlayerId.
        /// </summary>
        private void SetBrightcovePlayerId()
        {
            // Set the Brightcove Player Id.
            SiteParameter playerIdParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SiteBrightcoveId);
            // Keeps the default player id when the site parameter is missing or empty.
            if (playerIdParameter != null && !string.IsNullOrEmpty(playerIdParameter.ParameterValue))
            {
                _brightcovePlayerId = playerIdParameter.ParameterValue;
            }
        }

        /// <summary>
        /// Renders the Related Content list.
        /// </summary>
        private void RenderRelatedContentList()
        {
            // Fetches the product again by id rather than reusing _product. An empty result hides
            // the literal and returns before any text is set.
            string contentList = RelatedArticleTypeList.GetRelatedContentTypeList(_productService.GetProduct(_productId), true, false, null);
            if (string.IsNullOrEmpty(contentList))
            {
                ltlRelatedContent.Visible = false;
                return;
            }

            // Calling ToString on a string returns the same string, so the literal receives the
            // content list exactly as returned.
            ltlRelatedContent.Text = contentList.ToString();
        }

        #endregion

        #region IWebAnalyticsProvider Members

        /// <summary>
        /// Get the Web Analytics object.
        /// </summary>
        /// <returns>Instance of web analytics discovered by this provider.</returns>
        public WebAnalytics GetWebAnalytics()
        {
            // A rank of 3 or 4 is reported as 2 when the item was shown outside the featured
            // block. This changes the shared _product object, which is then added to Products;
            // rank 4 with firofb=1 becomes 2, while rank 5 is unchanged.
            if (_product.Rank == 3 || _product.Rank == 4)
            {
                if (FeaturedItemRenderedOutsideFeaturedBlock)
                {
                    _product.Rank = 2;
                }
            }

            // _category comes from GetById on the query-string category id; a missing or unknown
            // category id records no category.
            if (_category != null)
            {
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            // Product id and name are always recorded, because _product was validated during
            // OnLoad.
            _webAnalytics.ProductId = _product.Id.ToString(CultureInfo.InvariantCulture);
            _webAnalytics.Products.Add(_product);
            _webAnalytics.ProductName = WebAnalytics.FormatWebAnalyticsVariable(_product.Name);
            
            _webAnalytics.VendorId = _vendor.Id.ToString(CultureInfo.InvariantCulture);
            // The vendor is keyed by product id, like the matrix position below.
            _webAnalytics.Vendors.Add(_product.Id, _vendor);
            _webAnalytics.VendorName = WebAnalytics.FormatWebAnalyticsVariable(_vendor.Name);

            // Reads ppim again, so the recorded position is 0 unless ppim names this product.
            _webAnalytics.MatrixPosition.Add(_product.Id, MatrixPosition);

            // Fills PreviousPage only for a referrer with a non-empty path. The site root maps to
            // the "Home" page, any other path goes through the fixed-URL lookup, and an unmatched
            // path leaves PreviousPage unset.
            if (Request.UrlReferrer != null && !string.IsNullOrEmpty(Request.UrlReferrer.AbsolutePath))
            {
                if (Request.UrlReferrer.AbsolutePath == "/")
                {
                    _webAnalytics.PreviousPage = _siteService.GetPage(SiteContext.Current.Site.Id, "Home");
                }
                else
                {
                    var fixedUrl = _fixedUrlService.GetFixedUrl(Request.UrlReferrer.AbsolutePath);
                    if (fixedUrl != null)
                    {
                        _webAnalytics.PreviousPage = _pageService.GetPage(fixedUrl.PageId);
                    }
                }
            }

            return _webAnalytics;
        }

        #endregion
    }
}
