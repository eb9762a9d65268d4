/*
 * Builds the side navigation of an exhibition as one HTML string. OnInit reads the exhibition ID
 * and two category IDs from the query string. Only when an exhibition ID is present does it render
 * an unordered list: the first item links to the exhibition overview, and the rest link to each
 * enabled category of that exhibition. The markup is written through an HtmlTextWriter into a
 * StringWriter and added to the exhibitionCategoryList container as a single LiteralControl, so no
 * control is created per item. An item is marked active when its ID matches either the requested
 * or the active category ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionCategoryList : ModuleBase
    {
        /// <summary>
        /// The exhibiton service.
        /// </summary>
        private readonly ExhibitionService _exhibitionService = ServiceFactory.CreateService<ExhibitionService>();

        /// <summary>
        /// The exhibiton ID.
        /// </summary>
        private int _exhibitionId;

        /// <summary>
        /// The exhibiton category ID
        /// </summary>
        private int _exhibitionCatgoryId;

        /// <summary>
        /// The active exhibiton category ID
        /// </summary>
        private int _activeExhibitionCategoryId;

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Each of the three IDs stays 0 when its parameter is missing or not an integer,
            // because TryParse skips a value such as "abc" instead of throwing. Later comparisons
            // treat 0 as "none given".
            if (!string.IsNullOrEmpty(Request.QueryString["excatid"]))
            {
                var catId = 0;
                if (int.TryParse(Request.QueryString["excatid"], out catId))
                    _exhibitionCatgoryId = catId;
            }
            // get active exhibition category id
            if (!string.IsNullOrEmpty(Request.QueryString["aexcatid"]))
            {
                var catId = 0;
                if (int.TryParse(Request.QueryString["aexcatid"], out catId))
                    _activeExhibitionCategoryId = catId;
            }
            // The list is rendered only when exid is present and non-empty. If exid fails to
            // parse, rendering still happens with an exhibition ID of 0. Rendering runs here in
            // Init, so both category IDs must already be set above.
            if (!string.IsNullOrEmpty(Request.QueryString["exid"]))
            {
                var catId = 0;
                if (int.TryParse(Request.QueryString["exid"], out catId))
                    _exhibitionId = catId;
                RenderExhibitionCategoryList();
            }
        }

        /// <summary>
        /// Renders a single exhibition category in to the web page
        /// </summary>
        /// <param name="htmlWriter">
        /// The html writer.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="navigateUrl">
        /// The navigate url.
        /// </param>
        /// <param name="active">
        /// The active.
        /// </param>
        private static void RenderExhibitionCategory(HtmlTextWriter htmlWriter, string title, string name, string navigateUrl, bool active)
        {

            // The class attribute has to be queued before RenderBeginTag(Li), because
            // HtmlTextWriter puts queued attributes on the next tag it opens. Queued later, the
            // class would end up on the anchor instead.
            if (active)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "active");
            }
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // These are queued after the li is open, so title and href go on the a element.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigateUrl);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.WriteEncodedText(name);
            // Closes the a first and then the li. The writer keeps a stack of open tags, so these
            // two calls must stay paired with the two RenderBeginTag calls above.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the exhibition category list.
        /// </summary>
        private void RenderExhibitionCategoryList()
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // get the overview category
                    var navigateUrl = UrlBuilder.GetExhibitionPageUrl(ContentType.Exhibition, _exhibitionId, null);
                    // Overview is active only when neither category ID was given. For example,
                    // exid=7 alone highlights Overview, while exid=7&excatid=3 highlights category
                    // 3 instead.
                    var active = false;
                    if (_exhibitionCatgoryId == 0 && _activeExhibitionCategoryId == 0)
                    {
                        active = true;
                    }
                    RenderExhibitionCategory(htmlWriter, "Overview", "Overview", navigateUrl, active);

                    var exhbitionCategories = _exhibitionService.GetExhibitionCategoryByExhibitionIdList(_exhibitionId);

                    // get the remaining exhibition category
                    IEnumerable<ExhibitionCategory> caries;

                    // The module setting picks the order, with "False" passed as the fallback.
                    // Exactly "False" sorts enabled categories by Name; any other value, including
                    // "false", sorts them by SortOrder.
                    if (GetSetting("ExhibitionCategoryListCustomSorting", "False") == "False")
                    {
                        caries = from exhibitionCategory in exhbitionCategories
                                 where exhibitionCategory.Enabled
                                 orderby exhibitionCategory.Name
                                 select exhibitionCategory;
                    }
                    else
                    {
                        caries = from exhibitionCategory in exhbitionCategories
                            where exhibitionCategory.Enabled
                            orderby exhibitionCategory.SortOrder
                            select exhibitionCategory;
                    }

                    if (caries != null)
                    {
                        foreach (ExhibitionCategory exhibitionCategory in caries)
                        {
                            active = false;
                            if (exhibitionCategory.Enabled)
                            {
                                // && binds tighter than ||, so this reads as (active ID set and
                                // matching) or (category ID set and matching). The non-zero checks
                                // stop a category with Id 0 from matching when no ID was passed.
                                // If the two IDs differ and both match categories, two items are
                                // active at once.
                                if (_activeExhibitionCategoryId != 0 && exhibitionCategory.Id == _activeExhibitionCategoryId ||
                                    _exhibitionCatgoryId != 0 && exhibitionCategory.Id == _exhibitionCatgoryId)
                                    active = true;

                                // Category links target the category page by the category's own
                                // ID, not the exhibition ID.
                                navigateUrl = UrlBuilder.GetExhibitionPageUrl(ContentType.ExhibitionCategory, exhibitionCategory.Id, null);
                                RenderExhibitionCategory(htmlWriter, exhibitionCategory.Name, exhibitionCategory.Name,
                                    navigateUrl, active);
                            }
                        }
                    }
                    htmlWriter.RenderEndTag();
                    // The whole list becomes one literal child of the container. This happens
                    // during Init, so the markup is in place before Load.
                    exhibitionCategoryList.Controls.Add(new LiteralControl(stringWriter.ToString()));
                }
            }
        }
    }
}
