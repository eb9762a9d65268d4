/*
 * Renders a list of related categories, each linking to its page with a medium thumbnail and a
 * title, optionally followed by the category's own children and a view-more link. OnLoad resolves
 * the category from catid, loads the module settings, and builds the markup only when a maximum
 * count is set or manual category ids are given. The list comes from the manual ids when present;
 * otherwise it comes from the category's children, picked at random or not. The outcome of that
 * step decides IsEmpty. RenderCategorySection calls itself for each top-level item to draw the
 * nested child list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.CategoryModules
{
    public partial class RelatedCategories : ModuleBase
    {
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private Category _category;
        private bool _isEmpty;
        private int _maxCategoriesToDisplay;
        private int _maxChildCategoriesToDisplay;
        private bool _displayChildCategories;
        private CategoryCollection _relatedCategories;
        /// <summary>
        /// Raw setting text handed to the service as is. When it is set, it takes precedence over
        /// the category's children.
        /// </summary>
        private string _manualCategoryIds;
        private string _viewMoreLinkText;
        private string _viewMoreLink;
        private bool _openInNewWindow;
        private bool _enableRandomization;

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            PopulateEntitiesFromQueryString();
            LoadModuleSettings();

            // Manual ids alone are enough to render, even with a maximum of zero or no valid
            // category.
            if (_maxCategoriesToDisplay > 0 || !String.IsNullOrEmpty(_manualCategoryIds))
            {
                RenderCategoryDetail();
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Reads the url query string, extracts the category and populates
        /// the corresponding object for the module to use.
        /// </summary>
        private void PopulateEntitiesFromQueryString()
        {
            int categoryId;
            if (!Int32.TryParse(Request.QueryString["catid"], out categoryId))
            {
                // An invalid catid only marks the module empty; rendering can still go ahead when
                // manual ids are configured.
                _isEmpty = true;
                return;
            }

            _category = _categoryService.GetById(categoryId);

            if (_category == null || !_category.Enabled)
            {
                _isEmpty = true;
            }
        }

        // Loads the Setting Values for the module
        private void LoadModuleSettings()
        {
            // Both counts default to 5. TryParse writes 0 into the field when a setting is not a
            // number, so a bad value behaves like a maximum of zero.
            Int32.TryParse(GetSetting("RelatedCategoryMaxCount", "5"), out _maxCategoriesToDisplay);
            Int32.TryParse(GetSetting("RelatedChildCategoryMaxCount", "5"), out _maxChildCategoriesToDisplay);
            _displayChildCategories = GetBooleanSetting("DisplayChildCategories", false);
            _manualCategoryIds = GetSetting("RelatedCategoryManualCategories", String.Empty);
            _enableRandomization = GetBooleanSetting("RelatedCategoryEnableRandomization", false);
            _viewMoreLink = GetSetting("RelatedCategoryViewMoreLink", String.Empty);
            _viewMoreLinkText = GetSetting("RelatedCategoryViewMoreLinkText", String.Empty);
            _openInNewWindow = GetBooleanSetting("RelatedCategoryOpenInNewWindow", false);

        }

        //Renders the Category elements
        private void RenderCategoryDetail()
        {
            // Manual ids are fetched as they stand, without the maximum count being applied here.
            if (!String.IsNullOrEmpty(_manualCategoryIds))
            {
                _relatedCategories = _categoryService.GetCategoriesByCategoryIds(_manualCategoryIds);
            }
            else if (_category == null)
            {
                // Without manual ids there is nothing to list unless a category was resolved.
                _isEmpty = true;
                return;
            }
            else if (_enableRandomization)
            {
                // With randomization on, up to the maximum number of children are picked at
                // random. Otherwise GetChildCategoriesByCategoryId supplies up to the same number.
                _relatedCategories= _categoryService.GetRandomChildCategoriesByCategoryId(
                    _category.Id, _maxCategoriesToDisplay);
            }
            else
            {
                _relatedCategories = _categoryService.GetChildCategoriesByCategoryId(
                    _category.Id, _maxCategoriesToDisplay);
            }
            
            // Both branches below overwrite _isEmpty, so this result takes over from whatever
            // PopulateEntitiesFromQueryString set.
            if (_relatedCategories.Any())
            {
                StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
				
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "relatedCategories module");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
                htmlWriter.Write("Related Product Categories");
                htmlWriter.RenderEndTag();
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                // Attributes queued here attach to the next tag that opens, which is the ul begun
                // in RenderCategorySection, not the div just opened.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "categories module");

                RenderCategorySection(htmlWriter, _relatedCategories);

                htmlWriter.RenderEndTag(); // categories module

                // The view-more link needs both its URL and its text; either one alone draws
                // nothing.
                if (!string.IsNullOrEmpty(_viewMoreLink) && !string.IsNullOrEmpty(_viewMoreLinkText))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "moreCategories");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, _viewMoreLink);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, _viewMoreLinkText);
                    
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.Write(_viewMoreLinkText);
                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag(); // relatedCategories module

                relatedCategoryLiteral.Text = stringWriter.ToString();
                _isEmpty = false;
            }
            else
            {
                _isEmpty = true;
            }	
        }

        private void RenderCategorySection(HtmlTextWriter writer, CategoryCollection categories, bool childCategories = false)
        {
            // Every second item gets alternatingRow, so in a list of five, items two and four
            // carry the class. Each nested list starts its own count.
            bool alternateCssClass = false;

            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (var currentCategory in categories)
            {
                if (alternateCssClass)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "alternatingRow");
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                // A category with its own URL record uses that address, and opens in a new window
                // if either the record or the module setting asks for it. If the record is not
                // found, the anchor gets no href.
                if (currentCategory.UrlId.HasValue)
                {
                    Url url = _urlService.GetUrlByUrlId(currentCategory.UrlId.Value);

                    if (url != null)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, url.UrlText);

                        if (url.NewWindow || _openInNewWindow)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                        }
                    }
                }
                else
                {
                    // Other categories link to the address generated for their content id, and
                    // only the module setting can make them open in a new window.
                    string relatedCategoryUrl = GenerateNavigateUrl(ContentType.Category, currentCategory.Id);

                    writer.AddAttribute(HtmlTextWriterAttribute.Href, relatedCategoryUrl);

                    if (_openInNewWindow)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    }
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Title, currentCategory.Name);
                writer.RenderBeginTag(HtmlTextWriterTag.A);

                // Top-level items show a thumbnail and a titled div inside the link; child items
                // show only the name.
                if (!childCategories)
                {
                    RenderCategoryImage(currentCategory, writer);

                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "relatedCategoryTitle");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write(currentCategory.Name);
                    writer.RenderEndTag();
                }
                else
                {
                    writer.Write(currentCategory.Name);
                }

                writer.RenderEndTag(); // a

                // Nesting stops after one level because the recursive call passes childCategories
                // as true. Each parent lists at most _maxChildCategoriesToDisplay children.
                if (_displayChildCategories && _maxChildCategoriesToDisplay > 0 && !childCategories)
                {
                    CategoryCollection childCategory = _categoryService.GetChildCategoriesByCategoryId(currentCategory.Id, _maxChildCategoriesToDisplay);
                    RenderCategorySection(writer, childCategory, childCategories: true);
                }

                writer.RenderEndTag(); // li

                alternateCssClass = !alternateCssClass;
            }

            writer.RenderEndTag(); // ul
        }

        private void RenderCategoryImage(Category category, HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "trunkImage");
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, category.Name);
            // The image URL is requested for every top-level category, always at the medium
            // thumbnail size.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Category, category.Id, ThumbImagesSize.Medium));
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }
    }
}
