/*
 * Shows a configured list of categories as links back to the current page. The
 * CategoryBrowserSelectedCategories setting is deserialized from XML into category id and
 * display-name pairs. Each category that is found and enabled is shown under its display name, in
 * setting order. Each link carries the category id as catid, and the item whose id matches the
 * request's catid gets an extra "active" class.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.UI.Articles;
using MelraDex.Web.UI;


namespace ObmeMex.Modules.Articles
{
    public partial class CategoryBrowser : ModuleBase
    {
        #region Service

        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Caches the request's catid for SetActiveCssClass; 0 means it was absent or has not been
        /// read yet.
        /// </summary>
        private int _categoryId;

        #endregion

        #region Functions

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var selectedCategories = GetSetting<string>("CategoryBrowserSelectedCategories", string.Empty);
            var selectedCategorySettingsCollection = new XmlSerializerHelper<SelectedCategorySettingsCollection>().Deserialize(selectedCategories);
            DisplayCategoryList(selectedCategorySettingsCollection);
        }

        private void DisplayCategoryList(SelectedCategorySettingsCollection categorySettingsCollection)
        {
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            var writer = new HtmlTextWriter(stringWriter);
            var categoryCollection = new CategoryCollection();

            // Missing or disabled categories are skipped, and a kept category's Name is replaced
            // by the configured display name before rendering.
            foreach (var selectedCategorySetting in categorySettingsCollection)
            {
                var cat = _categoryService.GetById(selectedCategorySetting.CategoryId);
                if (cat != null && cat.Enabled)
                {
                    cat.Name = selectedCategorySetting.DisplayName;
                    categoryCollection.Add(cat);
                }
            }

            // The collection is created just above and so is never null; the ul is therefore
            // always written, and it is empty when no category qualifies.
            if (categoryCollection != null)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                foreach (var category in categoryCollection)
                {
                    string cssClassSpecification = "categoryLink";
                    SetActiveCssClass(ref cssClassSpecification, category.Id);
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClassSpecification);
                    writer.RenderBeginTag(HtmlTextWriterTag.Li);
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, category.Name);
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, GetCategoryLinkUrl(category.Id));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    // WriteEncodedText escapes the name in the link text.
                    writer.WriteEncodedText(category.Name);
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }

            phCategories.Controls.Add(new LiteralControl(stringWriter.ToString()));
        }

        /// <summary>
        /// Links to this module's page with catid; for example, category 7 gives a URL with
        /// catid=7.
        /// </summary>
        private string GetCategoryLinkUrl(int categoryId)
        {
            StringDictionary queryString = new StringDictionary();
            queryString.Add("catid", categoryId.ToString(CultureInfo.InvariantCulture));
            return GenerateNavigateUrl(ContentType.Page, PageId, queryString);
        }

        /// <summary>
        /// Used to set style for selected category
        /// </summary>
        /// <param name="cssClassSpecification">styling defined in the css</param>
        /// <param name="categoryId">id of the category selected</param>
        private void SetActiveCssClass(ref string cssClassSpecification, int categoryId)
        {
            // Reads catid once and caches it. When catid is absent the field stays 0 and is
            // checked again for each category. A non-numeric catid throws FormatException.
            if (_categoryId == 0 && !string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                _categoryId = Convert.ToInt32(Request.QueryString["catid"], CultureInfo.InvariantCulture);
            }

            // With catid=7, category 7 gets "categoryLink active" and the others keep
            // "categoryLink".
            if (_categoryId == categoryId)
            {
                cssClassSpecification += " active";
            }
        }
        #endregion Functions
    }
}
