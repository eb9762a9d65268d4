/*
 * Renders an ASP.NET user control that lists articles fetched at random as related to the article
 * whose id comes from the "aid" query string, and writes the finished HTML into a literal. On load
 * it reads the module settings (article count, random range, thumbnail size, synopsis length),
 * parses the display-settings string into a name-value collection, takes the selected id from the
 * query string, then fetches the articles and either renders them or sets an error label. For each
 * article, rendering walks the display-setting keys in stored order. Numeric keys pick a built-in
 * part such as thumbnail, title, author, date, type, synopsis, vendor or rating, and other keys
 * are treated as custom-property keys. Links come from an external URL id, from a content page
 * flagged as content-based, or from the article detail URL with paging and section parameters.
 */
namespace ObmeMex.Modules.Article
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Data.Entities.Settings;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web;
    using VerticalPlatform.Core.Web.UI;
    using VerticalPlatform.Core.Web.UI.Articles;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using ObmeMex.Modules.Articles;

    /// <summary>
    /// The control for displaying a listing of articles.
    /// </summary>
    public class RandomizedArticleList : ModuleBase
    {
        /// <summary>
        /// The three services are created once per control instance and shared by every render
        /// helper. Article type, rating, custom property, template and section lookups go through
        /// _articleService, image URLs through _mediaService, and content-to-content links and
        /// settings through _contentService.
        /// </summary>
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();

        /// <summary>
        /// Represents the image size at which support product images are rendered in the product list.
        /// Defaults to the size listed in the web config, otherwise this will be overriden in the setting.
        /// </summary>
        private int _articleThumbnailImageSize = -1;
        /// <summary>
        /// Represents the custom image size at which support product images are rendered in the product list.
        /// Defaults to the size listed in the web config, otherwise this will be overriden in the setting.
        /// </summary>
        private string _articleCustomThumbnailImageSize = string.Empty;

        /// <summary>
        /// Represents the name value collection of the module settings.
        /// </summary>
        private NameValueCollection _articleListDisplaySetting = new NameValueCollection();

        /// <summary>
        /// Represents the collection of article information.
        /// </summary>
        private ListArticleInformationCollection _articleInformationCollection = new ListArticleInformationCollection();

        /// <summary>
        /// Represents the collection of article information.
        /// </summary>
        private ArticleCollection _articleCollection = new ArticleCollection();

        /// <summary>
        /// Represents the collection of custom properties that can be 
        /// assigned to a support product.
        /// </summary>
        private ArticleCustomPropertyCollection _articleCustomPropertyCollection = new ArticleCustomPropertyCollection();

        /// <summary>
        /// Represents the collection of support product author information.
        /// </summary>
        private AuthorInformationCollection _authorInformationCollection = new AuthorInformationCollection();

        /// <summary>
        /// Id of the article the random list is related to. It stays 0 until SetSelectedArticle
        /// reads "aid" from the query string, and the zero check there means an id that is already
        /// set is kept.
        /// </summary>
        private int _selectedArticleId;
        /// <summary>
        /// Backs IsEmpty. It becomes true when the query string has no "aid" value or when the
        /// service returns no articles, and nothing in this class sets it back to false.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Passed to the service as the last argument of the randomized call. It is read from
        /// RandomizedArticleListNumberofArticles with the fallback "10".
        /// </summary>
        private int _numberOfArticles;
        /// <summary>
        /// Synopsis length limit in characters. Zero or a negative value turns truncation off in
        /// RenderArticleSynopsis, and 50 is used when the setting is empty.
        /// </summary>
        private int _articleListSynopsisLength;
        /// <summary>
        /// Upper bound of the random range passed to the service (fallback 10). The service
        /// receives it before _minRandomNumber (fallback 1).
        /// </summary>
        private int _maxRandomNumber;
        private int _minRandomNumber;

        protected Label mes;
        /// <summary>
        /// Shows "No articles were found" when the service returns an empty collection.
        /// </summary>
        protected Label lblErrorMessage;
        /// <summary>
        /// Receives the whole rendered ul as one string from DisplayArticleList.
        /// </summary>
        protected Literal ltlArticle;
        protected PlaceHolder phArticle;

        #region Open source support product methods

        /// <summary>
        /// Writes a div.articleListCreated holding an abbr.published. The abbr's title carries a
        /// machine-readable timestamp and its text carries the site-formatted date. The site
        /// parameter is fetched from SiteService on every call, so each rendered article costs one
        /// lookup.
        /// </summary>
        private static void RenderArticleDate(HtmlTextWriter htmlWriter, Article article)
        {
            SiteParameter parameter = ServiceFactory.CreateService<SiteService>().GetSiteParameter(article.SiteId, ParameterType.ArticleCreatedDateFormat);
            string date;

            // A missing parameter and the literal value "Default" both fall back to the full
            // weekday, month name, two-digit day and four-digit year pattern. Any other value is
            // used as a custom DateTime format string, and an invalid pattern makes ToString throw
            // FormatException.
            if (parameter == null || parameter.ParameterValue == "Default")
            {
                date = article.DatePublished.ToString("dddd, MMMM dd, yyyy", CultureInfo.CurrentCulture);
            }
            else
            {
                date = article.DatePublished.ToString(parameter.ParameterValue, CultureInfo.CurrentCulture);
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListCreated");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "published");
            // The "o" specifier gives the ISO 8601 round-trip form whatever the culture, so the
            // title stays machine-readable while the visible text follows the current culture.
            string rfc3339Date = article.DatePublished.ToString("o", CultureInfo.CurrentCulture);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, rfc3339Date);
            htmlWriter.RenderBeginTag("abbr");
            htmlWriter.WriteEncodedText(date);
            htmlWriter.RenderEndTag(); // end abbr
            htmlWriter.RenderEndTag(); // end div
        }

        private static string GetUrl(string parameterName, string parameterValue, string oldParameterValue)
        {
            string url = SiteContext.Current.Url;
            url = System.Web.HttpUtility.UrlDecode(url);
            string paramNameValue = parameterName + "=" + parameterValue;
            /* No parameters yet. */
            if (url.IndexOf("?", StringComparison.InvariantCulture) < 0)
            {
                url = url + "?" + paramNameValue;
            }               /* Parameter already specified. */
            else if (oldParameterValue != null)
            {
                string paramNameValue2 = parameterName + "=" + oldParameterValue;
                if (url.IndexOf(paramNameValue2, StringComparison.InvariantCulture) > 0)
                {
                    url = url.Replace(paramNameValue2, paramNameValue);
                }
            }
            else
            {
                url = url + "&" + paramNameValue;
            }
            return url;
        }

        /// <summary>
        /// Writes the anchor with either an anchor href or a link href.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="href">The href.</param>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="cssClassName">Name of the CSS class.</param>
        /// <param name="isTextEncoded">if set to <c>true</c> [is text encoded].</param>
        /// <param name="rel">The rel (e.g. nofollow).</param>
        private static void WriteLink(HtmlTextWriter htmlWriter, string cssClassName, string href, string title, string text, bool isTextEncoded, string rel, bool newWindow)
        {
            if (!string.IsNullOrEmpty(cssClassName))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassName);
            }
            // Both branches set the same href. The new-window branch only adds target="_blank".
            if (newWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, href);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, href);
            }

            if (!string.IsNullOrEmpty(title))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }
            if (!string.IsNullOrEmpty(rel))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, rel);
            }
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // When isTextEncoded is false, the text is written raw and any markup in it survives.
            // RenderArticleTitle passes false, so tags inside a title reach the page as HTML.
            if (isTextEncoded)
            {
                htmlWriter.WriteEncodedText(text);
            }
            else
            {
                htmlWriter.Write(text);
            }
            htmlWriter.RenderEndTag();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// The call order matters. Settings must be read before LoadArticleList, because
        /// LoadArticles passes the count and random bounds. SetSelectedArticle must also run before
        /// it, because the selected id is the first argument of the service call.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.PopulateModuleSettings();

            this.SetArticleListDisplaySettings();

            this.SetSelectedArticle();
            this.LoadArticleList();
        }

        private void PopulateModuleSettings()
        {
            // Each numeric setting goes through Convert.ToInt32 with the invariant culture, so a
            // stored non-numeric value throws FormatException during OnLoad. With no settings
            // stored, the list asks for 10 articles with a random range of 1 to 10.
            this._numberOfArticles = Convert.ToInt32(this.GetSetting("RandomizedArticleListNumberofArticles", "10"), CultureInfo.InvariantCulture);
            this._maxRandomNumber = Convert.ToInt32(this.GetSetting("MaximumRandomizationNumberArticleList", "10"), CultureInfo.InvariantCulture);
            this._minRandomNumber = Convert.ToInt32(this.GetSetting("MinimumRandomizationNumberArticleList", "1"), CultureInfo.InvariantCulture);
            // The custom size string and the numeric size are read from the same key with the same
            // fallback "1". When that read returns text, the string is non-empty, so
            // RenderArticleThumbnailImage takes its custom-size branch.
            this._articleCustomThumbnailImageSize = this.GetSetting("RandomizedArticleListThumbnailSize", "1");
            this._articleThumbnailImageSize = Convert.ToInt32(this.GetSetting("RandomizedArticleListThumbnailSize", "1"), CultureInfo.InvariantCulture);

            // The synopsis setting is read twice, once to test for empty and once to convert. A
            // missing or empty value gives 50.
            if (!string.IsNullOrEmpty(this.GetSetting("RandomizedArticleSynopsisLength")))
            {
                this._articleListSynopsisLength = Convert.ToInt32(this.GetSetting("RandomizedArticleSynopsisLength"), CultureInfo.InvariantCulture);
            }
            else
            {
                this._articleListSynopsisLength = 50;
            }
        }

        /// <summary>
        /// Overrides the ModuleBase flag with _isEmpty. Because that value is computed during
        /// OnLoad, reading it earlier returns false.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
        }

        private void SetArticleListDisplaySettings()
        {
            // The fallback string comes from ArticleListSettingsHelper. If the resulting string is
            // empty, the field keeps its initial empty collection, and DisplayArticle then writes
            // an empty li for each article.
            string settings = GetSetting("RandomizedArticleListDisplaySettings", ArticleListSettingsHelper.GetDefaultArticleListDisplaySettingValue());
            if (!string.IsNullOrEmpty(settings))
            {
                this._articleListDisplaySetting = ArticleListSettingsHelper.GetArticleListDisplaySettings(settings);
            }
        }

        private bool IsDisplayItem(ArticleListDisplaySetting setting)
        {
            bool displayItem = false;
            if (this._articleListDisplaySetting.Count > 0)
            {
                foreach (string key in this._articleListDisplaySetting.Keys)
                {
                    int n = 0;
                    /* Skip any items that are custom properties. */
                    if (int.TryParse(key, out n))
                    {
                        if (n == Convert.ToInt32(setting, CultureInfo.InvariantCulture))
                        {
                            displayItem = true;
                            break;
                        }
                    }
                }
            }

            return displayItem;
        }

        /// <summary>
        /// This method will set the selected article.
        /// </summary>
        private void SetSelectedArticle()
        {
            // A non-numeric "aid" makes Convert.ToInt32 throw FormatException. A missing or empty
            // "aid" leaves the id at 0 and marks the module empty, and OnLoad still goes on to
            // LoadArticleList with that id.
            if (this._selectedArticleId == 0)
            {
                if (!string.IsNullOrEmpty(this.Request.QueryString["aid"]))
                {
                    this._selectedArticleId = Convert.ToInt32(this.Request.QueryString["aid"], CultureInfo.InvariantCulture);
                }
                else
                {
                    this._isEmpty = true;
                }
            }
        }

        /// <summary>
        /// This method will load the articles.
        /// </summary>
        private void LoadArticleList()
        {
            // On an empty result only the label text is set; the literal keeps whatever text it
            // already had.
            this.LoadArticles();

            if (this._articleCollection.Count > 0)
            {
                this.DisplayArticleList();
            }
            else
            {
                this.lblErrorMessage.Text = "No articles were found";
            }
        }

        /// <summary>
        /// This method will display the article list.
        /// </summary>
        private void DisplayArticleList()
        {
            // Rendering goes into an in-memory string rather than the response. writer.ToString()
            // is read inside the inner using block, so the closed ul is captured before either
            // writer is disposed.
            using (StringWriter writer = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(writer))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleList");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // The flag flips after every article, so the second, fourth and later even
                    // items get the extra "alternatingRow" class. The odd items keep the plain
                    // class.
                    bool isAlternatingRow = false;
                    foreach (Article article in this._articleCollection)
                    {
                        this.DisplayArticle(article, isAlternatingRow, htmlWriter);
                        isAlternatingRow = !isAlternatingRow;
                    }

                    htmlWriter.RenderEndTag();
                    this.ltlArticle.Text = writer.ToString();
                }
            }
        }

        /// <summary>
        /// Renders a single article as a list item, using the configured display settings.
        /// </summary>
        /// <param name="article">The article.</param>
        /// <param name="isAlternatingRow">if set to <c>true</c> the row is rendered as an alternating row.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void DisplayArticle(Article article, bool isAlternatingRow, HtmlTextWriter htmlWriter)
        {
            string url = string.Empty;
            string cssClassName = "articleListRow module";

            // External articles get the extra "external" class and a URL from
            // UrlBuilder.GetExternalUrl. Their ExternalUrlId is turned to text and parsed back as
            // an int. Other articles get their URL from PopulateArticleUrl.
            if (article.IsExternal)
            {
                cssClassName = "articleListRow external module";
                int externalUrlId = int.Parse(article.ExternalUrlId.ToString(), CultureInfo.InvariantCulture);
                url = UrlBuilder.GetExternalUrl(externalUrlId, null, ContentType.Article, article.Id);
            }
            else
            {
                url = this.PopulateArticleUrl(article);
            }

            // The two branches differ only in the appended " alternatingRow" class. Both open the
            // li that is closed after the key loop.
            if (isAlternatingRow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassName + " alternatingRow");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            }
            else
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClassName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            }

            // The title is read once per article and passed to the title part.
            string title = this.GetArticleTitle(article);
            // Keys are visited in AllKeys order, so the order in the stored display-settings
            // string decides the order of parts inside each li. A NameValueCollection holds each
            // key once, so one collection cannot render the same part twice.
            foreach (string key in this._articleListDisplaySetting.AllKeys)
            {
                int n = 0;
                // Keys that parse as integers are cast to ArticleListDisplaySetting, and a number
                // that matches no case is silently skipped. Keys that are not integers go to
                // RenderCustomProperty.
                if (int.TryParse(key, out n))
                {
                    switch ((ArticleListDisplaySetting)n)
                    {
                        case ArticleListDisplaySetting.Thumbnail:
                            this.RenderArticleThumbnailImage(htmlWriter, article, url);
                            break;
                        case ArticleListDisplaySetting.Title:
                            this.RenderArticleTitle(htmlWriter, article, url, title);
                            break;
                        case ArticleListDisplaySetting.Author:
                            this.RenderArticleAuthorNames(htmlWriter, article);
                            break;
                        case ArticleListDisplaySetting.Date:
                            RenderArticleDate(htmlWriter, article);
                            break;
                        case ArticleListDisplaySetting.ArticleType:
                            this.RenderArticleType(htmlWriter, article);
                            break;
                        case ArticleListDisplaySetting.Synopsis:
                            this.RenderArticleSynopsis(htmlWriter, article);
                            break;
                        case ArticleListDisplaySetting.Vendor:
                            this.RenderArticleVendor(htmlWriter, article);
                            break;
                        case ArticleListDisplaySetting.Rating:
                            // The rating is requested with no section id, so the service is asked
                            // for the article's overall rating.
                            this.DisplayRating(article.Id, null, htmlWriter);
                            break;
                    }
                }
                else
                {
                    this.RenderCustomProperty(htmlWriter, key, article.Id);
                }
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Display the rating of the article.
        /// </summary>
        /// <param name="articleId"></param>
        /// <param name="sectionId"></param>
        /// <param name="htmlWriter"></param>
        private void DisplayRating(int articleId, int? sectionId, HtmlTextWriter htmlWriter)
        {
            // The service returns an integer rating. ArticleRating.GetArticleRatingHtml turns it
            // into markup, which is written unencoded.
            int rating = this._articleService.GetArticleRating(articleId, sectionId);
            htmlWriter.Write(Articles.ArticleRating.GetArticleRatingHtml(rating));
        }

        /// <summary>
        /// Renders the custom property on HTML.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="customPropertyKey">The key to the custom property that identifies what custom properties will be rendered.</param>
        /// <param name="articleId">The article identifier.</param>
        private void RenderCustomProperty(HtmlTextWriter htmlWriter, string customPropertyKey, int articleId)
        {
            string customPropertyValue = string.Empty;

            ArticleCustomProperty customProp = null;

            /* Get the first valid custom property from the list. */
            foreach (int customPropertyId in ArticleListSettingsHelper.GetCustomPropertyIdList(customPropertyKey))
            {
                customProp = this._articleCustomPropertyCollection.FirstOrDefault(
                    acp => acp.ArticleId == articleId &&
                    acp.CustomPropertyId == customPropertyId);

                if (customProp != null)
                {
                    break;
                }
            }
            string customPropertyName = string.Empty;

            // With no match, the div is still written, with an empty class attribute and no text.
            if (customProp != null)
            {
                DateTime dt;
                // Any value DateTime.TryParse accepts under the current culture is rewritten with
                // the long date pattern "D". Other values are written as stored, and both are
                // HTML-encoded below.
                if (DateTime.TryParse(customProp.CustomPropertyValue, out dt))
                {
                    customPropertyValue = dt.ToString("D", DateTimeFormatInfo.CurrentInfo);
                }
                else
                {
                    customPropertyValue = customProp.CustomPropertyValue;
                }
                CustomProperty customProperty = this._articleService.GetCustomProperty(customProp.CustomPropertyId);
                // The CSS class comes from the property name, title-cased under en-US with spaces
                // removed. For example, "release date" becomes "ReleaseDate".
                customPropertyName = new CultureInfo("en-US", false).TextInfo.ToTitleCase(customProperty.PropertyName).Replace(" ", string.Empty);
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, customPropertyName);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteEncodedText(customPropertyValue);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method will render the support product title.
        /// </summary>
        /// <param name="article">The support product.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="url">The support product URL.</param>
        /// <param name="title">The support product title.</param>
        private void RenderArticleTitle(HtmlTextWriter htmlWriter, Article article, string url, string title)
        {
            // The h4 wraps one link built by WriteLink. The link has the resolved URL and a title
            // attribute stripped to plain text by HtmlHelper.GetPureText. Its text is the possibly
            // truncated title written unencoded, with rel="bookmark" and a target taken from
            // OpenInNewWindow.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListTitle entry-title");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H4);
            WriteLink(htmlWriter, null, this.ResolveUrl(url), HtmlHelper.GetPureText(article.Title), GetArticleDisplayTitle(title), false, "bookmark", article.OpenInNewWindow);
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Gets the type of the article.
        /// </summary>
        /// <param name="articleTypeId">The article type identifier.</param>
        /// <returns>ArticleType object</returns>
        private ArticleType GetArticleType(int articleTypeId)
        {
            // No caching happens here. PopulateArticleUrl and RenderArticleType each call this for
            // every article, so one article can cost two type lookups.
            return this._articleService.GetArticleType(articleTypeId);
        }

        /// <summary>
        /// Renders the synopsis.
        /// </summary>
        private void RenderArticleSynopsis(HtmlTextWriter htmlWriter, Article article)
        {
            string articleSummary = article.Summary;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListSummary entry-summary");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // Truncation applies only when the limit is positive and the summary is longer than
            // it. With a limit of 50, a 120-character summary is cut by HtmlHelper.TruncateHtml
            // and gets "..." appended, while a 40-character summary is written whole.
            if (this._articleListSynopsisLength > 0 && articleSummary.Length > this._articleListSynopsisLength)
            {
                articleSummary = HtmlHelper.TruncateHtml(articleSummary, this._articleListSynopsisLength, "") + "...";
            }
            // The summary is written unencoded, so any HTML it contains is kept in the output.
            htmlWriter.Write(articleSummary);
            htmlWriter.RenderEndTag();
        }

        private void RenderArticleType(HtmlTextWriter htmlWriter, Article article)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListType");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The div is always written. It stays empty when the type lookup returns null, and
            // otherwise holds the HTML-encoded type name.
            ArticleType articleType = this.GetArticleType(article.TypeId);
            if (articleType != null)
            {
                htmlWriter.WriteEncodedText(articleType.ArticleTypeName);
            }
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the author first and last name.
        /// </summary>
        private void RenderArticleAuthorNames(HtmlTextWriter htmlWriter, Article article)
        {
            // Authors are filtered for this article from the class-level author collection, not
            // fetched from a service.
            AuthorInformationCollection authors = GetAuthorInformation(article.Id);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListAuthor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // Each author becomes a span.author wrapping a span.fn that holds FullName, written
            // unencoded.
            for (int i = 0; i < authors.Count; i++)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "author");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(authors[i].Author.FullName);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
                // The separator goes only between names. Three authors give two ", " separators
                // and none after the last, and an empty collection leaves the div empty.
                if ((i + 1) != authors.Count)
                {
                    htmlWriter.Write(", ");
                }
            }
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Gets the author information.
        /// </summary>
        /// <param name="articleId">Content Id</param>
        /// <returns>AuthorInformationCollection</returns>
        private AuthorInformationCollection GetAuthorInformation(int articleId)
        {
            // A linear scan that keeps source order. It returns a new, possibly empty collection
            // and never null.
            AuthorInformationCollection authors = new AuthorInformationCollection();
            foreach (AuthorInformation author in this._authorInformationCollection)
            {
                if (author.ArticleId == articleId)
                {
                    authors.Add(author);
                }
            }
            return authors;
        }

        /// <summary>
        /// Renders the support product thumbnail image.
        /// </summary>
        private void RenderArticleThumbnailImage(HtmlTextWriter htmlWriter, Article article, string url)
        {
            // The outer div is always written. The anchor and img inside it appear only when
            // ThumbnailImageCode is non-empty.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListThumbnail");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (!string.IsNullOrEmpty(article.ThumbnailImageCode))
            {
                string titleValue = HtmlHelper.GetPureText(article.Title);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, titleValue);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.ResolveUrl(url));
                if (article.OpenInNewWindow)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Rel, "bookmark");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                // The image URL is built from the article's own site, which can differ from the
                // current site.
                Site site = ServiceFactory.CreateService<SiteService>().GetSite(article.SiteId);
                string imageUrl = string.Empty;

                /* Check if the custom thumbnail setting is set.
                 * */
                if (!string.IsNullOrEmpty(_articleCustomThumbnailImageSize))
                {
                    // The custom-size path passes the setting string through as given. The
                    // fallback below casts the integer read from the same setting to
                    // ThumbImagesSize.
                    imageUrl = this._mediaService.GetArticleListCustomSizeImage(site, ContentType.Article, article.ThumbnailImageCode, this._articleCustomThumbnailImageSize);
                }
                else
                {
                    imageUrl = this._mediaService.GetContentImage(site, ContentType.Article, article.ThumbnailImageCode, (ThumbImagesSize)this._articleThumbnailImageSize);
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleImage");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, titleValue);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, titleValue);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                // The three end tags close img, then the anchor, then the div. That order must
                // match the three begin tags above.
                htmlWriter.RenderEndTag(); // IMG
                htmlWriter.RenderEndTag(); // A
            }
            htmlWriter.RenderEndTag(); // div
        }

        /// <summary>
        /// Gets the support product URL based on whether or not the support product exists in support pages.
        /// </summary>
        /// <param name="article">The support product assigned to a support page.</param>
        /// <returns></returns>
        private string PopulateArticleUrl(Article article)
        {
            bool isUseModule = false;
            string url = string.Empty;
            ContentToContent content = null;
            // Returns a content-page URL when a content-based link applies, and otherwise the
            // article detail URL with optional module-page and section parameters.
            ArticleType articleType = this.GetArticleType(article.TypeId);

            // Only article types whose ContentBased is true look for a linked content page.
            if (articleType != null && articleType.ContentBased == true)
            {
                // Every linked content record is checked and the loop never breaks. When several
                // links carry the flag, the URL from the last one that produced a URL is kept.
                foreach (ContentToContent contentToContent in this._contentService.GetContentToContentCollection(ContentType.Content, ContentType.Article, article.Id.ToString(CultureInfo.InvariantCulture)))
                {
                    ContentToContentSetting contentToContentSetting = this._contentService.GetContentToContentSetting(contentToContent.Id, "ContentBasedArticle");
                    // The setting is compared with true.ToString(), which is "True". The string
                    // compare is case-sensitive, so a stored "true" does not match.
                    if (contentToContentSetting != null && contentToContentSetting.SettingValue == true.ToString())
                    {
                        // Articles from the current site get a URL scoped to this site. Articles
                        // from other sites get a full URL.
                        if (article.SiteId == this.SiteId)
                        {
                            url = UrlProvider.GenerateNavigateUrlForCurrentSite(ContentType.Content, contentToContent.AssociatedContentId, null, this.SiteId);
                        }
                        else
                        {
                            url = UrlProvider.GenerateFullNavigateUrl(ContentType.Content, contentToContent.AssociatedContentId, null);
                        }

                        // isUseModule turns on only when a URL was actually produced. An empty URL
                        // lets the detail-URL path below run instead.
                        if (!string.IsNullOrEmpty(url))
                        {
                            isUseModule = true;
                        }
                    }
                }
            }

            if (!isUseModule)
            {
                // content starts as a fresh ContentToContent, so content.Id can still be read
                // below when no filter returned exactly one link.
                content = new ContentToContent();
                // contentCount adds up the link counts over the product, category, vendor and
                // article filters of SiteContext.Current.ArticleFilter. content is overwritten by
                // each filter that returns exactly one link, so the last such filter wins. One
                // product link plus two category links give a count of 3, and no section anchor is
                // added.
                int contentCount = 0;

                /* Products */
                if (SiteContext.Current.ArticleFilter.ProductIdList.Count > 0)
                {
                    string productIdList = this._articleService.ListToString(SiteContext.Current.ArticleFilter.ProductIdList);
                    ContentToContentCollection contentToContentCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Content, productIdList, this.SiteId);
                    contentCount += contentToContentCollection.Count;
                    if (contentToContentCollection.Count == 1)
                    {
                        content = contentToContentCollection[0];
                    }
                }

                /* Categories */
                if (SiteContext.Current.ArticleFilter.CategoryIdList.Count > 0)
                {
                    string categoryIdList = this._articleService.ListToString(SiteContext.Current.ArticleFilter.CategoryIdList);
                    ContentToContentCollection contentToContentCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Category, categoryIdList, this.SiteId);
                    contentCount += contentToContentCollection.Count;
                    if (contentToContentCollection.Count == 1)
                    {
                        content = contentToContentCollection[0];
                    }
                }

                /* Vendors */
                if (SiteContext.Current.ArticleFilter.VendorIdList.Count > 0)
                {
                    string vendorIdList = this._articleService.ListToString(SiteContext.Current.ArticleFilter.VendorIdList);
                    ContentToContentCollection contentToContentCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Vendor, vendorIdList, this.SiteId);
                    contentCount += contentToContentCollection.Count;
                    if (contentToContentCollection.Count == 1)
                    {
                        content = contentToContentCollection[0];
                    }
                }

                /* Articles */
                if (SiteContext.Current.ArticleFilter.ArticleIdList.Count > 0)
                {
                    string associatedArticleIdList = this._articleService.ListToString(SiteContext.Current.ArticleFilter.ArticleIdList);
                    ContentToContentCollection contentToContentCollection = this._contentService.GetContentToContentCollection(ContentType.Article, article.Id, ContentType.Article, associatedArticleIdList, this.SiteId);
                    contentCount += contentToContentCollection.Count;
                    if (contentToContentCollection.Count == 1)
                    {
                        content = contentToContentCollection[0];
                    }
                }

                /* Generate the products URL path parameters. */
                StringDictionary coll = new StringDictionary();
                // The value is -1 when the module page query parameter is missing or non-numeric.
                int modulePageId = this.GetModulePageId();

                if (article.ArticleTemplateId.HasValue)
                {
                    ArticleTypeTemplate articleTypeTemplate = this._articleService.GetArticleTypeTemplate(article.TypeId, article.ArticleTemplateId.Value);
                    if (articleTypeTemplate != null)
                    {
                        // The module page parameter is carried over only when the article has a
                        // template, the template names a page, that page is the current page, and
                        // the page number is positive.
                        if (articleTypeTemplate.PageId.HasValue && modulePageId > 0)
                        {
                            if (this.PageId == articleTypeTemplate.PageId.Value)
                            {
                                coll.Add(this.GetModulePageParameterName(), modulePageId.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }

                // The section setting is read for content.Id even when content is still the fresh
                // placeholder object.
                string sectionId = this._contentService.GetContentToContentSetting<string>(content.Id, "ArticleSectionId");
                // A section anchor is used only when exactly one link was found across all filters
                // and a section id is set. Then "adpi" carries the section's page number and
                // "#section" plus the id is appended, so section 7 gives a URL ending in
                // "#section7".
                if (contentCount == 1 && !string.IsNullOrEmpty(sectionId))
                {
                    ArticleSection articleSection = this._articleService.GetArticleSection(Convert.ToInt32(sectionId, CultureInfo.InvariantCulture));

                    coll.Add("adpi", articleSection.PageNumber.ToString(CultureInfo.InvariantCulture));

                    url = UrlBuilder.GetArticleDetailUrl(article, coll, this.SiteId) + "#section" + sectionId;
                }
                else
                {
                    url = UrlBuilder.GetArticleDetailUrl(article, coll, this.SiteId);
                }
            }

            return url;
        }

        private string GetModulePageParameterName()
        {
            // Each module instance gets its own query parameter, so two lists on one page keep
            // separate page numbers. Instance 42 uses "alpi_42".
            return "alpi_" + this.ModuleInstanceId.ToString();
        }

        /// <summary>
        /// Gets the module page identifier from the query string, or -1 when it is not a number.
        /// </summary>
        /// <returns>The module page identifier.</returns>
        private int GetModulePageId()
        {
            string modulePageIdValue = this.Request.QueryString[this.GetModulePageParameterName()];
            int modulePageId = 0;
            // int.TryParse fails on null, so a missing parameter also gives -1. Zero and negative
            // numbers pass through unchanged, and the caller only uses values above 0.
            if (!int.TryParse(modulePageIdValue, out modulePageId))
            {
                modulePageId = -1;
            }
            return modulePageId;
        }

        /// <summary>
        /// This method used to display the support product vendor.
        /// </summary>
        /// <param name="article">The support product</param>
        private void RenderArticleVendor(HtmlTextWriter htmlWriter, Article article)
        {
            // Vendor links for this article are fetched for the current site.
            ContentToContentInformationCollection contentToContentInformationCollection = this._contentService.GetContentToContentInformationCollection(ContentType.Vendor, ContentType.Article, article.Id.ToString(CultureInfo.InvariantCulture), this.SiteId);
            string vendorName = string.Empty;

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleListVendor vendor");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fn");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // Items with a null Vendor are skipped, and the names are joined with ", " without a
            // leading separator. Vendors "V1" and "V2" give "V1, V2". The joined text is encoded
            // once, and both nested divs are written even when there are no vendors.
            foreach (ContentToContentInformation item in contentToContentInformationCollection)
            {
                if (item.Vendor != null)
                {
                    if (string.IsNullOrEmpty(vendorName))
                    {
                        vendorName = item.Vendor.Name;
                    }
                    else
                    {
                        vendorName = vendorName + ", " + item.Vendor.Name;
                    }
                }
            }
            htmlWriter.WriteEncodedText(vendorName);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// This method will load the articles.
        /// </summary>
        private void LoadArticles()
        {
            // The selected id, the article type twice, the max then min random bounds, the current
            // site id twice and the count go to the service in that order. An empty result marks
            // the module empty, and LoadArticleList then shows the error label.
            this._articleCollection = this._articleService.GetRandomizedRealtedArticleCollection(this._selectedArticleId, ContentType.Article, ContentType.Article, this._maxRandomNumber, this._minRandomNumber, SiteContext.Current.Site.Id, SiteContext.Current.Site.Id, this._numberOfArticles);
            if (this._articleCollection.Count == 0)
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// This method will load the articles.
        /// </summary>
        private void LoadArticlesByProductAndArticleType()
        {
            int articleTypeId = 0;
            int productId = 0;

            if (!string.IsNullOrEmpty(this.Request.QueryString["atid"]))
            {
                articleTypeId = int.Parse(this.Request.QueryString["atid"], CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(this.Request.QueryString["pid"]))
            {
                productId = int.Parse(this.Request.QueryString["pid"], CultureInfo.InvariantCulture);
            }

            IEnumerable<ListArticleInformation> listArticleInformation = from article in this._articleService.GetArticles(articleTypeId, Convert.ToInt32(ContentType.Content, CultureInfo.InvariantCulture), productId)
                                                                         select new ListArticleInformation
                                                                         {
                                                                             Article = article,
                                                                             GroupName = null
                                                                         };

            this._articleInformationCollection.AddRange(listArticleInformation);
            if (this._articleInformationCollection.Count == 0)
            {
                this._isEmpty = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the article title.
        /// </summary>
        /// <param name="article">The article.</param>
        /// <returns>title</returns>
        private string GetArticleTitle(Article article)
        {
            string title = string.Empty;
            // Returns the article's Title unchanged; DisplayArticle passes it on to the title
            // part.
            title = article.Title;
            return title;
        }

        /// <summary>
        /// Gets the display title for the article title.
        /// </summary>
        /// <param name="title">The title.</param>
        private string GetArticleDisplayTitle(string title)
        {
            // The setting is read on each call, which means once per rendered title. A missing,
            // empty or non-numeric value leaves truncateLengthInt at 0, because TryParse sets its
            // out value to 0 on failure, and no truncation happens.
            string truncateLength = this.GetSetting("ArticleListArticleTitleTruncateLength", string.Empty);
            int truncateLengthInt = 0;
            int.TryParse(truncateLength, out truncateLengthInt);

            // With a limit of 20, a 35-character title is cut by HtmlHelper.TruncateHtml and gets
            // "..." appended. A title of 20 characters or fewer is returned as is.
            if (truncateLengthInt > 0 && title.Length > truncateLengthInt)
            {
                title = HtmlHelper.TruncateHtml(title, truncateLengthInt, "");
                title += "...";
            }
            return title;
        }
    }
}
