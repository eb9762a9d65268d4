/*
 * Lists the categories and products that carry a tag with the same name as the tag given in the
 * "tid" query value. OnLoad hides both sections and calls DisplayTagSummery, which finds every tag
 * sharing that name, resolves each one to its content tag, and adds a linked list item to the
 * category or product result. A section becomes visible again once a content tag of its type is
 * met. If tid is missing, not numeric or not positive, nothing is added and the sections keep
 * their markup visibility.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;

namespace ObmeMex.Modules.TagSearch
{
    public class TagSearchResult : ModuleBase
    {
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        ProductService _productService = ServiceFactory.CreateService<ProductService>();

        protected HtmlGenericControl categorySection;
        protected HtmlGenericControl categoryResult;
        protected HtmlGenericControl productSection;
        protected HtmlGenericControl productResult;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            int tagId = 0;
            string qTagId = Request.QueryString["tid"];

            // The sections are hidden only for a valid id; each Display method turns its section
            // back on when it meets matching content.
            if (!string.IsNullOrEmpty(qTagId) && int.TryParse(qTagId, out tagId) && tagId > 0)
            {
                categorySection.Visible = false;
                productSection.Visible = false;

                DisplayTagSummery(tagId);
            }
        }

        void DisplayTagSummery(int tagId)
        {
            var tagService = ServiceFactory.CreateService<TagService>();
            var tag = tagService.GetTag(tagId);
            if (tag != null)
            {
                // Matching is by tag name, so tags with the same name on other content are all
                // listed.
                var tags = tagService.GetTagsByTagName(tag.TagName);

                // Both lists are opened and closed even when no item of that type is added.
                categoryResult.Controls.Add(new LiteralControl("<ul>"));
                productResult.Controls.Add(new LiteralControl("<ul>"));

                foreach (var t in tags)
                {
                    var contentTag = tagService.GetContentTag(t.ContentTagId);

                    if (contentTag != null)
                    {
                        // Content types other than Category and Product are ignored.
                        switch (contentTag.ContentType)
                        {
                            case ContentType.Category:
                                DisplayCaregorySummery(contentTag);
                                break;
                            case ContentType.Product:
                                DisplayProductSummery(contentTag);
                                break;
                        }
                    }
                }

                categoryResult.Controls.Add(new LiteralControl("</ul>"));
                productResult.Controls.Add(new LiteralControl("</ul>"));
            }
        }

        /// <summary>
        /// Display Category Summary
        /// </summary>
        /// <param name="contentTag"></param>
        void DisplayCaregorySummery(ContentTag contentTag)
        {
            // The section is made visible as soon as a category tag is met, before the category
            // itself is checked.
            categorySection.Visible = true;

            var category = _categoryService.GetById(contentTag.ContentId);

            // Missing or disabled categories add no list item.
            if (category != null && category.Enabled)
            {
                categoryResult.Controls.Add(new LiteralControl("<li>"));
                categoryResult.Controls.Add(new LiteralControl("<a href="));
                categoryResult.Controls.Add(new LiteralControl(GenerateNavigateUrl(ContentType.Category, contentTag.ContentId)));
                categoryResult.Controls.Add(new LiteralControl(">"));
                // Names are HTML-encoded because they go into raw literal markup.
                categoryResult.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(category.Name)));
                categoryResult.Controls.Add(new LiteralControl("</a>"));
                categoryResult.Controls.Add(new LiteralControl("</li>"));
            }
        }

        /// <summary>
        /// Display Product Summery
        /// </summary>
        /// <param name="contentTag"></param>
        void DisplayProductSummery(ContentTag contentTag)
        {
            productSection.Visible = true;

            var product = _productService.GetProduct(contentTag.ContentId);
            // Products need only to exist; unlike categories, they have no enabled check.
            if (product != null)
            {
                productResult.Controls.Add(new LiteralControl("<li>"));
                productResult.Controls.Add(new LiteralControl("<a href="));
                productResult.Controls.Add(new LiteralControl(GenerateNavigateUrl(ContentType.Product, product.Id)));
                productResult.Controls.Add(new LiteralControl(">"));
                productResult.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(product.Name)));
                productResult.Controls.Add(new LiteralControl("</a>"));
                productResult.Controls.Add(new LiteralControl("</li>"));
            }
        }
    }
}
