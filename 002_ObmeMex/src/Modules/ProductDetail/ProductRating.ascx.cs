/*
 * Renders a product's rating block into the ltlRating literal, and optionally a citation count
 * link after it. OnInit reads the product id from the "pid" query string and the two display
 * settings. OnLoad then calls RenderProductRating, which fetches the product's manufacturer and
 * the site's stored rating for the product. It hands both to RenderContentRating, which builds the
 * markup with an HtmlTextWriter over a StringWriter. The module reports itself empty when there is
 * no positive product id, or no rating to show. Load time is measured with a Stopwatch and logged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using VerticalPlatform.Core.Services;
using System.IO;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Data.Entities;
using System.Globalization;
using MelraDex.Web;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Collections;

namespace ObmeMex.Modules.ProductDetail
{
    public partial class ProductRating : ModuleBase
    {
        /// <summary>
        /// CSS class for the review link when the product already has reviews; FirstReviewCssClass
        /// replaces it when the review count is zero.
        /// </summary>
        private const string WriteAReviewCssClass = "writeReview";
        private const string FirstReviewCssClass = "firstReview";
        protected const string HaveCitationsCssClass = "haveCitations";
        protected const string NoCitationsCssClass = "noCitations";

        private int _productId;
        /// <summary>
        /// Set to true by RenderProductRating only when nothing is rendered; otherwise it keeps its
        /// default false, which IsEmpty reports.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// When true, a product without a stored rating still gets the rating block, built from a
        /// new ContentRating, so the review link still appears.
        /// </summary>
        private bool _displayRating;
        private bool _displayCitationCountLink;

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Both fields are filled here so that the rendering in OnLoad can rely on the product id
        /// and the settings already being set.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            PopulateEntitiesFromQueryString();
            PopulateModuleSettings();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The stopwatch wraps base.OnLoad as well as the rendering, so the logged time covers
            // both.
            var s = new Stopwatch();
            s.Start();

            base.OnLoad(e);
            RenderProductRating();

            s.Stop();
            this.LogTime((int)s.ElapsedMilliseconds, "Load", null);
        }

        private void PopulateEntitiesFromQueryString()
        {
            int productId;

            // A missing or non-numeric pid leaves _productId at 0, which RenderProductRating later
            // treats as empty.
            if (int.TryParse(this.Request.QueryString["pid"], out productId))
            {
                _productId = productId;
            }
        }

        private void PopulateModuleSettings()
        {
            // Read as a string and parsed, so any value other than a case-insensitive "True" or
            // "False" leaves the display flag false.
            string displayRating = GetSetting("ProductRatingDisplayStatus", "False");

            bool displayStatus = false;

            if (Boolean.TryParse(displayRating, out displayStatus))
            {
                _displayRating = displayStatus;
            }

            _displayCitationCountLink = GetBooleanSetting("ProductRatingDisplayCitationCountLink", false);
        }

        private void RenderProductRating()
        {
            // Zero or negative ids skip every service call and mark the module empty.
            if (_productId > 0)
            {
                var productService = ServiceFactory.CreateService<ProductService>();

                var contentService = ServiceFactory.CreateService<ContentService>();

                var vendor = productService.GetProductVendorInformationByProductId(_productId).GetManufacturer();

                var contentRating = contentService.GetContentRating(SiteContext.Current.Site.Id, ContentType.Product, _productId);

                // Example: with no stored rating and the setting True, a new rating object is
                // rendered; with the setting False the rating stays null and the module is empty.
                if (contentRating == null && _displayRating)
                {
                    contentRating = new ContentRating();
                }

                if (contentRating != null)
                {
                    RenderContentRating(contentRating, vendor.Id);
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

        /// <summary>
        /// Builds all markup in memory and assigns it to ltlRating.Text once at the end. The outer
        /// div holds the meta tags, the ratingControl div, an optional count link and the review
        /// link; the citation block, when enabled, is written after that div closes, as a sibling.
        /// </summary>
        private void RenderContentRating(ContentRating contentRating, int vendorId)
        {
            using (StringWriter rmWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(rmWriter))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                    // These itemprop meta tags describe a 1-to-5 scale plus the product's rating
                    // and review count; values use the invariant culture, so a decimal rating
                    // keeps a dot whatever the current culture.
                    htmlWriter.AddAttribute("itemprop", "worstRating");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "1");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute("itemprop", "bestRating");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "5");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute("itemprop", "ratingValue");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, contentRating.Rating.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute("itemprop", "reviewCount");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, contentRating.RatingCount.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                    htmlWriter.RenderEndTag();

                    string title = "Write a review";
                    string cssClass = WriteAReviewCssClass;

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                    // The score is carried only in the custom ratingScore attribute; the div
                    // itself is left empty.
                    htmlWriter.AddAttribute("ratingScore", contentRating.Rating.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.RenderEndTag();

                    // With zero reviews the count link is left out and the review link gets the
                    // first-review text and class; e.g. RatingCount 3 renders "(3)" followed by
                    // "Write a review".
                    if (contentRating.RatingCount == 0)
                    {
                        title = "Be the first to write a review!";
                        cssClass = FirstReviewCssClass;
                    }
                    else
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0)");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write("(" + contentRating.RatingCount + ")");
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    // The link target comes from UrlBuilder using both the product id and the
                    // manufacturer's id passed in by RenderProductRating.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl(_productId, vendorId));
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(title);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderEndTag();

                    // Citations are fetched only when this setting is on, so the extra service
                    // call happens only then.
                    if (_displayCitationCountLink)
                    {
                        var citationsCount = String.Empty;

                        var citationService = ServiceFactory.CreateService<CitationService>();
                        var citationCollection = citationService.GetCitationsByProductId(_productId);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationsCountCell");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "citationTitle");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.Write("Citations: ");
                        htmlWriter.RenderEndTag();

                        if (citationCollection.Any())
                        {
                            // Large counts are shortened: 1500 citations give "(>1k)", 12 give
                            // "(12)"; with no citations the text stays an empty string.
                            citationsCount = (citationCollection.Count > 1000) ? "(>1k)" : string.Format("({0})", citationCollection.Count);
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, citationCollection.Any() ? HaveCitationsCssClass : NoCitationsCssClass);
                        // Trim drops the trailing space when the count text is empty, leaving a
                        // title of just "Citations".
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, ("Citations " + citationsCount).Trim());
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(citationsCount);

                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                    }

                    // Assigned after all writes and inside the using blocks, so the literal
                    // receives the complete markup.
                    ltlRating.Text = rmWriter.ToString();
                }
            }
        }
    }
}
