/*
 * Builds a paged HTML list of featured vendor articles for the current site. On load, the settings
 * are parsed into an ordered list of display fields and a collection of article types. The pager
 * is then configured, and the service fetches the rows between the pager's starting and ending row
 * numbers, filtered by the comma-joined type ids. Each row becomes an li whose inner parts follow
 * the configured field order, and all helpers write into one shared HtmlTextWriter, adding
 * attributes just before each tag. The finished markup goes into a placeholder as a literal; when
 * nothing is found, the module either flags itself empty or shows a message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web.UI;
using ObmeMex.Modules.Articles;

namespace ObmeMex.Modules.Article
{
    public partial class FeaturedVendorArticles : MelraDex.Web.UI.ModuleBase
    {
        #region Private Fields

        /// <summary>
        /// The article service serves the list query plus per-article author, type, rating and
        /// video-length lookups, so each enabled field that uses it costs one call per rendered
        /// article.
        /// </summary>
        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
        /// <summary>
        /// Null until PopulateParamtersAndSettings runs; its order is the order fields appear
        /// inside each article, and a value listed twice is rendered twice.
        /// </summary>
        private List<ArticleListDisplaySetting> _displaySettings;
        /// <summary>
        /// Filters the query through its ids and also serves as a lookup cache that RenderType adds
        /// to when it meets a type it does not hold.
        /// </summary>
        private ArticleTypeCollection _articleTypes;
        /// <summary>
        /// Becomes true only when the query returns no rows and the hide-when-empty setting is
        /// exactly "True"; otherwise it stays false.
        /// </summary>
        private bool _isEmpty;

        #endregion

        #region Public Properties
        
        private int PageSize
        {
            // int.Parse throws on a non-numeric setting, unlike the TryParse used for the other
            // numeric settings; "10" is passed as the fallback value.
            get { return int.Parse(GetSetting("FeaturedVendorArticlePageSize", "10")); }
        }

        private List<ArticleListDisplaySetting> DisplaySettings
        {
            get { return _displaySettings; }
        }

        private ArticleTypeCollection ArticleTypes
        {
            get { return _articleTypes; }
        }

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public bool UseArticleShortTitle
        {
            // The comparison is exact and case-sensitive, so "true" counts as false; it is re-read
            // each time a title is rendered.
            get { return GetSetting("FeaturedVendorArticlesUseShortTitle") == "True"; }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Must run before RenderModule, which reads ArticleTypes and DisplaySettings; both are
            // null until this call fills them.
            PopulateParamtersAndSettings();
            RenderModule();

            Title = "Featured Vendor Articles";

            // Runs after RenderModule, so _isEmpty already reflects this request's result.
            UpdateDependentModules();
        }

        #region Render Methods

        private void RenderModule()
        {
            // Markup is collected in memory and only added to the page when at least one article
            // exists.
            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new System.IO.StringWriter(CultureInfo.InvariantCulture)))
            {
                // Flips after each article, so the first row is plain, the second alternate, the
                // third plain, and so on.
                bool alternate = false;
                vendorArticleListPager.Visible = true;
                vendorArticleListPager.RecordsPerPage = PageSize;
                // Appending the module instance id gives each instance its own parameter name,
                // e.g. "fvalpi_42", so two instances on one page keep separate page indexes.
                vendorArticleListPager.PageIndexParameter = "fvalpi_" + ModuleInstanceId;

                // The type-id string is built here, before rendering, so types RenderType caches
                // later do not change this query.
                var vendorArticles = _articleService.GetFeaturedVendorArticles(SiteId, vendorArticleListPager.StartingRowNumber, vendorArticleListPager.EndingRowNumber, ArticleTypes.GetCommaSeparatedString(at => at.Id));

                if (vendorArticles.Any())
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticles");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    vendorArticles.ToList().ForEach(article =>
                    {
                        RenderArticle(htmlWriter, article, alternate);
                        alternate = !alternate;
                    });

                    htmlWriter.RenderEndTag(); // end ul

                    // A null TotalCount leaves the pager with zero records; TotalRecords is set
                    // only in this non-empty branch.
                    vendorArticleListPager.TotalRecords = vendorArticles.TotalCount.HasValue ? vendorArticles.TotalCount.Value : 0;

                    featuredArticlesPlaceholder.Controls.Add(new LiteralControl(htmlWriter.InnerWriter.ToString()));
                }
                else
                {
                    // Only the exact string "True" hides the module; any other value shows the
                    // message instead.
                    if (GetSetting("FeaturedVendorArticlesHideWhenEmpty", "False") == "True")
                    {
                        _isEmpty = true;
                    }
                    else
                    {
                        messageLabel.Text = "No Articles Found.";
                    }
                }
            }
        }

        private void RenderArticle(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo, bool alternate)
        {
            // Computed once per article and shared by the title, thumbnail and synopsis links, so
            // all three point to the vendor page.
            var vendorUrl = GenerateNavigateUrl(ContentType.Vendor, vendorArticleInfo.Vendor.Id);

            // For the second article this yields class "featuredVendorArticleList row alternate".
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, string.Format("{0}{1}", "featuredVendorArticleList row", alternate ? " alternate" : string.Empty));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticle");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Values with no matching case write nothing, so unknown ids in the setting are
            // skipped silently.
            DisplaySettings.ForEach(setting =>
            {
                switch (setting)
                {
                    case ArticleListDisplaySetting.Title:
                        RenderTitle(htmlWriter, vendorArticleInfo, vendorUrl);
                        break;

                    case ArticleListDisplaySetting.ThumbnailImage:
                        RenderThumbnailImage(htmlWriter, vendorArticleInfo, vendorUrl);
                        break;

                    case ArticleListDisplaySetting.Author:
                        RenderAuthorNames(htmlWriter, vendorArticleInfo);
                        break;

                    case ArticleListDisplaySetting.PublishedDate:
                        RenderPublishedDate(htmlWriter, vendorArticleInfo);
                        break;

                    case ArticleListDisplaySetting.Type:
                        RenderType(htmlWriter, vendorArticleInfo);
                        break;

                    case ArticleListDisplaySetting.Synopsis:
                        RenderSynopsis(htmlWriter, vendorArticleInfo, vendorUrl);
                        break;

                    case ArticleListDisplaySetting.Rating:
                        RenderRating(htmlWriter, vendorArticleInfo);
                        break;

                    case ArticleListDisplaySetting.Vendor:
                        RenderVendor(htmlWriter, vendorArticleInfo);
                        break;

                    case ArticleListDisplaySetting.VideoLength:
                        RenderVideoLength(htmlWriter, vendorArticleInfo);
                        break;
                }
            });

            htmlWriter.RenderEndTag(); // end div
            htmlWriter.RenderEndTag(); // end li
        }

        private void RenderTitle(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo, string url)
        {
            var title = string.Empty;

            if (UseArticleShortTitle)
            {
                title = vendorArticleInfo.Article.ShortTitle;
            }
            else
            {
                title = vendorArticleInfo.Article.Title;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListTitle");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "titleLink");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);

            // Attributes must be added before RenderBeginTag because the writer attaches pending
            // attributes to the next opened tag.
            if (vendorArticleInfo.Article.OpenInNewWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

            htmlWriter.Write(title);
            htmlWriter.RenderEndTag(); // end a

            htmlWriter.RenderEndTag(); // end h4
            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderThumbnailImage(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo, string url)
        {
            // Medium is kept only when the setting fails to parse; any integer that parses is cast
            // straight to ThumbImagesSize.
            var size = ThumbImagesSize.Medium;
            int thumbSize;
            if (int.TryParse(GetSetting("FeaturedVendorArticlesThumbnailImageSize", "1"), out thumbSize))
            {
                size = (ThumbImagesSize)thumbSize;
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListThumbnail");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // A vendor without an image leaves an empty thumbnail div, which keeps the element
            // structure the same for every row.
            if (vendorArticleInfo.Vendor.HasImage)
            {
                var imageTitle = vendorArticleInfo.Vendor.Name.GetPureText();

                if (vendorArticleInfo.Article.OpenInNewWindow)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageLink");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                // The site is looked up from the vendor's own SiteId for each article, rather than
                // from the module's SiteId.
                var siteService = ServiceFactory.CreateService<SiteService>();
                var site = siteService.GetSite(vendorArticleInfo.Vendor.SiteId);
                var imageSrc = _mediaService.GetContentImage(site, ContentType.Vendor, vendorArticleInfo.Vendor.Id, size);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageSrc);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleImage");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, imageTitle);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, imageTitle);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlWriter.RenderEndTag(); // end img

                htmlWriter.RenderEndTag(); // end a
            }

            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderAuthorNames(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            // Authors are fetched per article, so a page of ten articles makes ten author lookups
            // when this field is enabled.
            var authors = _articleService.GetAuthorInformation(vendorArticleInfo.Article.Id.ToString());

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListAuthor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            for (int i = 0; i < authors.Count; i++)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(authors[i].Author.FullName);
                htmlWriter.RenderEndTag(); // end span

                htmlWriter.RenderEndTag(); // end span

                // The separator goes only between names: three authors give "A, B, C" with no
                // trailing comma, and zero authors give an empty div.
                if (i + 1 != authors.Count)
                {
                    htmlWriter.Write(", "); // add ',' seperator
                }
            }

            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderType(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListType");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The type is looked up in the cached collection first; on a miss it is fetched and
            // added, so later articles of the same type skip the service call.
            ArticleType find = _articleTypes.FirstOrDefault(at => at.Id == vendorArticleInfo.Article.TypeId);
            if (find == null)
            {
                // if we don't have any in the collection seed that collection    
                find = _articleService.GetArticleType(vendorArticleInfo.Article.TypeId);
                if (find != null)
                {
                    _articleTypes.Add(find);
                }
            }
            if (find != null)
            {
                // The name is HTML-encoded; an unknown type id renders an empty div.
                htmlWriter.WriteEncodedText(find.ArticleTypeName);
            }

            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderSynopsis(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo, string url)
        {
            var summary = vendorArticleInfo.Article.Summary;

            int synopsisLength = 0;
            // The default is 100; zero, a negative value or an unparsable setting disables
            // truncation. A 250-character summary with length 100 is passed to TruncateHtml(100,
            // ""), and the check uses the raw string length, markup included.
            if (int.TryParse(GetSetting("FeaturedVendorArticlesSynopsisLength", "100"), out synopsisLength))
            {
                if (synopsisLength > 0 && summary.Length > synopsisLength)
                {
                    summary = summary.TruncateHtml(synopsisLength, "");
                }
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListSummary");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Written with Write rather than WriteEncodedText, so any HTML in the summary is kept
            // as markup.
            htmlWriter.Write(summary);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListSummaryMoreLink");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

            htmlWriter.Write(" more...");
            htmlWriter.RenderEndTag(); // end a

            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderRating(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListRating");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The stored rating is fetched per article and turned into markup by ArticleRating,
            // then written without encoding.
            htmlWriter.Write(Articles.ArticleRating.GetArticleRatingHtml(_articleService.GetArticleRating(vendorArticleInfo.Article.Id)));

            htmlWriter.RenderEndTag(); // end div
        }

        /// <summary>
        /// Static because it reads nothing but its arguments.
        /// </summary>
        private static void RenderPublishedDate(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListPublished");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "published");

            // The "o" format gives a round-trip ISO 8601 timestamp for the title attribute, while
            // the visible text uses the long weekday, month, day and year form of the current
            // culture.
            var dateAttr = vendorArticleInfo.Article.DatePublished.ToString("o", CultureInfo.CurrentCulture);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, dateAttr);
            htmlWriter.RenderBeginTag("abbr");

            htmlWriter.WriteEncodedText(vendorArticleInfo.Article.DatePublished.ToString("dddd, MMMM dd, yyyy", CultureInfo.CurrentCulture));

            htmlWriter.RenderEndTag(); // end abbr
            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderVendor(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            // Parent vendors are listed when available; the article's vendor is appended if
            // absent, so at least its own name appears.
            var brands = _productService.GetParentVendorsIfAvailable(vendorArticleInfo.Vendor.Id.ToString());

            if (!brands.Where(v => v.Id == vendorArticleInfo.Vendor.Id).Any())
            {
                // add the vendor itself when it is not in the collection
                brands.Add(vendorArticleInfo.Vendor);
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListVendors");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // Names are comma-joined and then HTML-encoded as one string.
            htmlWriter.WriteEncodedText(brands.GetCommaSeparatedString(vc => vc.Name));
            htmlWriter.RenderEndTag(); // end div

            htmlWriter.RenderEndTag(); // end div
        }

        private void RenderVideoLength(HtmlTextWriter htmlWriter, FeaturedVendorArticleInformation vendorArticleInfo)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "featuredVendorArticleListVideoLength");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.WriteEncodedText(_articleService.GetVideoLength(vendorArticleInfo.Article.Id));

            htmlWriter.RenderEndTag(); // end div
        }

        #endregion

        private void PopulateParamtersAndSettings()
        {

            // The setting is split on commas and unparsable entries are dropped: "3,1,x,5" gives
            // [3, 1, 5]. An empty setting leaves no fields, so each li holds an empty div.
            _displaySettings = new List<ArticleListDisplaySetting>();
            GetSetting("ArticleListDisplaySettings", string.Empty).Split(',').ToList().ForEach(setting =>
            {
                int val;
                if (int.TryParse(setting, out val))
                {
                    _displaySettings.Add((ArticleListDisplaySetting)val);
                }
            });

            _articleTypes = new ArticleTypeCollection();
            // Each parsed id is fetched individually, and ids the service does not return are
            // dropped; an empty setting leaves the collection empty.
            GetSetting("FeaturedVendorArticlesArticleTypes", string.Empty).Split(',').ToList().ForEach(setting =>
            {
                int typeId;
                if (int.TryParse(setting, out typeId))
                {
                    var articleType = _articleService.GetArticleType(typeId);
                    if (articleType != null)
                    {
                        _articleTypes.Add(articleType);
                    }
                }
            });
        }
    }
}
