/*
 * Lists, as links, the articles linked to one content item given by ContentType and ContentId. It
 * looks up ArticleDetail links associated with that item and keeps the enabled links whose
 * articles are localized for the current user's location. DisplayArticle then filters by
 * ArticlesTypes, picks a URL and writes a list item. The list reaches the placeholder only if at
 * least one item was written; otherwise the title div is hidden. Nothing runs unless ContentId is
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Settings;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    using Article = VerticalPlatform.Core.Data.Entities.Article;

    public partial class ContentArticleList : ModuleBase
    {
        #region Services

        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private readonly ContentService _contentService = ServiceFactory.CreateService<ContentService>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Article type ids to include, where an empty list means all types. The property has only
        /// a getter, so changes go through the returned list.
        /// </summary>
        private List<int> _articleTypes = new List<int>();

        #endregion

        #region Properties

        internal ContentType ContentType { get; set; }
        internal int ContentId { get; set; }
        internal List<int> ArticlesTypes
        {
            get { return _articleTypes; }
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (ContentId > 0)
            {
                DisplayArticleList();
            }
        }

        #region Private Functions

        private void DisplayArticleList()
        {
            // Each returned link's ContentId is an article id, limited to links associated with
            // this content item on the current site.
            var articleContentLinks = _contentService.GetContentToContentByContentTypesAssociatedContentId(ContentType.ArticleDetail, ContentType, ContentId, SiteId);
            bool isArticleDisplayed = false;
            if (articleContentLinks.Count > 0)
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture);
                var writer = new HtmlTextWriter(stringWriter);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "articles");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (var link in articleContentLinks)
                {
                    if (link.Enabled)
                    {
                        var article = _articleService.GetArticle(link.ContentId);
                        if (_articleService.IsLocalizedArticle(article, SiteContext.Current.CurrentUser.Location))
                        {
                            // DisplayArticle is called before the OR so that it runs for every
                            // article; putting the call inside "isArticleDisplayed || ..." would
                            // skip writing every article after the first one shown.
                            var result = DisplayArticle(writer, link, article);
                            isArticleDisplayed = isArticleDisplayed || result;
                        }
                    }
                }
                writer.RenderEndTag();

                // When no item was written, the ul is discarded.
                if (isArticleDisplayed)
                {
                    phArticleList.Controls.Add(new LiteralControl(stringWriter.ToString()));
                }

                writer.Dispose();
                stringWriter.Dispose();
            }

            // This also hides the title when there were no links at all.
            if (!isArticleDisplayed)
            {
                divTitle.Visible = false;
            }
        }

        private bool DisplayArticle(HtmlTextWriter htmlWriter, ContentToContent contentToContent, Article article)
        {
            bool articleDisplayed = false;
            // An empty ArticlesTypes list lets every type through; otherwise the article's TypeId
            // must be in it.
            if (ArticlesTypes.Count == 0 ||
               ArticlesTypes.Count > 0 && ArticlesTypes.Contains(article.TypeId))
            {

                var articleUrlPrameters = new StringDictionary();
                // asid is added only when the link has an ArticleSectionId setting. ctid (the
                // content type number) and cid (ContentId) are always added.
                var articleSectionId = _contentService.GetContentToContentSetting<string>(contentToContent.Id, "ArticleSectionId");
                if (!string.IsNullOrEmpty(articleSectionId))
                {
                    articleUrlPrameters.Add("asid", articleSectionId);
                }
                articleUrlPrameters.Add("ctid", ((int)ContentType).ToString(CultureInfo.InvariantCulture));
                articleUrlPrameters.Add("cid", ContentId.ToString(CultureInfo.InvariantCulture));

                if (article != null && article.Enabled)
                {
                    string navigateUrl = string.Empty;

                    var articleType = _articleService.GetArticleType(article.TypeId);
                    if (articleType != null && articleType.ContentBased)
                    {
                        // For content-based types, the loop does not stop at a match, so the last
                        // link whose ContentBasedArticle setting is "True" sets the URL to its
                        // AssociatedContentId. If no link matches, the href stays empty.
                        var contentArticles = _contentService.GetContentToContentCollection(ContentType.Article, ContentType.ArticleDetail, article.Id.ToString(CultureInfo.InvariantCulture));
                        foreach (var ctoc in contentArticles)
                        {
                            var ContentBasedArticleSetting = _contentService.GetContentToContentSetting(ctoc.Id, "ContentBasedArticle");
                            if (ContentBasedArticleSetting != null && ContentBasedArticleSetting.SettingValue == "True")
                            {
                                navigateUrl = UrlProvider.GenerateNavigateUrlForCurrentSite(ContentType.Article, ctoc.AssociatedContentId);
                            }
                        }
                    }
                    else
                    {
                        navigateUrl = UrlBuilder.GetArticleDetailUrl(article, articleUrlPrameters, SiteId);
                    }

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ("articleElement"));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "articleLink");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigateUrl);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(article.Title);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                    // True only when an li was written; a filtered-out or disabled article returns
                    // false.
                    articleDisplayed = true;
                }
            }
            return articleDisplayed;
        }
        #endregion Private Functions
    }
}
