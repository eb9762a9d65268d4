/*
 * Picks one article that matches the current category and search keyword, and renders chosen
 * template sections of it into contextualArticleModule. All the work runs in OnInit in a fixed
 * order. SetSettings must run first, because SetArticleDetails searches with _articleTemplateId
 * and _showUnpublishedArticles. DisplayArticle in turn needs the _articleId that search produces.
 * IsEmpty is true only when hide-when-empty is on and no resource rendered any content.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;
using VerticalPlatform.Core.Web.UI.Articles.Parameters;
using MelraDex.Web;
using MelraDex.Web.UI;
using VPArticle = VerticalPlatform.Core.Web.Dto.Articles.Article;

namespace ObmeMex.Modules.Articles
{
    public class ContextualArticle : ModuleBase
    {
        /// <summary>
        /// Stays null when the setting is empty, and DisplayArticle then renders nothing.
        /// </summary>
        private string[] _templateSectionsToDisplay;
        private bool _showUnpublishedArticles;
        private int _articleTemplateId;
        private bool _hideWhenEmpty;
        private int _sectionContentCounter;
        /// <summary>
        /// -1 means no article was found, and DisplayArticle then renders nothing.
        /// </summary>
        private int _articleId = -1;
        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private bool _isEmpty = true;
        private VerticalPlatform.Core.Data.Entities.Article _article;

        protected HtmlGenericControl contextualArticleModule;

        /// <summary>
        /// Gets an indicator whether the control rendered no content.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #region Events

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Order matters: settings, then the search that uses them, then rendering of the
            // article found.
            SetSettings();

            SetArticleDetails();

            DisplayArticle();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UpdateDependentModules();
        }

        #endregion

        /// <summary>
        /// Set the article details attribute of the module based on the querystring. Searching criteria consists of category, template and keywords.
        /// </summary>
        private void SetArticleDetails()
        {
            // "csoids" wins over "soids" as the keyword, and "catid" must parse. For example,
            // ?catid=5&soids=abc calls GetArticles(5, template id, "abc", show-unpublished flag)
            // and takes the first result's Id.
            if (!string.IsNullOrEmpty(Request.QueryString["csoids"]) || 
                !string.IsNullOrEmpty(Request.QueryString["soids"]))
            {
                if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
                {
                    int parsedCategoryId;

                    string keyword = !string.IsNullOrEmpty(Request.QueryString["csoids"])
                        ? Request.QueryString["csoids"]
                        : Request.QueryString["soids"];

                    if (int.TryParse(Request.QueryString["catid"], out parsedCategoryId))
                    {
                        ArticleCollection results = _articleService.GetArticles(parsedCategoryId, _articleTemplateId, keyword, _showUnpublishedArticles);

                        if (results.Count > 0)
                        {
                            _articleId = results.First().Id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the control settings.
        /// </summary>
        private void SetSettings()
        {
            // int.Parse throws if the stored setting is not numeric. The default is "-1".
            _articleTemplateId = int.Parse(GetSetting("ArticleTemplateId", "-1"), CultureInfo.InvariantCulture);
            string selectedTemplateSections = GetSetting("ArticleDetailAssociatedSections", string.Empty);

            if (!string.IsNullOrEmpty(selectedTemplateSections))
            {
                // The ids are kept as text. RenderArticleSection parses them and skips any that
                // are not numeric.
                _templateSectionsToDisplay = selectedTemplateSections.Split(',');
            }

            // The field starts as false, so passing it as the default means the setting defaults
            // to false.
            _showUnpublishedArticles = GetBooleanSetting("ArticleDetailShowUnpublishedArticles", _showUnpublishedArticles);

            _hideWhenEmpty = GetBooleanSetting("ArticleDetailHideWhenEmpty", false);
        }

        /// <summary>
        /// Method for displaying an article.
        /// </summary>
        private void DisplayArticle()
        {
            // Controls are cleared first, so only this run's output remains.
            contextualArticleModule.Controls.Clear();
            if (_articleId != -1 && _templateSectionsToDisplay != null)
            {
                // The article is fetched for the current user's location and kept in _article,
                // because RenderSection reads its SiteId.
                VerticalPlatform.Core.Data.Entities.Article currentArticle = _articleService.GetArticle(_articleId, SiteContext.Current.CurrentUser.Location);
                _article = currentArticle;

                if (currentArticle != null)
                {
                    // An unpublished article is shown only when the matching setting allows it.
                    if (currentArticle.Enabled || _showUnpublishedArticles)
                    {
                        VPArticle article = _articleService.GetArticleConfigurationEntity(_articleId);

                        RenderArticleSection(article);

                        if (_sectionContentCounter > 0)
                        {
                            _isEmpty = false;
                        }
                    }
                }
            }

            // With hide-when-empty off, the module never reports empty, even if nothing rendered.
            if (!_hideWhenEmpty)
            {
                _isEmpty = false;
            }
        }

        /// <summary>
        /// Renders the sections of an article.
        /// </summary>
        /// <param name="articleInfo">The article information.</param>
        private void RenderArticleSection(VPArticle articleInfo)
        {
            // Sections render in the setting's order, not the article's. Ids with no matching
            // section are skipped, and for each id only the first matching section is used.
            foreach (string selectedSection in _templateSectionsToDisplay)
            {
                int selectedSectionId;

                if (int.TryParse(selectedSection, out selectedSectionId))
                {
                    VerticalPlatform.Core.Web.Dto.Articles.Section articleSection = articleInfo.Sections.FirstOrDefault(s => s.TemplateSectionId == selectedSectionId);

                    if (articleSection != null)
                    {
                        RenderSection(articleSection);
                    }
                }
            }
        }

        /// <summary>
        /// Renders the section.
        /// </summary>
        /// <param name="section">The Section Entity.</param>
        private void RenderSection(VerticalPlatform.Core.Web.Dto.Articles.Section section)
        {
            // The header and footer are added for every matched section. Only non-empty resources
            // raise _sectionContentCounter, so a section that renders just a header and footer
            // still counts as empty.
            contextualArticleModule.Controls.Add(new LiteralControl(RenderingEngine.GetRenderedSectionHeader(_articleId, section, SiteId, false, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title)));

            foreach (VerticalPlatform.Core.Web.Dto.Articles.Resource resource in section.Resources)
            {
                RenderingParameters parameters = null;
                // Only RelatedCategory resources get rendering parameters, carrying this module's
                // site id; all other resources get null.
                if (resource.ResourceType == ResourceType.RelatedCategory)
                {
                    parameters = new RelatedCategoryRenderingParameters { CurrentSiteId = SiteId };
                }

                // Resources render with the article's own SiteId, while the section header uses
                // this module's SiteId.
                string renderedResource = RenderingEngine.GetRenderedResource(_articleId, resource, _article.SiteId, false, false, parameters, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);

                if (!string.IsNullOrEmpty(renderedResource))
                {
                    contextualArticleModule.Controls.Add(new LiteralControl(renderedResource));
                    _sectionContentCounter++;
                }
            }

            contextualArticleModule.Controls.Add(new LiteralControl(RenderingEngine.GetRenderedSectionFooter(section, false)));
        }
    }
}
