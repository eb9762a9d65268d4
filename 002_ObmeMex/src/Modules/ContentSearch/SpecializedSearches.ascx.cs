/*
 * Renders a list of links to selected categories, preceded by an optional description paragraph,
 * into a single literal. OnLoad sets the title, then writes the description and the link list into
 * a shared StringBuilder in that order, so the paragraph comes before the list. Each link comes
 * from a "SpecializedSearchCategories" entry of the form id:display name. A link is written only
 * for an enabled category that has a fixed URL.
 */
namespace ObmeMex.Modules.ContentSearch
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web.UI;

    public class SpecializedSearches : ModuleBase
    {
        #region Private_Fields
        private const char Delimiter = ',';
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        /// <summary>
        /// Shared buffer that both render methods append to; OnLoad copies it into the literal
        /// after both have run.
        /// </summary>
        private StringBuilder specializedSearchContent = new StringBuilder();
        #endregion

        #region Controls
        protected Literal ltlSpecializedSearches;
        #endregion

        #region Control Event Handling
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetTitle();
            RenderSpecializedSearchDescription();
            RenderSpecializedSearches();
            ltlSpecializedSearches.Text = this.specializedSearchContent.ToString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Renders the specialized searches.
        /// </summary>
        private void RenderSpecializedSearches()
        {
            // The ul is written even when the setting is empty, which gives an empty list.
            using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "specialized_search");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    string specializedSearchCategorySettings = GetSetting("SpecializedSearchCategories");
                    if (!string.IsNullOrEmpty(specializedSearchCategorySettings))
                    {
                        // The setting holds comma-separated "id:name" pairs, so
                        // "12:Pumps,40:Valves" yields two items labelled Pumps and Valves. Only
                        // the text between the first and second colon is used as the name, so
                        // "5:A:B" is labelled "A".
                        var csSettings = specializedSearchCategorySettings.Split(Delimiter);
                        foreach (var csSetting in csSettings)
                        {
                            // Entries with no colon, and entries whose id is not numeric, are
                            // skipped.
                            var t = csSetting.Split(':');
                            int categoryId = 0;
                            if (t.Length > 1 && int.TryParse(t[0], out categoryId))
                            {
                                Category category = _categoryService.GetById(categoryId);
                                this.RenderCategoryItem(t[1], category, htmlWriter);
                            }
                        }
                    }

                    htmlWriter.RenderEndTag();
                    specializedSearchContent.Append(txtWriter.ToString());
                }
            }
        }

        /// <summary>
        /// Renders specialized search module description
        /// </summary>
        private void RenderSpecializedSearchDescription()
        {
            string specializedSearchCategorySettings = GetSetting("SpecializedSearchCategoryModuleDescription");
            if (!string.IsNullOrEmpty(specializedSearchCategorySettings))
            {
                using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
                        // Write does not encode, so markup in the setting is rendered as markup
                        // inside the paragraph.
                        htmlWriter.Write(specializedSearchCategorySettings);
                        htmlWriter.RenderEndTag();
                        specializedSearchContent.Append(txtWriter.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The get specialized search categories.
        /// </summary>
        /// <param name="specializedSearchCategorySettings">
        /// The specialized search category settings.
        /// </param>
        /// <returns>
        /// Returns category collection.
        /// </returns>
        public CategoryCollection GetSpecializedSearchCategories(string specializedSearchCategorySettings)
        {
            // Unlike the rendering setting, this expects plain ids with no names, such as "12,40".
            // Entries that are not integers are skipped, and each parsed id's GetById result is
            // added.
            CategoryCollection specializedSearchCategories = new CategoryCollection();
            if (!string.IsNullOrEmpty(specializedSearchCategorySettings))
            {
                var categories = specializedSearchCategorySettings.Split(Delimiter);
                foreach (var categoryIdString in categories)
                {
                    int categoryId = 0;
                    if (int.TryParse(categoryIdString, out categoryId))
                    {
                        Category category = _categoryService.GetById(categoryId);
                        specializedSearchCategories.Add(category);
                    }
                }
            }

            return specializedSearchCategories;
        }

        /// <summary>
        /// Renders the category item.
        /// </summary>
        /// <param name="displayName">The category display name.</param>
        /// <param name="category">The category.</param>
        /// <param name="htmlWriter">The HTML writer.</param>
        private void RenderCategoryItem(string displayName, Category category, HtmlTextWriter htmlWriter)
        {
            // Missing or disabled categories, and categories without a non-empty fixed URL,
            // produce no li at all.
            if (category != null && category.Enabled)
            {
                FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, category.Id);
                if (fixedUrl != null && !string.IsNullOrEmpty(fixedUrl.Url))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    // These attributes are added after the li is opened, so they attach to the
                    // anchor, which is the next tag begun.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, fixedUrl.Url);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, displayName);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    // The link text is HTML-encoded here; the href comes from the fixed URL and
                    // the title from the same display name.
                    htmlWriter.WriteEncodedText(displayName);
                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Sets the control title.
        /// </summary>
        private void SetTitle()
        {
            // The title is fixed and does not depend on the settings.
            Title = "Specialized Search";
        }
        #endregion
    }
}
