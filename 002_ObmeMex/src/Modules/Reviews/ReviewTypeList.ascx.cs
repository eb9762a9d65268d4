/*
 * Renders the current site's review types as an HTML list and puts the markup into a literal when
 * the control loads. OnLoad calls LoadReviewTypes, which fetches the collection and writes through
 * an HtmlTextWriter over a StringWriter. Each enabled type goes to RenderReviewType, which reads
 * the shared _isAlternateRow field, set just before the call, to pick the row class. It then emits
 * an image link, a title link and an optional description. Both links carry the product and vendor
 * ids read from the query string, and the control also supplies a breadcrumb named after the
 * current page.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Reviews
{
    public class ReviewTypeList : ModuleBase, IBreadcrumbProvider
    {
        Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// The empty initial collection is replaced on each LoadReviewTypes call; until OnLoad runs
        /// it holds no items.
        /// </summary>
        ReviewTypeCollection _reviewTypeCollection = new ReviewTypeCollection();
        MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

        private const string NoReviewTypesMessage = "There are currently no product types to review now.";
        /// <summary>
        /// Shared between LoadReviewTypes and RenderReviewType, so it must be assigned right before
        /// each RenderReviewType call or the row takes the previous row's class.
        /// </summary>
        bool _isAlternateRow = false;

        protected Literal ltlReviewTypeList;

        /// <summary>
        /// Parsed from the "pid" query value on every access; a missing or non-integer value such
        /// as "pid=abc" gives null rather than an exception.
        /// </summary>
        private int? ProductId
        {
            get
            {
                int id;
                if (int.TryParse(Request.QueryString["pid"], out id))
                {
                    return id;
                }

                return null;
            }
        }

        /// <summary>
        /// Same parsing as ProductId but from the "vendor" query value; null when absent or not an
        /// integer.
        /// </summary>
        private int? VendorId
        {
            get
            {
                int id;
                if (int.TryParse(Request.QueryString["vendor"], out id))
                {
                    return id;
                }

                return null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadReviewTypes();
        }

        private void LoadReviewTypes()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);

                // Loads the review types for the current site's id, overwriting the field's
                // previous contents.
                _reviewTypeCollection = _articleService.GetReviewTypeBySiteId(SiteContext.Current.Site.Id);

                // An empty collection gets the message paragraph instead. If every type is
                // disabled, an empty list element is written and the message is not shown.
                if (_reviewTypeCollection.Count > 0)
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeList");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    //for each review type
                    foreach (ReviewType reviewType in _reviewTypeCollection)
                    {
                        if (reviewType.Enabled)
                        {
                            // Parity comes from the position in the full collection, not among
                            // enabled items. Index 0 gives false, 1 gives true and 2 gives false.
                            // A skipped disabled item does not shift the pattern, and IndexOf
                            // returns the first match for repeated entries.
                            _isAlternateRow = Convert.ToBoolean(_reviewTypeCollection.IndexOf(reviewType) % 2);

                            RenderReviewType(htmlTextWriter, reviewType);
                            // Writes an empty br element after each list item, inside the ul.
                            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Br);
                            htmlTextWriter.RenderEndTag();
                        }
                    }

                    htmlTextWriter.RenderEndTag();
                }
                else
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "noReviewTypes");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.P);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.B);
                    htmlTextWriter.Write(NoReviewTypesMessage);
                    htmlTextWriter.RenderEndTag(); // </b>
                    htmlTextWriter.RenderEndTag(); // </p>
                }

                // The literal receives the complete markup in one assignment after every tag has
                // been closed.
                ltlReviewTypeList.Text = stringWriter.ToString();
            }
        }

        private void RenderReviewType(HtmlTextWriter htmlTextWriter, ReviewType reviewType)
        {
            // AddAttribute only queues the class; it is applied by the following RenderBeginTag,
            // so this choice must come before the li is opened.
            if (_isAlternateRow)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeRow module alternatingRow");
            }
            else
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeRow module");
            }
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderReviewTypeDetails(htmlTextWriter, reviewType);
            htmlTextWriter.RenderEndTag();
        }

        private void RenderReviewTypeDetails(HtmlTextWriter htmlTextWriter, ReviewType reviewType)
        {
            RenderReviewTypeImage(htmlTextWriter, reviewType);
            RenderReviewTypeTitle(htmlTextWriter, reviewType);
            RenderReviewTypeDescription(htmlTextWriter, reviewType);
        }

        private void RenderReviewTypeImage(HtmlTextWriter htmlTextWriter, ReviewType reviewType)
        {
            string imagePath = string.Empty;
            if (reviewType.HasImage)
            {
                // The image path is looked up only when the type reports an image. Otherwise it
                // stays empty and the anchor below is written with no img inside.
                imagePath = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Review, reviewType.Id);
            }

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeThumbnail");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, reviewType.Title);
            // Builds the same review form URL as the title link, passing the nullable product and
            // vendor ids through.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewFormUrl(reviewType.Id, ProductId, VendorId));
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            if (!string.IsNullOrEmpty(imagePath))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeImage");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Src, imagePath);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, reviewType.Title);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Alt, reviewType.Title);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlTextWriter.RenderEndTag(); // </img>
            }

            htmlTextWriter.RenderEndTag(); // </a>

            htmlTextWriter.RenderEndTag();
        }

        private void RenderReviewTypeTitle(HtmlTextWriter htmlTextWriter, ReviewType reviewType)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeTitle");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The anchor's id is the review type's numeric id in invariant culture, for example
            // "42".
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, reviewType.Id.ToString(CultureInfo.InvariantCulture));
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewFormUrl(reviewType.Id, ProductId, VendorId));
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, reviewType.Title);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(reviewType.Title);
            htmlTextWriter.RenderEndTag(); // </a>

            htmlTextWriter.RenderEndTag();
        }

        private void RenderReviewTypeDescription(HtmlTextWriter htmlTextWriter, ReviewType reviewType)
        {
            // The description div is left out entirely when the description is null or empty.
            if (!string.IsNullOrEmpty(reviewType.Description))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTypeDescription");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                htmlTextWriter.Write(reviewType.Description);

                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Get the ModuleBase's breadcrumb.
        /// </summary>
        /// <returns>Breadcrumb of the ModuleBase class.</returns>
        public Breadcrumb GetBreadcrumb()
        {
            // The same breadcrumb instance is updated and returned on each call, with the current
            // page name set and not shown at the end.
            _breadCrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }
    }
}
