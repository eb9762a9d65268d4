/*
 * Renders a paged, configurable list of product reviews as HTML for a page module and supplies the
 * module's breadcrumb. OnInit copies the module settings into a dictionary and subscribes to
 * PageBase.PageLoadCompleted, so rendering waits until every control on the page has loaded. The
 * handler first turns site context values and query string values into a query parameter object.
 * It then decides whether the list applies, fetches one page of review articles and writes every
 * review, rating, image and "write a review" link into a single in-memory writer, which becomes
 * one literal in the placeholder. Related products, vendors and ratings are loaded lazily for the
 * whole page and cached in properties. Those lookups are keyed by _reviewIdList, so they only work
 * after RenderReviewList has set that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using ObmeMex.Controls;
using ObmeMex.VPMedia;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.SmartOrganizer;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Reviews
{
    using Article = VerticalPlatform.Core.Data.Entities.Article;
    using ThumbImagesSize = VerticalPlatform.Core.Data.Entities.ThumbImagesSize;

    /// <summary>
    /// Renders a list of reviews limited by a number setting
    /// </summary>
    public class ReviewList : ModuleBase, IBreadcrumbProvider
    {
        /// <summary>
        /// Returned by GetBreadcrumb; only the current page name and the end-of-trail flag are set
        /// on it.
        /// </summary>
        private Breadcrumb _breadCrumb = new Breadcrumb();

        /// <summary>
        /// Service instances are created once per control instance and shared by every fetching and
        /// rendering method below.
        /// </summary>
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// CSS classes for the "write a review" anchor: writeReview when reviews exist, firstReview
        /// when the list is empty.
        /// </summary>
        private const string WriteAReviewCssClass = "writeReview";
        private const string FirstReviewCssClass = "firstReview";

        /// <summary>
        /// Markup controls. The placeholder receives one literal holding all generated HTML, and
        /// the pager supplies the row range used to fetch a page.
        /// </summary>
        protected PlaceHolder phReviewList;
        protected Pager pgReviewList;

        /// <summary>
        /// _reviewList holds the current page of reviews plus TotalCount for all pages and is
        /// replaced in RenderReviewList. _parameter collects filters from
        /// PopulateQueryBuilderParameters and paging bounds from RenderReviewList.
        /// </summary>
        private ArticleCollection _reviewList = new ArticleCollection();
        private ReviewListQueryParameter _parameter = new ReviewListQueryParameter();

        /// <summary>
        /// Filled on the first GetContentRatings call with the ratings of every associated product,
        /// then reused for the remaining reviews of the page.
        /// </summary>
        protected ContentRatingCollection ContentRatings { get; set; }

        private ArticleCustomPropertyCollection OverallRatingCustomPropertyCollection { get; set; }

        /// <summary>
        /// Product-to-review links for every review in _reviewIdList, loaded by the first
        /// GetRelatedProduct call and reused afterwards, so the lookup costs one query per request.
        /// </summary>
        private ContentToContentCollection AssociatedProductCollection { get; set; }

        /// <summary>
        /// Vendor-to-review links, loaded and cached the same way by GetRelatedVendor.
        /// </summary>
        private ContentToContentCollection AssociatedVendorCollection { get; set; }

        /// <summary>
        /// Separator used when splitting SiteContext id lists, query string id lists and the
        /// comma-separated display setting.
        /// </summary>
        private char DelimitingCharacter
        {
            get { return ','; }
        }
        /// <summary>
        /// When the setting is missing or empty, "10" is written back into the dictionary so later
        /// reads agree. A non-numeric value such as "ten" makes int.Parse throw FormatException.
        /// </summary>
        private int PageSize
        {
            get
            {
                if (string.IsNullOrEmpty((_moduleSettings["ReviewListPageSize"])))
                {
                    _moduleSettings["ReviewListPageSize"] = "10";
                }
                return int.Parse(_moduleSettings["ReviewListPageSize"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets a flag indicating whether this module is empty
        /// </summary>
        public override bool IsEmpty
        {
            // True when ShouldRenderReviewList rejects the page, or when no reviews were found and
            // HideProductReviewsWhenEmpty is "True".
            get
            {
                return _isEmpty;
            }
        }

        private bool _isEmpty;
        /// <summary>
        /// Set by RenderReviews before each item and read by RenderReview to choose the row class.
        /// </summary>
        private bool _isAlternateRow;
        /// <summary>
        /// Set only when WriteAReviewLinkLocation is "2". RenderReviewRating then adds a link
        /// inside each review's rating block.
        /// </summary>
        private bool _renderLinkForEachReview;
        /// <summary>
        /// Must be assigned before any RenderWriteAReviewLink call, because that method reads this
        /// field for both the title and the text.
        /// </summary>
        private string _writeAReviewLinkText;
        /// <summary>
        /// Comma-separated ids of the reviews on the current page. The association queries in
        /// GetRelatedProduct and GetRelatedVendor use it as their scope.
        /// </summary>
        private string _reviewIdList;
        /// <summary>
        /// Full review id list taken from SiteContext.ReviewIdList. When it is non-null, it takes
        /// precedence over the service query in RenderReviewList.
        /// </summary>
        private string _esReviewIdList;
        /// <summary>
        /// Filled once in OnInit. The indexer throws KeyNotFoundException for a key that
        /// LoadModuleInstanceSettings did not add.
        /// </summary>
        private Dictionary<string, string> _moduleSettings = new Dictionary<string, string>();
        /// <summary>
        /// Category loaded from the catid query value. RenderReviewList passes it to the category
        /// check; it stays null when catid is absent or not numeric.
        /// </summary>
        private Category _navigatedCategory;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Settings must be loaded first, because every later step reads _moduleSettings.
            // Rendering is deferred to PageLoadCompleted rather than done here.
            LoadModuleInstanceSettings();
            PageBase.PageLoadCompleted += PageBase_PageLoadCompleted;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UpdateDependentModules();
        }

        private void PageBase_PageLoadCompleted(object sender, EventArgs e)
        {
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            // Parameters must be filled before ShouldRenderReviewList, which reads VendorIdList,
            // and before RenderReviewList, which reads the product list and category.
            PopulateQueryBuilderParameters();

            // Determine if the list of review should be rendered
            if (ShouldRenderReviewList())
            {
                RenderReviewList();
            }
            else
            {
                _isEmpty = true;
            }
            // The elapsed time covers parameter building, all service calls and the full HTML
            // rendering, and is logged under the label "LoadCompleted".
            stopWatch.Stop();
            LogTime((int)stopWatch.ElapsedMilliseconds, "LoadCompleted");
        }

        /// <summary>
        /// Fetches one page of reviews, writes the list and the write-a-review link in the order
        /// the link-location setting chooses, sets the module title and count, and finally hands
        /// the markup to the placeholder and the total to the pager.
        /// </summary>
        private void RenderReviewList()
        {
            // All HTML goes into this in-memory writer. Its text is added as a single
            // LiteralControl at the end of the method, after every rendering call has finished.
            using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter(System.Globalization.CultureInfo.CurrentCulture)))
            {
                int? reviewProductId = null;
                int? reviewVendorId = null;
                pgReviewList.Visible = true;
                pgReviewList.RecordsPerPage = PageSize;
                // The page index query key includes the module instance id, so two lists on one
                // page page independently. For example, instance 42 reads "rlpi_42".
                pgReviewList.PageIndexParameter = "rlpi_" + ModuleInstanceId;
                // The bounds come from the pager's current page and are read by the service query
                // and by the Skip arithmetic below.
                _parameter.StartIndex = pgReviewList.StartingRowNumber;
                _parameter.EndIndex = pgReviewList.EndingRowNumber;
                _parameter.ModuleSettings = _moduleSettings;

                // Without a display setting, nothing is fetched. _reviewList stays the empty
                // collection from its initializer, so control falls through to the empty-list
                // branch.
                if (!string.IsNullOrEmpty(_moduleSettings["ReviewListDisplaySetting"]))
                {
                    if (_esReviewIdList != null)
                    {
                        // StartIndex is treated as 1-based. For example, with list "5,8,9,12",
                        // StartIndex 3 and page size 2, Skip(2).Take(2) keeps "9,12".
                        _reviewIdList = StringHelper.GetCommaSeparatedString(_esReviewIdList.Split(',').Skip(_parameter.StartIndex - 1).Take(PageSize));
                        this._reviewList = _articleService.GetArticlesByArticleIdList(_reviewIdList);
                        // The total counts every id in the full list, not just this page. An empty
                        // string is mapped to 0 because splitting it would yield one empty entry.
                        this._reviewList.TotalCount = _esReviewIdList != string.Empty ? _esReviewIdList.Split(',').Count() : 0;
                        // Collects the distinct products linked to any review in the full list and
                        // keeps only the enabled ones. The ids then decide which product or vendor
                        // the write-a-review links target.
                        List<int> associatedProductIdList = _productService.GetProducts(StringHelper.GetCommaSeparatedString((_contentService.GetContentToContentCollection(ContentType.Product, ContentType.Article, _esReviewIdList).Select(ctc => ctc.AssociatedContentId)).ToList().Distinct().ToList())).Where(p => p.Enabled).Select(p => p.Id).ToList();
                        SetReviewProductAndVendor(ref reviewProductId, ref reviewVendorId, associatedProductIdList);
                    }
                    else if (_parameter.ProductIdList.Any() || _categoryService.RenderCategoryRelatedModule(_navigatedCategory, HttpContext.Current.Request.QueryString["vids"], HttpContext.Current.Request.QueryString["soids"], HttpContext.Current.Request.QueryString["search"]))
                    {
                        // When there is a product filter or the category service approves the
                        // category and query, the service computes both the page of ids and the
                        // separate total from _parameter, including StartIndex and EndIndex.
                        _reviewIdList = _articleService.GetReviewIdList(_parameter);
                        this._reviewList = _articleService.GetArticlesByArticleIdList(_reviewIdList);
                        this._reviewList.TotalCount = _articleService.GetReviewListCount(_parameter);
                        // Link targets are derived from the product filter here, not from the
                        // reviews' own associations.
                        SetReviewProductAndVendor(ref reviewProductId, ref reviewVendorId, _parameter.ProductIdList);
                    }
                }

                if (_reviewList.Count > 0)
                {
                    // The custom text is used when set; otherwise the default link text is used.
                    _writeAReviewLinkText = (!string.IsNullOrEmpty(_moduleSettings["CustomWriteAReviewText"]) ? _moduleSettings["CustomWriteAReviewText"] : "Write a Review");
                    // "0" (the default) places the link before the list, "1" places it after, and
                    // "2" renders one link per review inside the rating block. Any other value
                    // renders neither the list nor the link.
                    if (_moduleSettings["WriteAReviewLinkLocation"] == "0")
                    {
                        RenderWriteAReviewLink(htmlTextWriter, reviewProductId, reviewVendorId, WriteAReviewCssClass);
                        RenderReviews(htmlTextWriter);
                    }
                    else if (_moduleSettings["WriteAReviewLinkLocation"] == "1")
                    {
                        RenderReviews(htmlTextWriter);
                        RenderWriteAReviewLink(htmlTextWriter, reviewProductId, reviewVendorId, WriteAReviewCssClass);
                    }
                    else if (_moduleSettings["WriteAReviewLinkLocation"] == "2")
                    {
                        // The per-review link is written by RenderReviewRating, so it only appears
                        // when the display setting includes the rating entry.
                        _renderLinkForEachReview = true;
                        RenderReviews(htmlTextWriter);
                    }
                    // Sets the title to "User Reviews", plus the total count when enabled, without
                    // a title link.
                    SetPageTitleReviewCount("User Reviews", string.Empty);
                }
                else
                {
                    // Hide Module if there are no reviews and admin has selected the setting.
                    var hideReviewListModuleIfNoReview = this.GetSetting("HideProductReviewsWhenEmpty", string.Empty);
                    // The comparison with "True" is exact and case-sensitive, so "true" keeps the
                    // module visible.
                    if (!string.IsNullOrEmpty(hideReviewListModuleIfNoReview) && hideReviewListModuleIfNoReview == "True")
                    {
                        _isEmpty = true;
                    }
                    else
                    {
                        // For an empty list, the link text switches to the first-review wording,
                        // and the same text with the review-type list URL becomes the module title
                        // and title link.
                        _writeAReviewLinkText = (!string.IsNullOrEmpty(_moduleSettings["CustomBeTheFirstToWriteAReviewText"]) ? _moduleSettings["CustomBeTheFirstToWriteAReviewText"] : "Be the First to Write a Review");
                        RenderWriteAReviewLink(htmlTextWriter, reviewProductId, reviewVendorId, FirstReviewCssClass);
                        SetPageTitleReviewCount(_writeAReviewLinkText, UrlBuilder.GetReviewTypeListUrl(reviewProductId, reviewVendorId));
                    }
                }
                // A null total becomes 0, so the pager never receives a null record count.
                pgReviewList.TotalRecords = (this._reviewList.TotalCount != null) ? (int)this._reviewList.TotalCount : 0;
                phReviewList.Controls.Add(new LiteralControl(htmlTextWriter.InnerWriter.ToString()));
            }
        }

        /// <summary>
        /// Wraps every review of the current page in a ul with class reviewList; each review
        /// becomes an li through RenderReview.
        /// </summary>
        private void RenderReviews(HtmlTextWriter htmlTextWriter)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewList");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (Article review in _reviewList)
            {
                // Alternation follows the position in the page. Index 0 gives false, 1 gives true
                // and 2 gives false again, so every second row gets the alternate class.
                _isAlternateRow = Convert.ToBoolean(_reviewList.IndexOf(review) % 2);
                RenderReview(review, (string)_moduleSettings["ReviewListDisplaySetting"], htmlTextWriter);
            }
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes one li with schema.org Review microdata. Each comma-separated token of the
        /// display setting is parsed as the enum and rendered in the listed order, so the order of
        /// tokens decides the order of parts. A non-numeric token makes int.Parse throw; a number
        /// with no matching case adds nothing.
        /// </summary>
        private void RenderReview(Article review, string displaySetting, HtmlTextWriter htmlTextWriter)
        {
            string[] displaySettingArray = displaySetting.Split(DelimitingCharacter);
            if (_isAlternateRow)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewRow module alternatingRow");
            }
            else
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewRow module");
            }
            htmlTextWriter.AddAttribute("itemprop", "review");
            htmlTextWriter.AddAttribute("itemscope", string.Empty);
            htmlTextWriter.AddAttribute("itemtype", "http://schema.org/Review");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            foreach (string setting in displaySettingArray)
            {
                ReviewListDisplaySetting displaySettingValue = (ReviewListDisplaySetting)int.Parse(setting, System.Globalization.CultureInfo.InvariantCulture);
                switch (displaySettingValue)
                {
                    case ReviewListDisplaySetting.IncludeImage:
                        RenderReviewImage(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeRating:
                        RenderReviewRating(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeTitle:
                        RenderReviewTitle(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeDateLastModified:
                        RenderReviewDate(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeAuthor:
                        RenderReviewAuthor(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeSynopsis:
                        RenderReviewSynopsis(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.ReviewDetails:
                        RenderReviewDetails(review, displaySettingValue, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.AuthorPositionOrganization:
                        RenderAuthorPositionOrganizationDetails(review, displaySettingValue, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeProduct:
                        RenderRelatedProduct(review, htmlTextWriter);
                        break;
                    case ReviewListDisplaySetting.IncludeVendor:
                        RenderRelatedVendor(review, htmlTextWriter);
                        break;
                }
            }
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Groups date, title, author and synopsis in one div, always in that fixed order,
        /// independent of where the token sits in the display setting.
        /// </summary>
        private void RenderReviewDetails(Article review, ReviewListDisplaySetting setting, HtmlTextWriter htmlTextWriter)
        {
            
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderReviewDate(review, htmlTextWriter);
            RenderReviewTitle(review, htmlTextWriter);
            RenderReviewAuthor(review, htmlTextWriter);
            RenderReviewSynopsis(review, htmlTextWriter);

            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Groups the first author's position and organization in one div; each span is skipped
        /// when the review has no authors.
        /// </summary>
        private void RenderAuthorPositionOrganizationDetails(Article review, ReviewListDisplaySetting setting, HtmlTextWriter htmlTextWriter)
        {
            
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderReviewAuthorPosition(review, htmlTextWriter);
            RenderReviewAuthorOrganization(review, htmlTextWriter);

            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders nothing unless ReviewListThumbnailSize is set. A numeric value is cast directly
        /// to ThumbImagesSize; any other value falls back to Extralarge.
        /// </summary>
        private void RenderReviewImage(Article review, HtmlTextWriter htmlTextWriter)
        {
            string thumbnailImageSizeSetting = this.GetSetting("ReviewListThumbnailSize");
            if (!string.IsNullOrEmpty(thumbnailImageSizeSetting))
            {
                ThumbImagesSize imageSize;
                int output;
                if (int.TryParse(thumbnailImageSizeSetting, out output))
                {
                    imageSize = (ThumbImagesSize)output;
                }
                else
                {
                    imageSize = ThumbImagesSize.Extralarge;
                }

                // Container div
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewListThumbnail");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // Markup is stripped so the title can serve as the anchor title and the image alt
                // and title text.
                string reviewTitle = HtmlHelper.GetPureText(review.Title);

                // Outer anchor
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, reviewTitle);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetArticleDetailUrl(review, new StringDictionary(), SiteContext.Current.Site.Id));
                if (review.OpenInNewWindow)
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

                // Image Url
                
                Product relatedProduct = GetRelatedProduct(review.Id);
                // Empty placeholder objects let the HasImage checks below run without null checks
                // when no enabled related product or manufacturer exists.
                Product product = relatedProduct ?? new Product();
                Vendor vendor = (relatedProduct != null ? _productService.GetManufacturer(product.Id) : null) ?? new Vendor();
               
				string productImageUrl;
				string vendorImageUrl;
				string reviewImageUrl;
				string defaultImage;

                // The media client gets its authentication token from the MediaSiteAuthToken app
                // setting and is disposed by the using block once the first image of the review's
                // list is read.
                var vPMediaServices = new VpMediaService();
                vPMediaServices.AuthenticationValue = new Authentication();
                vPMediaServices.AuthenticationValue.Token = ConfigurationManager.AppSettings["MediaSiteAuthToken"];
                using (VpMediaService vpMediaService = vPMediaServices)
                {
                    defaultImage = vpMediaService.GetContentImageList(SiteContext.Current.Site.Code, 4, review.Id,
                        SiteContext.Current.Site.MediaUrl).FirstOrDefault(); 
                }
                // The review's own thumbnail URL for the chosen size, which is used first only
                // when the prioritize setting allows it.
                reviewImageUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Article, review.ThumbnailImageCode, imageSize);

                // Image priority: the review thumbnail only when ReviewListPrioritizeThumbnail is
                // true, then the media service's first image, then the product image, then the
                // vendor image, and finally the site default product image.
                if (!string.IsNullOrEmpty(reviewImageUrl) && GetBooleanSetting("ReviewListPrioritizeThumbnail", false))
                {
                    productImageUrl = reviewImageUrl;
                }
                else if (!string.IsNullOrEmpty(defaultImage))
                {
                    productImageUrl = defaultImage;
                }
                else if (product.HasImage)
                {
                    productImageUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, product.Id, imageSize);
                }
                else if (vendor.HasImage)
                {
                    // Vendors support only some sizes. When the chosen size is not among them, the
                    // vendor content type's default size is requested instead.
                    vendorImageUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, vendor.Id, _mediaService.GetImageSizesForContentType(ContentType.Vendor).Any(size => size == imageSize) ? imageSize : _mediaService.GetDefaultImagesSizeForContentType(ContentType.Vendor));
                    productImageUrl = vendorImageUrl;
                }
                else
                {
                    // The leading "~" of the default image path is replaced with the request's
                    // scheme, host and port, which turns the application-relative path into an
                    // absolute URL.
                    productImageUrl = _mediaService.GetProductDefaultImage(SiteContext.Current.Site.Id).Replace("~", HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority));
                }

                
                
                HtmlImageHelper.RenderImageWithDimensions(htmlTextWriter, reviewTitle, reviewTitle, productImageUrl, "reviewImage", imageSize);
                
                // Closes the anchor, and the next end tag closes the reviewListThumbnail div.
                htmlTextWriter.RenderEndTag();

                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Always writes the outer aggregateRating div and the inner productRatingModule div, even
        /// when no rating exists, and closes both at the end. The anchor and rating markup appear
        /// only when a rating is found.
        /// </summary>
        private void RenderReviewRating(Article review, HtmlTextWriter htmlTextWriter)
        {
            htmlTextWriter.AddAttribute("itemprop", "aggregateRating");
            htmlTextWriter.AddAttribute("itemscope", string.Empty);
            htmlTextWriter.AddAttribute("itemtype", "http://schema.org/AggregateRating");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRatingModule");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // Returns the related product's rating, or the review's own article rating when no
            // product is associated.
            ContentRating rating = GetContentRatings(review.Id);
            if (rating != null)
            {
                // Render products (and vendors) ratings as links
                // Check if the ContentId is for a product or a vendor
                // Render the appropriate url based on product id or productid and vendorid based on if it is a product or vendor                
                string url = string.Empty;
                // Ratings that do not belong to a product get an inert link.
                if (rating.ContentTypeId != ContentType.Product)
                {
                    url = "javascript:void(0)";
                }
                else
                {
                    // A product with ratings links to its detail page with transferto=reviews. A
                    // product with zero ratings links to the review-type list for the product and
                    // its manufacturer, if any.
                    if (rating.RatingCount > 0)
                    {
                        url = UrlBuilder.GetProductDetailPageUrl(rating.ContentId, new StringDictionary() { { "transferto", "reviews" } });
                    }
                    else
                    {
                        Vendor vendor = _productService.GetManufacturer(rating.ContentId);
                        int? ratingVendorId = null;
                        if (vendor != null)
                        {
                            ratingVendorId = vendor.Id;
                        }
                        url = UrlBuilder.GetReviewTypeListUrl(rating.ContentId, ratingVendorId);
                    }
                }
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

                // add lowest rating/worst rating            
                htmlTextWriter.AddAttribute("itemprop", "worstRating");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Content, "1");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlTextWriter.RenderEndTag();

                // add highest/best rating
                htmlTextWriter.AddAttribute("itemprop", "bestRating");                
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Content, "5");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlTextWriter.RenderEndTag();                

                // add ratingValue
                htmlTextWriter.AddAttribute("itemprop", "ratingValue");
                // Invariant culture keeps the decimal point stable. For example, 4.5 is written as
                // "4.5", never "4,5".
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Content, rating.Rating.ToString(System.Globalization.CultureInfo.InvariantCulture));
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlTextWriter.RenderEndTag();

                // add reviewCount
                htmlTextWriter.AddAttribute("itemprop", "reviewCount");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Content, rating.RatingCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                htmlTextWriter.RenderEndTag();                

                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingControl");
                // The score is also exposed as a custom attribute on the ratingControl div.
                htmlTextWriter.AddAttribute("ratingScore", rating.Rating.ToString(System.Globalization.CultureInfo.InvariantCulture));
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.RenderEndTag();
                // The count is shown in parentheses only when positive. For example, 12 ratings
                // render "(12)".
                if (rating.RatingCount > 0)
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "ratingCount");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.Write("(" + rating.RatingCount + ")");
                    htmlTextWriter.RenderEndTag();
                }
                // Closes the anchor opened for the rating link.
                htmlTextWriter.RenderEndTag();
            }

            // Per-review link mode. The product and vendor are looked up separately through the
            // cached associations, and either id may stay null.
            if (_renderLinkForEachReview)
            {
                // Render "Write a Review" link - next to the rating of the review
                Product reviewProduct = GetRelatedProduct(review.Id);
                Vendor reviewVendor = GetRelatedVendor(review.Id);
                int? reviewProductId = null;
                int? reviewVendorId = null;
                if (reviewProduct != null)
                {
                    reviewProductId = reviewProduct.Id;
                }
                if (reviewVendor != null)
                {
                    reviewVendorId = reviewVendor.Id;
                }
                RenderWriteAReviewLink(htmlTextWriter, reviewProductId, reviewVendorId, WriteAReviewCssClass);
            }

            // Closes the productRatingModule div, then the aggregateRating div opened at the top.
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders nothing for an empty summary. The comparison uses the raw summary length
        /// including any markup. A non-numeric ReviewListSynopsisLength makes int.Parse throw.
        /// </summary>
        private void RenderReviewSynopsis(Article review, HtmlTextWriter htmlTextWriter)
        {
            if (!string.IsNullOrEmpty(review.Summary))
            {
                // Container span
                htmlTextWriter.AddAttribute("itemprop", "description");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewSynopsis");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                if (!string.IsNullOrEmpty(_moduleSettings["ReviewListSynopsisLength"]))
                {
                    int maxSynopsisLength = int.Parse(_moduleSettings["ReviewListSynopsisLength"], System.Globalization.CultureInfo.InvariantCulture);
                    if (review.Summary.Length > maxSynopsisLength)
                    {
                        // Truncates review summary and adds a hyperlink to view the rest of the review including html
                        string summary = HtmlHelper.TruncateHtml(review.Summary, maxSynopsisLength, "") + "...";
                        htmlTextWriter.Write(summary + " ");
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, review.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetArticleDetailUrl(review, new StringDictionary(), SiteContext.Current.Site.Id));
                        htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Read Review");
                        htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlTextWriter.Write("Read Review");
                        htmlTextWriter.RenderEndTag();
                    }
                    else
                    {
                        htmlTextWriter.Write(review.Summary);
                    }
                }
                else
                {
                    htmlTextWriter.Write(review.Summary);
                }
                htmlTextWriter.RenderEndTag();
            }
        }

        private void RenderReviewTitle(Article review, HtmlTextWriter htmlTextWriter)
        {
            // The span carries the name microdata; the inner anchor links to the article detail
            // page and shows the title.
            htmlTextWriter.AddAttribute("itemprop", "name");
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewTitle");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, review.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetArticleDetailUrl(review, new StringDictionary(), SiteContext.Current.Site.Id));
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, review.Title);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(review.Title);
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        #region IBreadcrumbProvider Members

        /// <summary>
        /// Returns the module's breadcrumb control for rendering.
        /// </summary>
        /// <returns>Breadcrumb object.</returns>
        public Breadcrumb GetBreadcrumb()
        {
            // The current page name is used, and the flag stops that page from being appended at
            // the end of the trail.
            _breadCrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }

        #endregion

        /// <summary>
        /// Source precedence is SiteContext.ReviewIdList, then SiteContext.ProductIdList, and only
        /// then the vendor and pid query values. The aid, geolocation, catid and site id values are
        /// applied in every case. Tokens that do not parse are skipped silently, so "3,x,7" adds 3
        /// and 7.
        /// </summary>
        private void PopulateQueryBuilderParameters()
        {
            if (SiteContext.Current.ReviewIdList != null)
            {
                _esReviewIdList = SiteContext.Current.ReviewIdList;
            }
            else if (!string.IsNullOrEmpty(SiteContext.Current.ProductIdList))
            {
                foreach (string productIdFromProperty in SiteContext.Current.ProductIdList.Split(DelimitingCharacter))
                {
                    int retVal = 0;
                    if (int.TryParse(productIdFromProperty, out retVal))
                    {
                        _parameter.ProductIdList.Add(retVal);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
                {
                    foreach (string vendorId in Request.QueryString["vendor"].Split(DelimitingCharacter))
                    {
                        int retVal = 0;
                        if (int.TryParse(vendorId, out retVal))
                        {
                            _parameter.VendorIdList.Add(retVal);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
                {
                    foreach (string productIdFromQueryString in Request.QueryString["pid"].Split(DelimitingCharacter))
                    {
                        int retVal = 0;
                        if (int.TryParse(productIdFromQueryString, out retVal))
                        {
                            _parameter.ProductIdList.Add(retVal);
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(Request.QueryString["aid"]))
            {
                foreach (string aid in Request.QueryString["aid"].Split(DelimitingCharacter))
                {
                    int retVal = 0;
                    if (int.TryParse(aid, out retVal))
                    {
                        _parameter.ArticleIdList.Add(retVal);
                    }
                }
            }
            // The current user's location is copied onto the parameter only when one is set.
            if (SiteContext.Current.CurrentUser.Location != null)
            {
                _parameter.GeoLocation = SiteContext.Current.CurrentUser.Location;
            }

            int categoryId = 0;
            // A catid value that is not numeric is ignored, leaving both the category id and
            // _navigatedCategory unset.
            if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out categoryId))
            {
                _parameter.CategoryId = categoryId;
                _navigatedCategory = _categoryService.GetById(categoryId);                
            }

            _parameter.SiteId = SiteContext.Current.Site.Id;
        }

        /// <summary>
        /// Writes div.writeAReview containing an anchor to the review-type list for the given ids.
        /// The anchor class is added only when non-empty, and the text comes from
        /// _writeAReviewLinkText.
        /// </summary>
        private void RenderWriteAReviewLink(HtmlTextWriter htmlTextWriter, int? productId, int? vendorId, string anchorTagClass)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "writeAReview");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetReviewTypeListUrl(productId, vendorId));
            if (!string.IsNullOrEmpty(anchorTagClass))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, anchorTagClass);
            }
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, _writeAReviewLinkText);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(_writeAReviewLinkText);
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this may run only once per instance, as
        /// OnInit does. Settings read without a default keep whatever GetSetting returns, which is
        /// why later reads check IsNullOrEmpty.
        /// </summary>
        private void LoadModuleInstanceSettings()
        {
            _moduleSettings.Add("ReviewListDisplaySetting", this.GetSetting("ReviewListDisplaySetting"));
            _moduleSettings.Add("ReviewListFilterByProduct", this.GetSetting("ReviewListFilterByProduct", "False"));
            _moduleSettings.Add("ReviewListFilterByVendor", this.GetSetting("ReviewListFilterByVendor", "False"));
            _moduleSettings.Add("ReviewListPageSize", this.GetSetting("ReviewListPageSize"));
            _moduleSettings.Add("ReviewListFilterByReviewType", this.GetSetting("ReviewListFilterByReviewType"));
            _moduleSettings.Add("ReviewListMaxNumber", this.GetSetting("ReviewListMaxNumber"));
            _moduleSettings.Add("ReviewListThumbnailSize", this.GetSetting("ReviewListThumbnailSize"));
            _moduleSettings.Add("ReviewListSynopsisLength", this.GetSetting("ReviewListSynopsisLength"));
            _moduleSettings.Add("CustomWriteAReviewText", this.GetSetting("CustomWriteAReviewText"));
            _moduleSettings.Add("CustomBeTheFirstToWriteAReviewText", this.GetSetting("CustomBeTheFirstToWriteAReviewText"));
            _moduleSettings.Add("WriteAReviewLinkLocation", this.GetSetting("WriteAReviewLinkLocation", "0"));
            _moduleSettings.Add("DisplayCustomTitle", this.GetSetting("DisplayCustomTitle", "True"));
            _moduleSettings.Add("DisplayTotalReviewsCount", this.GetSetting("DisplayTotalReviewsCount", "True"));
            _moduleSettings.Add("ShowReviewsForDisabledProducts", this.GetSetting("ShowReviewsForDisabledProducts", "False"));
        }

        /// <summary>
        /// Writes the first enabled associated vendor's name in div.reviewVendor; nothing is
        /// written when there is none.
        /// </summary>
        private void RenderRelatedVendor(Article review, HtmlTextWriter htmlTextWriter)
        {
            Vendor relatedVendor = GetRelatedVendor(review.Id);
            if (relatedVendor != null)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewVendor");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.Write(relatedVendor.Name);
                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes an anchor to the related product's detail page inside div.reviewProduct; nothing
        /// is written when no product qualifies.
        /// </summary>
        private void RenderRelatedProduct(Article review, HtmlTextWriter htmlTextWriter)
        {
            Product relatedProduct = GetRelatedProduct(review.Id);
            if (relatedProduct != null)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewProduct");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, relatedProduct.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetProductDetailPageUrl(relatedProduct.Id, new StringDictionary()));
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, relatedProduct.Name);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.Write(relatedProduct.Name);
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// For example, with title "User Reviews" and a total of 37, the title becomes "User
        /// Reviews (37)". The count is appended even when DisplayCustomTitle is off, to whatever
        /// Title already holds.
        /// </summary>
        private void SetPageTitleReviewCount(string title, string titleUrl)
        {
            if (_moduleSettings["DisplayCustomTitle"] == "True")
            {
                Title = title;
                if (!string.IsNullOrEmpty(titleUrl))
                {
                    TitleLinkUrl = titleUrl;
                }
            }
            if (_moduleSettings["DisplayTotalReviewsCount"] == "True")
            {
                if (_reviewList.TotalCount != null)
                {
                    if (_reviewList.TotalCount.Value > 0)
                    {
                        Title = Title + string.Format(System.Globalization.CultureInfo.InvariantCulture, " ({0})", _reviewList.TotalCount.Value);
                    }
                }
            }

            // Only the first module to reach this point in a request stores MatrixReviewCount;
            // later instances leave the stored value as it is.
            if (!SiteContext.Current.Properties.ContainsKey("MatrixReviewCount"))
            {
                SiteContext.Current.Properties.Add("MatrixReviewCount", _reviewList.TotalCount != null ? _reviewList.TotalCount.Value : 0);
            }
        }

        /// <summary>
        /// Renders only the first author returned for the review, with HTML encoding; a null name
        /// becomes empty.
        /// </summary>
        private void RenderReviewAuthor(Article review, HtmlTextWriter htmlTextWriter)
        {
            AuthorCollection authors = _articleService.GetAuthorsByArticle(review.Id);
            if (authors.Count > 0)
            {
                htmlTextWriter.AddAttribute("itemprop", "author");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewAuthor");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.WriteEncodedText(authors[0].FullName ?? string.Empty);
                htmlTextWriter.RenderEndTag();
            }
        }
        /// <summary>
        /// Same lookup as RenderReviewAuthor; it writes the first author's position as encoded
        /// text.
        /// </summary>
        private void RenderReviewAuthorPosition(Article review, HtmlTextWriter htmlTextWriter)
        {
            AuthorCollection authors = _articleService.GetAuthorsByArticle(review.Id);
            if (authors.Count > 0)
            {
                htmlTextWriter.AddAttribute("itemprop", "author-position");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewAuthorPosition");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.WriteEncodedText(authors[0].Position ?? string.Empty);
                htmlTextWriter.RenderEndTag();
            }
        }
        /// <summary>
        /// Same lookup again; it writes the first author's organization as encoded text.
        /// </summary>
        private void RenderReviewAuthorOrganization(Article review, HtmlTextWriter htmlTextWriter)
        {
            AuthorCollection authors = _articleService.GetAuthorsByArticle(review.Id);
            if (authors.Count > 0)
            {
                htmlTextWriter.AddAttribute("itemprop", "author-organization");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewAuthorOrganization");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlTextWriter.WriteEncodedText(authors[0].Organization ?? string.Empty);
                htmlTextWriter.RenderEndTag();
            }
        }
        private void RenderReviewDate(Article review, HtmlTextWriter htmlTextWriter)
        {
            htmlTextWriter.AddAttribute("itemprop", "datePublished");
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "reviewDate");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            // Only the date part is written, formatted with the current culture's short date
            // pattern.
            htmlTextWriter.Write(review.DatePublished.Date.ToShortDateString());
            htmlTextWriter.RenderEndTag();            
        }       

        /// <summary>
        /// Returns the first enabled vendor linked to the review, or null. The association list is
        /// fetched once for all reviews in _reviewIdList, as that list stood at the first call.
        /// </summary>
        private Vendor GetRelatedVendor(int reviewId)
        {
            Vendor relatedVendor = null;

            if (AssociatedVendorCollection == null)
            {
                AssociatedVendorCollection = _contentService.GetContentToContentCollection(ContentType.Vendor, ContentType.Article, _reviewIdList, SiteContext.Current.Site.Id);
            }

            // Joins the vendor ids linked to this review. An empty result means no association,
            // and then no vendor query is made.
            string relatedVendorId = StringHelper.GetCommaSeparatedString(
                AssociatedVendorCollection.Where(avc => avc.ContentId == reviewId), avc => avc.AssociatedContentId
                );

            if (!string.IsNullOrEmpty(relatedVendorId))
            {
                relatedVendor = _productService.GetVendors(relatedVendorId).Select(vd => vd.Value).Where(v => v.Enabled).FirstOrDefault();
            }

            return relatedVendor;
        }

        /// <summary>
        /// Returns the first product linked to the review, or null. Disabled products are included
        /// only when ShowReviewsForDisabledProducts is exactly "True". The association cache works
        /// like GetRelatedVendor's.
        /// </summary>
        private Product GetRelatedProduct(int reviewId)
        {
            Product relatedProduct = null;

            if (AssociatedProductCollection == null)
            {
                AssociatedProductCollection = _contentService.GetContentToContentCollection(ContentType.Product, ContentType.Article, _reviewIdList, SiteContext.Current.Site.Id);
            }
            string relatedProductId = StringHelper.GetCommaSeparatedString(
                AssociatedProductCollection.Where(apc => apc.ContentId == reviewId), apc => apc.AssociatedContentId
                );

            if (!string.IsNullOrEmpty(relatedProductId))
            {
                string productModuleSettingValue = string.Empty;
                if(_moduleSettings.TryGetValue("ShowReviewsForDisabledProducts", out productModuleSettingValue) && productModuleSettingValue == "True")
                    relatedProduct = _productService.GetProducts(relatedProductId).FirstOrDefault();
                else
                    relatedProduct = _productService.GetProducts(relatedProductId).Where(p => p.Enabled).FirstOrDefault();
            }

            return relatedProduct;
        }

        /// <summary>
        /// Gets the product ratings for the review product
        /// If related product is not assigned to the review then 
        /// the rating stored for the review id is retrieved.
        /// </summary>
        private ContentRating GetContentRatings(int reviewId)
        {
            // This call runs first because it also loads AssociatedProductCollection, which the
            // rating query below reads to build its product id list.
            var reviewProduct = this.GetRelatedProduct(reviewId);
            if (ContentRatings == null)
            {
                string productIdList = StringHelper.GetCommaSeparatedString(AssociatedProductCollection, x => x.AssociatedContentId);
                ContentRatings = _contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Product, productIdList);
            }
            if (reviewProduct != null)
            {
                return ContentRatings.FirstOrDefault(x => x.ContentId == reviewProduct.Id);
            }
            // Reviews without a related product trigger a separate article-rating query on every
            // call, since only product ratings are cached.
            return _contentService.GetContentRatings(SiteContext.Current.Site.Id, ContentType.Article, reviewId.ToString()).FirstOrDefault();
        }

        // Sets the product and vendor ids used for the review links from the given product list
        private void SetReviewProductAndVendor(ref int? reviewProductId, ref int? reviewVendorId, List<int> productIdList)
        {
            // One product gives both ids, with the vendor taken from its manufacturer. Several
            // products give only a vendor id, and only when all map to a single manufacturer. For
            // example, products 4 and 9 from the same maker give that vendor id and no product id.
            // An empty list leaves both ids unchanged.
            if (productIdList.Count == 1)
            {
                reviewProductId = productIdList[0];
                Vendor manufacturer = _productService.GetManufacturer(reviewProductId.Value);
                reviewVendorId = manufacturer != null ? (int?)manufacturer.Id : null;
            }
            else if (productIdList.Count > 1)
            {
                VendorCollection vendorCollection = _productService.GetManufacturersByProductIdList(StringHelper.GetCommaSeparatedString(productIdList));
                if (vendorCollection.Count == 1)
                {
                    reviewVendorId = vendorCollection[0].Id;
                }
            }
        }

        /// <summary>
        /// Only the first vendor id in the filter is checked against the vendor profile display
        /// setting for the current page; without a vendor filter the list always renders.
        /// </summary>
        private bool ShouldRenderReviewList()
        {
            bool shouldRenderReviews = false;

            // check first whether a vendor filter exists
            if (_parameter.VendorIdList.Any())
            {
                var vendorId = _parameter.VendorIdList[0];
                if (_productService.ShouldRenderVendorProfileModule(vendorId,
                         VendorProfileDisplaySettings.ReviewList, SiteContext.Current.CurrentPage.Name))
                {
                    shouldRenderReviews = true;
                }
            }
            else
            {
                // All other settings by pass checking
                shouldRenderReviews = true;
            }

            return shouldRenderReviews;
        }
    }
}
