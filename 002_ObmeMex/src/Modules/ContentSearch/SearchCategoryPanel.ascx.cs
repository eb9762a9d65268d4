/*
 * Builds the search-and-filter side panel for a search category page as HTML strings written into
 * literals. OnInit turns the module instance settings into a settings object and a helper. OnLoad
 * flags the module empty when the configured category is missing or is not a search category.
 * OnPreRender renders the panel, sets the page title and registers any client script.
 * RenderSearchOptions picks the top-level search groups, RenderSearchGroup writes each group and
 * recurses into its configured child groups, and RenderSearchGroupOptionList writes the option
 * list, nesting options under the parents named in their "SearchOption.Children" parameters.
 */
namespace ObmeMex.Modules.ContentSearch
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    public class SearchCategoryPanel : ModuleBase
    {
        #region Private_Fields
        private const string FilterString = "Filter";
        private const string FilterTitleString = "Article Filter";
        private const string ClearFilterOptionsString = "Clear Search Options";
        /// <summary>
        /// Set in OnLoad or RenderSearchPanel when there is no usable search category, and exposed
        /// through IsEmpty.
        /// </summary>
        private bool _isEmpty;
        private SearchCategoryPanelSettings _settings;
        private SearchCategoryPanelHelper _helper;
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        /// <summary>
        /// Collects jQuery start-up lines from every option list that gets a filter box;
        /// OnPreRender registers them as one page script.
        /// </summary>
        private StringBuilder _startUpScripts = new StringBuilder();
        #endregion
        #region Controls
        protected Literal ltlSearchCategoryTitle;
        protected HtmlInputText txtSearch;
        protected Literal ltlCategoryInfo;
        protected HtmlInputButton btnProductSearch;
        protected HtmlAnchor btnReset;
        protected Literal ltlSearchAspects;
        protected Literal ltlAppliedFilters;
        protected Literal ltlSearchOptions;
        protected Literal ltlVendorFilter;
        protected HtmlInputButton btnProductSearchBottom;
        #endregion
        #region Properties
        public override bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
        }
        #endregion
        #region Control Event Handling

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Settings and helper are created here so that OnLoad and OnPreRender, which both read
            // them, find them already set.
            _settings = new SearchCategoryPanelSettings(ModuleInstanceId, ModuleInstanceInformation.ModuleInstanceSettings);
            _helper = new SearchCategoryPanelHelper(_settings);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_settings.SearchCategory == null || !_settings.SearchCategory.IsSearchCategory)
            {
                _isEmpty = true;
            }

            UpdateDependentModules();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RenderSearchPanel();
            _helper.BuildPrimaryPageTitle();
            // Rendering must run first, because RenderSearchPanel is what fills _startUpScripts;
            // when no filter boxes were written, nothing is registered.
            if (!string.IsNullOrEmpty(_startUpScripts.ToString()))
            {
                SiteContext.Current.PageScripts.Add("SearchCategoryPanelStartUp", _startUpScripts.ToString());
            }
        }
        #endregion
        #region Private_Methods

        /// <summary>
        /// Renders the search panel.
        /// </summary>
        private void RenderSearchPanel()
        {
            if (_settings.SearchCategory != null && _settings.SearchCategory.IsSearchCategory)
            {
                // For panels whose content type is not Category, the free-text box and top search
                // button are hidden and disabled, and the labels switch to filter wording; only
                // Category panels get the search aspects and the helper's title.
                if (_settings.SearchPanelContentType != ContentType.Category)
                {
                    txtSearch.Visible = false;
                    txtSearch.Disabled = true;
                    btnProductSearch.Visible = false;
                    btnProductSearch.Disabled = true;
                    btnProductSearchBottom.Value = FilterString;
                    ltlSearchCategoryTitle.Text = FilterTitleString;
                    btnReset.InnerText = ClearFilterOptionsString;
                }
                else
                {
                    ltlSearchAspects.Text = _helper.RenderSearchAspects();
                    ltlSearchCategoryTitle.Text = _helper.DisplaySearchPanelTitle();
                }

                RenderSearchOptions();

                string vendorFilter = _helper.RenderVendorFilter(true);
                // An empty vendor filter hides its literal rather than rendering an empty block.
                if (string.IsNullOrEmpty(vendorFilter))
                {
                    ltlVendorFilter.Visible = false;
                }
                else
                {
                    ltlVendorFilter.Text = vendorFilter;
                }

                string url = GenerateNavigateUrl(ContentType.Category, _settings.SearchCategory.Id);
                ltlCategoryInfo.Text = _helper.SetSearchCategoryInformation(url);
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Renders the search options.
        /// </summary>
        private void RenderSearchOptions()
        {
            // All group ids are joined, so groups 4, 9 and 15 become "4,9,15". The search groups
            // are then fetched in one service call and matched locally below.
            var searchGroupIds = _settings.CategorySearchGroups.Select(csg => csg.SearchGroupId).ToList();
            string commaSeparatedSearchGroupIds = string.Join(",", searchGroupIds);
            var searches = _searchCategoryService.GetSearchGroups(commaSeparatedSearchGroupIds);

            string enableAppliedFilters = _settings.EnableAppliedFilters;
            // Applied filters show only when the setting is exactly "True"; "true" or any other
            // value leaves them off.
            if (!string.IsNullOrEmpty(enableAppliedFilters) && enableAppliedFilters == "True")
            {
                ltlAppliedFilters.Text = _helper.RenderAppliedFilters(searches);
            }

            // Groups are written in SearchSortOrder order. A render starts here only for
            // searchable groups with a sort order above zero and no parent group. Child groups are
            // reached through the recursion in RenderSearchGroup, so they follow their parent in
            // the output.
            foreach (var categorySearchGroup in _settings.CategorySearchGroups.OrderBy(o => o.SearchSortOrder))
            {
                SearchGroup searchGroup = searches.Where(sg => sg.Id == categorySearchGroup.SearchGroupId).FirstOrDefault();
                if (categorySearchGroup.Searchable && categorySearchGroup.SearchSortOrder > 0)
                {
                    if (!searchGroup.ParentSearchGroupId.HasValue)
                    {
                        this.RenderSearchGroup(categorySearchGroup, searchGroup, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one group's block of HTML and appends it to ltlSearchOptions, then does the same
        /// for each child group. A parent (isParent true) gets the key "gid_" plus the search group
        /// id, such as "gid_7", and loads its enabled options with SortOrder above zero. A child
        /// gets "cgid_" plus the category search group id and an empty option list. A parent with
        /// no such options is skipped together with all its children, while a child is always
        /// written.
        /// </summary>
        private void RenderSearchGroup(CategorySearchGroup categorySearchGroup, SearchGroup searchGroup, bool isParent)
        {
            var searchOptionsList = new SearchOptionCollection();

            var searchGroupKey = "gid_" + searchGroup.Id.ToString(CultureInfo.InvariantCulture);
            if (isParent)
            {
                searchOptionsList.AddRange(
                    (from x in _searchCategoryService.GetSearchOptionsByCategorySearchGroupId(categorySearchGroup.Id) where x.Enabled select x)
                        .Where(o=> o.SortOrder > 0 ));
            }
            else
            {
                searchGroupKey = "cgid_" + categorySearchGroup.Id.ToString(CultureInfo.InvariantCulture);
            }

            var childSearchGroups = _searchCategoryService.GetSearchGroupsByParentSearchGroupId(
                categorySearchGroup.SearchGroupId);
            if ((isParent && searchOptionsList.Count > 0) || !isParent)
            {
                // For category search group 12 this yields "filters-set category-search-group-12
                // parent-group"; child groups get "child-group hide-group" instead.
                string divCtlStr = "filters-set category-search-group-"+ categorySearchGroup.Id + " ";
                if (isParent)
                {
                    divCtlStr += "parent-group";
                }
                else
                {
                    divCtlStr += "child-group hide-group";
                }

                string divInnerStr = "inner";
                if (categorySearchGroup.ExpandOnLoad)
                {
                    divInnerStr += " show";
                }

                using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                    {
                        // Each AddAttribute call attaches to the next RenderBeginTag, so a class
                        // must be added just before its div is opened.
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, divCtlStr);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, divInnerStr);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        string searchGroupName = searchGroup.Name;
                        // A non-empty DisplayName on the category search group overrides the
                        // search group's own name in the heading.
                        if (!string.IsNullOrEmpty(categorySearchGroup.DisplayName))
                        {
                            searchGroupName = categorySearchGroup.DisplayName;
                        }

                        this._helper.RenderSearchGroupHeading(htmlWriter, searchGroupName, searchGroup.Description);
                        this._helper.RenderApplyChangesLink(htmlWriter);
                        RenderSearchGroupOptionList(htmlWriter, searchGroupKey, searchOptionsList, categorySearchGroup.FilterSearchOptions);
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                        // Appending keeps the earlier groups. Children are rendered after this
                        // append, so each parent's block comes before its children's.
                        ltlSearchOptions.Text += txtWriter.ToString();
                    }
                }

                // Only child groups that also have a CategorySearchGroup entry in the settings are
                // rendered. Each is passed as a child, so its own children are rendered the same
                // way.
                foreach (var childGroup in childSearchGroups)
                {
                    CategorySearchGroup csg = _settings.CategorySearchGroups.FirstOrDefault(o => o.SearchGroupId == childGroup.Id);
                    if (csg != null)
                    {
                        SearchGroup sg = _searchCategoryService.GetSearchGroup(csg.SearchGroupId);
                        this.RenderSearchGroup(csg, sg, false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the collapsible option list for one group. groupKey becomes the ul id and
        /// prefixes the filter box ids, which lets the client script find the list. searchOptions
        /// is changed in place: options named as children are removed from it.
        /// </summary>
        private void RenderSearchGroupOptionList(HtmlTextWriter txtWriter, string groupKey, SearchOptionCollection searchOptions, bool filterSearchOptions)
        {
            var commaSeparatedIds = StringHelper.GetCommaSeparatedString(searchOptions, x => x.Id);
            var childrenSettings = _contentService.GetContentParametersByContentTypeParameterTypeContentIds(
                ContentType.SearchOption,
                "SearchOption.Children",
                commaSeparatedIds);

            // Maps each option id that has a "SearchOption.Children" parameter to the options
            // nested under it. The value is a comma-separated id list: for "21,22,abc", options 21
            // and 22 (if they belong to this group) move from the top list into the parent's list,
            // and "abc" is skipped. An id already moved by an earlier parent is no longer found,
            // so each option nests under at most one parent. Add throws if the same ContentId
            // comes back twice.
            var searchOptionHasChildren = new Dictionary<int, SearchOptionCollection>();
            foreach (var searchOption in childrenSettings)
            {
                searchOptionHasChildren.Add(searchOption.ContentId, new SearchOptionCollection());
                foreach (var childOption in searchOption.ContentParameterValue.Split(','))
                {
                    int option;
                    if (int.TryParse(childOption, out option))
                    {
                        var so = searchOptions.FirstOrDefault(x => x.Id == option);
                        if (so != null)
                        {
                            searchOptionHasChildren[searchOption.ContentId].Add(so);
                            searchOptions.Remove(so);
                        }
                    }
                }
            }

            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filters collapse");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            // The filter box is written only when the group asks for it and top-level options
            // remain after nesting. Its clear link and its keyup handler both target every li
            // inside the ul whose id is groupKey, nested child items included.
            if (filterSearchOptions && searchOptions.Any())
            {
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchOptionFilterControls");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, string.Format("{0}_optionFilter", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Type, "textbox");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                txtWriter.RenderEndTag();
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, string.Format("{0}_filterClear", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Name, string.Format("{0}_filterClear", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterClear");
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Clear Search Option Filter");
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.SearchCategory.SearchTool.ClearFilter($('#" + groupKey + "_optionFilter'), $('ul#" + groupKey + ".option-list.search-options-list li'));");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.A);
                txtWriter.Write("X");
                txtWriter.RenderEndTag();
                txtWriter.RenderEndTag();
                var filterInitJs2 = "$('#" + string.Format("{0}_optionFilter", groupKey) + "')"
                                    + ".keyup(function () { VP.SearchCategory.SearchTool.RunFilter($('ul#"
                                    + groupKey + ".option-list.search-options-list li'), $.trim($(this).val()))});";
                // The handler is queued rather than written inline; OnPreRender registers all
                // queued lines together.
                _startUpScripts.AppendLine(filterInitJs2);
            }

            txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, groupKey);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "option-list search-options-list");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            {
                // Top-level options are ordered by SortOrder. Child options keep the order in
                // which their ids appear in the children parameter.
                foreach (var option in searchOptions.OrderBy(s => s.SortOrder))
                {
                    var liClasses = "option";
                    // The has-children class goes to the helper for the anchor and is not set on
                    // the li, which is written with no attributes.
                    if (searchOptionHasChildren.ContainsKey(option.Id))
                    {
                        liClasses = string.Concat(liClasses, " ", "has-children");
                    }

                    txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    var anchorKey = "oid_" + option.Id.ToString(CultureInfo.InvariantCulture);
                    // Names are decoded here because they are stored HTML-encoded; the helper
                    // writes the label as it is, so the label is encoded once.
                    var name = Server.HtmlDecode(option.Name);
                    this._helper.RenderAnchorTag(txtWriter, anchorKey, name, Server.HtmlEncode(name), "#", liClasses);
                    if (searchOptionHasChildren.ContainsKey(option.Id))
                    {
                        var childListCtlStr = "option child-option";
                        // Child option lists carry hide-group, the same class used on child group
                        // blocks.
                        txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "child-option-list option-list search-options-list hide-group");
                        txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                        foreach (var childOption in searchOptionHasChildren[option.Id])
                        {
                            txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                            var childAnchorKey = "oid_" + childOption.Id.ToString(CultureInfo.InvariantCulture);
                            var optionName = Server.HtmlDecode(childOption.Name);
                            this._helper.RenderAnchorTag(txtWriter, childAnchorKey, optionName, Server.HtmlEncode(optionName), "#", childListCtlStr);
                            txtWriter.RenderEndTag();
                        }

                        txtWriter.RenderEndTag();
                    }

                    txtWriter.RenderEndTag();
                }

                // These close the option ul and the outer "filters collapse" div; the braces above
                // are only a scope block.
                txtWriter.RenderEndTag();
                txtWriter.RenderEndTag();
            }
        }
        #endregion
    }
}
