namespace ObmeMex.Modules.Articles
{
    using System;
    using System.Collections.Generic;

    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Settings;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Utilities;
    using VerticalPlatform.Core.Web;
    using VerticalPlatform.Core.Web.UI;
    using VerticalPlatform.Core.Web.UI.Articles;
    using VerticalPlatform.UI.Forms.Core;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using System.Collections.Specialized;
    using System.Globalization;

    /// <summary>
    /// Renders related-content icon lists as HTML strings, either from live per-type article counts
    /// or from precomputed product article information.
    /// </summary>
    public static class RelatedArticleTypeList
    {
        /// <summary>
        /// Gets the related content type list.
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        /// <param name="showRelatedContentLabel">
        /// The show related content label.
        /// </param>
        /// <param name="redirectToProductDetailPage">
        /// The redirect to product detail page.
        /// </param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        public static string GetRelatedContentTypeList(Product product, bool showRelatedContentLabel, bool redirectToProductDetailPage, Category category)
        {
            // Services and writer are created per call; the returned string is the only output,
            // and an empty string means the product has no related article types.
            var articleService = ServiceFactory.CreateService<ArticleService>();
            var contentService = ServiceFactory.CreateService<ContentService>();
            // Each entry pairs an article type with how many articles of that type relate to the
            // product. The list is rendered in the order the service returns it.
            var articleCounts = articleService.GetRelatedArticleTypes(product.Id);
            var stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            var htmlWriter = new HtmlTextWriter(stringWriter);

            // No heading and no empty ul are written when there are no related types, so callers
            // can test for an empty result.
            if (articleCounts.Count > 0)
            {
                if (showRelatedContentLabel)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                    htmlWriter.WriteEncodedText("Related Content");
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "relatedIconGroup");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (var entry in articleCounts)
                {
                    PopulateRelatedContentTypeList(htmlWriter, category, product, entry, redirectToProductDetailPage, articleService, contentService);
                }

                htmlWriter.RenderEndTag();
            }

            return stringWriter.ToString();
        }
        /// <summary>
        ///     Puts together a related content icon link.
        ///     Related content icon link contains a link, icon and related
        ///     article total (when more than one)
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="product"></param>
        /// <param name="entry"></param>
        /// <param name="redirectToProductDetailPage"></param>
        /// <param name="articleService"></param>
        /// <param name="contentService"></param>
        public static void PopulateRelatedContentTypeList(HtmlTextWriter writer, Category category, Product product, KeyValuePair<ArticleType, int> entry, bool redirectToProductDetailPage, ArticleService articleService, ContentService contentService)
        {
            // open up li tag
            writer.RenderBeginTag(HtmlTextWriterTag.Li);

            // attach url to open link
            if (redirectToProductDetailPage)
            {
                // With redirection on, every type links to the product detail page pre-filtered by
                // this article type, whatever its count; the remaining arguments are passed as
                // zero, empty or false.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetProductDetailPageUrl(category, product.Id, entry.Key.Id, 0, string.Empty, 0, false, 0, ""));
            }
            else
            {
                // attach the article list url when there's more than one related content
                if (entry.Value > 1)
                {
                    StringDictionary queryParameters = new StringDictionary();
                    queryParameters.Add("pid", product.Id.ToString(CultureInfo.InvariantCulture));
                    queryParameters.Add("atid", entry.Key.Id.ToString(CultureInfo.InvariantCulture));
                    queryParameters.Add("rm", Convert.ToInt32(ArticleListRetrievalMode.ByArticleType, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));

                    writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetArticleListUrl(queryParameters));
                }
                else if (entry.Value == 1)
                {
                    // Only a count of exactly one looks up the article itself, so the icon can
                    // link straight to it instead of to a one-item list. A count of zero or less
                    // adds no href, leaving an anchor with no link.
                    var articles = articleService.GetArticles(entry.Key.Id, Convert.ToInt32(ContentType.Url, CultureInfo.InvariantCulture), product.Id);

                    // If the lookup returns nothing despite the count of one, no href is written
                    // and the anchor renders without a link.
                    if (articles.Count > 0)
                    {
                        int articleId = articles[0].Id;
                        string url = string.Empty;

                        var articleType = articleService.GetArticleType(articles[0].TypeId);

                        // Content-based types link to the associated URL content instead of the
                        // article page. A null type takes the article-page branch.
                        if (articleType != null && articleType.ContentBased)
                        {
                            // Every association is checked and each one flagged with the setting
                            // "True" overwrites the URL, so the last matching one wins. If none
                            // match, url stays empty and an empty href is written.
                            foreach (var c2c in contentService.GetContentToContentCollection(ContentType.Url, ContentType.Article, articles[0].Id.ToString(CultureInfo.InvariantCulture)))
                            {
                                var setting = contentService.GetContentToContentSetting(c2c.Id, "ContentBasedArticle");
                                if (setting != null && setting.SettingValue == "True")
                                {
                                    url = UrlProvider.GenerateNavigateUrlForCurrentSite(ContentType.Url, c2c.AssociatedContentId, null);
                                }
                            }
                        }
                        else
                        {
                            // The article link is generated for the current site, so
                            // SiteContext.Current must be set when this runs.
                            url = UrlProvider.GenerateNavigateUrl(ContentType.Article, articleId, SiteContext.Current.Site.Id);
                        }

                        writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
                    }
                }
            }

            // set icon
            string title = "Related " + entry.Key.ArticleTypeName;
            // The type name with its spaces removed becomes a CSS class, so a type called "Product
            // Sheet" gets the class "ProductSheet". Other characters are kept as they are.
            string className = entry.Key.ArticleTypeName.Replace(" ", string.Empty);
            // HtmlTextWriter attributes added before RenderBeginTag attach to the next opened tag,
            // so href, class and title must all be added before the anchor is opened.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon compact " + className);
            writer.AddAttribute(HtmlTextWriterAttribute.Title, title);

            // open icon tag
            writer.RenderBeginTag(HtmlTextWriterTag.A);

            // close icon tag
            writer.WriteEncodedText(title);
            writer.RenderEndTag();

            // set and close count when number of article of the same type
            // is more than one
            if (entry.Value > 1)
            {
                // The count badge is a sibling of the anchor inside the same li, so it shows
                // beside the icon rather than inside the link.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "relatedCount");

                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // With a count of 4 the badge reads "x4".
                writer.WriteEncodedText("x" + entry.Value);
                writer.RenderEndTag();
            }

            // close li
            writer.RenderEndTag();
        }

        /// <summary>
        ///     Puts together a related content icon link.
        ///     Related content icon link contains a link, icon and related
        ///     article total (when more than one)
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        /// <param name="category">
        /// The category.
        /// </param>
        /// <param name="productArticles">
        /// The product Articles.
        /// </param>
        /// <returns></returns>
        public static string GetRelatedContentHtml(Product product, Category category, ProductArticleInformationCollection productArticles)
        {
            // Unlike the count-based variant, this one formats with the invariant culture and
            // disposes its writers after reading the result.
            TextWriter txtWriter = new StringWriter(CultureInfo.InvariantCulture);
            var htmlWriter = new HtmlTextWriter(txtWriter);
            string retVal;

            if (productArticles.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "relatedIconGroup");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (var productArticle in productArticles)
                {
                    PopulateRelatedContentHtml(htmlWriter, category, product, productArticle); 
                }

                htmlWriter.RenderEndTag();
            }

            retVal = txtWriter.ToString();
            htmlWriter.Dispose();
            txtWriter.Dispose();

            return retVal;
        }

        /// <summary>
        ///     Puts together a related content icon link.
        ///     Related content icon link contains a link, icon and related
        ///     article total (when more than one)
        /// </summary>
        /// <param name="htmlWriter"></param>
        /// <param name="category"></param>
        /// <param name="product"></param>
        /// <param name="productArticle"></param>
        private static void PopulateRelatedContentHtml(HtmlTextWriter htmlWriter, Category category, Product product, ProductArticleInformation productArticle)
        {
            // open up li tag
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            // attach url to open link
            var url = UrlBuilder.GetProductDetailPageUrl(category, product.Id, productArticle.ArticleTypeId, 0, string.Empty, 0, false, 0, "");

            // This variant always links to the product detail page filtered by type, regardless of
            // the article count.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, url);

            // set icon
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "icon compact " + productArticle.ArticleTypeName.Replace(" ", string.Empty));
            string title = "Related " + productArticle.ArticleTypeName;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);

            // open icon tag
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

            // close icon tag
            htmlWriter.WriteEncodedText(title);
            htmlWriter.RenderEndTag();

            // set and close count when number of article of the same type
            // is more than one
            if (productArticle.ArticleCount > 1)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "relatedCount");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // Unlike the other variant, the count is written without encoding; with a count of
                // 3 the badge reads "x3".
                htmlWriter.Write("x" + productArticle.ArticleCount);
                htmlWriter.RenderEndTag();
            }

            // close li
            htmlWriter.RenderEndTag();
        }
    }
}
