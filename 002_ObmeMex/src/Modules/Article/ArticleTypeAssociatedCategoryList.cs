/*
 * Renders a paged HTML list of categories that are tied to the article types configured for this
 * module, with each entry linking to a landing page filtered by that category. OnInit reads the
 * optional "catid" query value and the comma-separated article type ids from settings. OnLoad then
 * sets up both pagers and asks the category service for one page of matching categories. That page
 * is written into a literal as an unordered list. When there is nothing to show, the module
 * reports itself as empty through IsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using System.IO;
using System.Globalization;
using VerticalPlatform.Core.Helpers;

namespace ObmeMex.Modules.Article
{
    public class ArticleTypeAssociatedCategoryList : ModuleBase
    {
        private readonly CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private readonly IList<int> _articleTypeIds = new List<int>();
        /// <summary>
        /// Set only when "catid" parses as an integer; a missing or non-numeric value leaves it
        /// null.
        /// </summary>
        private int? _categoryId;
        /// <summary>
        /// Set to true in RenderCategories whenever no list is produced, and exposed through
        /// IsEmpty.
        /// </summary>
        private bool _isEmpty;
        private string _articleListLandingPage;

        protected ObmeMex.Controls.Pager pagerTop;
        protected System.Web.UI.WebControls.Literal sortSectionTopLiteral;
        protected Literal categoryListLiteral;
        protected ObmeMex.Controls.Pager pagerBottom;

        /// <summary>
        /// Populates the properties from the URL query string.
        /// </summary>
        private void PopulatePropertiesFromQueryString()
        {
            var id = 0;
            if (int.TryParse(Request.QueryString["catid"], out id))
                _categoryId = id;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            PopulatePropertiesFromQueryString();

            // An empty setting splits to a single empty entry that fails to parse, so the id list
            // stays empty. A value like "3, 7,x" yields 3 and 7, because int.TryParse accepts
            // surrounding whitespace and skips "x".
            var models = GetSetting("ArticleTypeAssociatedCategoryListArticleTypes", string.Empty);
            _articleListLandingPage = GetSetting("ArticleTypeAssociatedCategoryListLandingPage");
            foreach (var articleType in models.Split(','))
            {
                int articleTypeId;
                if (int.TryParse(articleType, out articleTypeId))
                    _articleTypeIds.Add(articleTypeId);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The logged time covers base loading, pager setup and rendering together.
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            base.OnLoad(e);
            // Runs before RenderCategories, so page size and page parameter are set before the
            // bottom pager's row range is read.
            IntializePager();

            RenderCategories();

            stopwatch.Stop();
            LogTime((int)stopwatch.ElapsedMilliseconds, "Load", (StringDictionary)null);
        }

        private void RenderCategories()
        {
            if (_articleTypeIds.Any())
            {
                // Only the bottom pager's row range is used; both pagers share the same page
                // parameter and size.
                var pageIndex = pagerBottom.StartingRowNumber;
                var pageEndingIndex = pagerBottom.EndingRowNumber;
                CategoryCollection pageCategories = null;

                // A positive category id limits results to that category's children. If it has no
                // children, pageCategories stays null and the module is marked empty. With no id,
                // or an id of zero or less, an empty string is passed and no category filter is
                // applied.
                if (_categoryId.HasValue && _categoryId.Value > 0)
                {
                    var children = _categoryService.GetAllChildCategoriesByCategoryId(_categoryId.Value);
                    if (children.Any())
                    {
                        var childrenIDs = StringHelper.GetCommaSeparatedString(children.Select(x => x.Id));
                        if (!string.IsNullOrWhiteSpace(childrenIDs))
                        {
                            pageCategories = _categoryService.GetCategories(SiteId, StringHelper.GetCommaSeparatedString(_articleTypeIds), childrenIDs, pageIndex, pageEndingIndex);
                        }
                    }
                }
                else
                {
                    pageCategories = _categoryService.GetCategories(SiteId, StringHelper.GetCommaSeparatedString(_articleTypeIds), string.Empty, pageIndex, pageEndingIndex);
                }

                if (pageCategories != null && pageCategories.Any())
                {
                    //html
                    var builder = new StringWriter(CultureInfo.CurrentCulture);
                    var htmlWriter = new HtmlTextWriter(builder);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                    foreach (var category in pageCategories)
                        RenderCategory(category, htmlWriter);
                    htmlWriter.RenderEndTag();
                    categoryListLiteral.Text = builder.ToString();
                    // Pager totals are updated only when the service reports a total count;
                    // otherwise the pagers keep whatever total they already had.
                    if (pageCategories.TotalCount.HasValue)
                    {
                        pagerTop.TotalRecords = pageCategories.TotalCount.Value;
                        pagerBottom.TotalRecords = pageCategories.TotalCount.Value;
                    }
                }
                else
                {
                    _isEmpty = true;
                }
            }
            else
            {
                _isEmpty = true;
            }
        }

        private void IntializePager()
        {
            var pageSize = int.Parse(GetSetting("ArticleTypeAssociatedCategoryListPageSize", "20"), CultureInfo.InvariantCulture);
            var pagerOnTop = false;
            bool.TryParse(GetSetting("ArticleTypeAssociatedCategoryListDisplayPagerOnTop", "false"), out pagerOnTop);
            var pagerOnBottom = false;
            bool.TryParse(GetSetting("ArticleTypeAssociatedCategoryListDisplayPagerOnBottom", "false"), out pagerOnBottom);

            pagerBottom.Visible = pagerOnBottom;
            pagerBottom.RecordsPerPage = pageSize;
            // Both pagers get the same name, so they move together. Each module instance gets its
            // own name, so instances on one page page independently.
            pagerBottom.PageIndexParameter = GetModulePageParameterName();

            pagerTop.Visible = pagerOnTop;
            pagerTop.RecordsPerPage = pageSize;
            pagerTop.PageIndexParameter = GetModulePageParameterName();
        }

        private string GetModulePageParameterName()
        {
            // For instance id 12 this gives "atacl_12".
            return "atacl_" + this.ModuleInstanceId;
        }

        private void RenderCategory(Category category, HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // With landing page "/articles.aspx" and category 42 this builds
            // "/articles.aspx?catid=42".
            var destination = string.Format("{0}?{1}={2}", _articleListLandingPage, "catid", category.Id);
            // The li tag is already open, so these attributes are attached to the anchor opened
            // below, not to the list item.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, destination);
            var categoryName = category.Name;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, categoryName);
            bool openLinkInNewWindow = false;
            // A missing or unparsable setting leaves the link opening in the same window.
            bool.TryParse(this.GetSetting("ArticleTypeAssociatedCategoryListOpenLinkInNewWindow"), out openLinkInNewWindow);
            if (openLinkInNewWindow)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(categoryName);
            htmlWriter.RenderEndTag();
            // Closes the anchor first, then the list item.
            htmlWriter.RenderEndTag();
        }

        public override bool IsEmpty
        {
            get { return this._isEmpty; }
        }
    }
}
