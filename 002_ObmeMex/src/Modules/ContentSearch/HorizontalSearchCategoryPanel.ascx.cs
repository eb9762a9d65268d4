/*
 * Renders a horizontal filter panel for the module's configured search category into page literals
 * and registers the client script its option filters need. OnInit builds the settings and helper
 * from the module instance; OnLoad marks the module empty when there is no usable search category;
 * OnPreRender does the rendering. RenderSearchOptions walks the category search groups and hands
 * top-level ones to RenderSearchGroup. RenderSearchGroup recurses into configured child groups and
 * calls RenderSearchGroupOptionList for the option markup. _startUpScripts is shared state that
 * the rendering fills and OnPreRender flushes once rendering is done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelraDex.Web.UI;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Extensibility;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities.Providers;
using MelraDex.Web;

namespace ObmeMex.Modules.ContentSearch
{
    public partial class HorizontalSearchCategoryPanel : ModuleBase
    {
        SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        /// <summary>
        /// Collects the keyup bindings for option filter boxes while groups are rendered; it is
        /// read only once, in OnPreRender, so anything appended later is lost.
        /// </summary>
        StringBuilder _startUpScripts = new StringBuilder();
        
        /// <summary>
        /// Starts false and is only ever switched to true, by OnLoad or RenderSearchPanel.
        /// </summary>
        bool _isEmpty = false;
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Created in OnInit; OnLoad and OnPreRender dereference both fields, so they must not run
        /// before OnInit.
        /// </summary>
        SearchCategoryPanelSettings _settings;
        SearchCategoryPanelHelper _helper;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _settings = new SearchCategoryPanelSettings(this.ModuleInstanceId, this.ModuleInstanceInformation.ModuleInstanceSettings);
            // The helper is built from the same settings instance, so both see the same search
            // category and groups.
            _helper = new SearchCategoryPanelHelper(_settings);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Same test as RenderSearchPanel: a null category or one not flagged IsSearchCategory
            // makes the module empty.
            if (_settings.SearchCategory == null || !_settings.SearchCategory.IsSearchCategory)
            {
                _isEmpty = true;
            }
            // Runs whether or not the module turned out empty.
            UpdateDependentModules();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Must run before the script check below, because rendering is what appends the filter
            // scripts to _startUpScripts.
            RenderSearchPanel();

            _helper.BuildPrimaryPageTitle();

            // Registered under a fixed key only when at least one group emitted a filter box.
            if (!string.IsNullOrEmpty(_startUpScripts.ToString()))
            {
                SiteContext.Current.PageScripts.Add("HorizontalSearchCategoryPanelStartUp", _startUpScripts.ToString());
            }
        }

        #region search panel rendering
        private void RenderSearchPanel()
        {

            if (_settings.SearchCategory != null && _settings.SearchCategory.IsSearchCategory)
            {
                
                //Render Search Aspects
                ltlSearchAspects.Text = _helper.RenderSearchAspects();              
                
                RenderSearchOptions();                                              

                //Vendor Filter
                var vendorFilterScript = _helper.RenderVendorFilter(false);
                // A null or empty result hides the literal instead of leaving an empty
                // placeholder.
                if (!string.IsNullOrEmpty(vendorFilterScript))
                {
                    ltlVendorFilter.Text = vendorFilterScript;
                }
                else
                {
                    ltlVendorFilter.Visible = false;
                }

                // Set Top Links

                var searchCatNavUrl = GenerateNavigateUrl(ContentType.SearchCategory, _settings.SearchCategory.Id);
                // The helper receives the navigate URL of the search category itself for the
                // category information block.
                ltlCategoryInfo.Text = _helper.SetSearchCategoryInformation(searchCatNavUrl);


                // Set search panel title

                ltlSearchCategoryTitle.Text = _helper.DisplaySearchPanelTitle();

            }
            else
            {
                _isEmpty = true;
            }
        }

        private void RenderSearchOptions()
        {
            // Groups are visited by ascending SearchSortOrder, and each rendered panel is appended
            // to ltlSearchOptions, so panels appear in that order.
            foreach (var tsg in _settings.CategorySearchGroups.OrderBy(o => o.SearchSortOrder))
            {

                // Looked up for every entry, including ones the filter below then skips; only
                // ParentSearchGroupId is used here.
                SearchGroup searchGroup = this._searchCategoryService.GetSearchGroup(tsg.SearchGroupId);

                //Include CategorySearchGroups that are Searchable and have a SearchSortOrder greater than zero
                if (tsg.Searchable && tsg.SearchSortOrder > 0)
                {
                    // Groups that have a parent are skipped here and appear only through their
                    // parent's recursion. There they need a CategorySearchGroup entry but are not
                    // checked for Searchable or SearchSortOrder.
                    if(!searchGroup.ParentSearchGroupId.HasValue)
                    {
                        //Render Only Parent SearchGroups - with children underneath
                        this.RenderSearchGroup(tsg,true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one panel for the group to ltlSearchOptions, then recurses into child groups
        /// with isParent false. Parents carry their own options; children get an empty option list,
        /// so their list shows only the "Any" item.
        /// </summary>
        private void RenderSearchGroup(CategorySearchGroup categorySearchGroup, Boolean isParent)
        {
            var searchOptions = new SearchOptionCollection();
            SearchGroup searchGroup = this._searchCategoryService.GetSearchGroup(categorySearchGroup.SearchGroupId);
            // Parent keys use the SearchGroup id, e.g. group 42 gives "gid_42"; child keys are
            // replaced below with the CategorySearchGroup id, e.g. "cgid_7".
            var groupKey = "gid_" + searchGroup.Id.ToString(CultureInfo.InvariantCulture);

            // Only enabled options with SortOrder above zero are loaded, and only for parents.
            if (isParent)
            {
                //Get SearchOptions with SortOrder greater than zero
                searchOptions.AddRange(
                    this._searchCategoryService.GetSearchOptionsByCategorySearchGroupId(categorySearchGroup.Id)
                    .Where(s => s.Enabled)
                    .Where(o => o.SortOrder > 0)
                );
            }
            else
            {
                groupKey = "cgid_" + categorySearchGroup.Id.ToString(CultureInfo.InvariantCulture);
            }
            

            SearchGroupCollection childGroups = this._searchCategoryService.GetSearchGroupsByParentSearchGroupId(categorySearchGroup.SearchGroupId);

            // A parent with no qualifying options renders nothing, and its child groups are
            // skipped too because the child loop sits inside this block; children always render.
            if ((isParent && searchOptions.Count > 0) || !isParent)
            {

                // Yields "filters-set parent-group" or "filters-set child-group hide-group".
                string panelClasses = "filters-set ";
                if (isParent)
                {
                    panelClasses += "parent-group";
                }
                else
                {
                    panelClasses += "child-group hide-group";
                }

                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter txtWriter = new HtmlTextWriter(stringWriter))
                    {

                        txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, panelClasses);
                        txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "inner");
                            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                                //render group heading
                                string groupHeading = searchGroup.Name;
                                // A non-empty DisplayName replaces the group name in the heading
                                // only; the "Any" label still uses searchGroup.Name.
                                if (!string.IsNullOrEmpty(categorySearchGroup.DisplayName))
                                {
                                    groupHeading = categorySearchGroup.DisplayName;
                                }
                               
                                this._helper.RenderSearchGroupHeading(txtWriter, groupHeading, searchGroup.Description);

                                //render apply changes link for filter
                                _helper.RenderApplyChangesLink(txtWriter);

                                //render search options list
                                this.RenderSearchGroupOptionList(txtWriter, groupKey, searchGroup.Name, searchOptions, categorySearchGroup.FilterSearchOptions);

                            //end inner div
                            txtWriter.RenderEndTag();

                            //selected div
                            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected-group-options");
                            // Empty container that follows the inner div inside the panel.
                            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            txtWriter.RenderEndTag();

                        //end panel div
                        txtWriter.RenderEndTag();

                        // Appending rather than assigning lets several groups accumulate; a parent
                        // is written before its children because the recursion happens afterwards.
                        this.ltlSearchOptions.Text += stringWriter.ToString();
                    }
                }
                // Child groups are found by SearchGroupId, but one is rendered only if the
                // settings hold a matching CategorySearchGroup; recursion continues for
                // grandchildren.
                foreach (SearchGroup childGroup in childGroups)
                {
                    // With duplicate entries for one group, the first one wins.
                    CategorySearchGroup childCategorySearchGroup = _settings.CategorySearchGroups.FirstOrDefault(o => o.SearchGroupId == childGroup.Id);
                    if (childCategorySearchGroup != null)
                    {
                        this.RenderSearchGroup(childCategorySearchGroup,false);
                    }
                }


            }
        }

        /// <summary>
        /// Writes a collapsible div holding an optional text filter and a list with an "Any" item.
        /// Each option's entry is followed by a nested list of the options named as its children.
        /// searchOptions is modified: options that belong under another option are removed from it.
        /// </summary>
        private void RenderSearchGroupOptionList(HtmlTextWriter txtWriter, string groupKey, string groupName,
            SearchOptionCollection searchOptions, bool filterSearchOptions)
        {

            //Get hierarchy search options
            var siblingIds = StringHelper.GetCommaSeparatedString(searchOptions, x => x.Id);

            // Fetches the "SearchOption.Children" parameter for each option id; each value is a
            // comma-separated list of child option ids.
            var siblingParams = _contentService.GetContentParametersByContentTypeParameterTypeContentIds(
                                       ContentType.SearchOption, "SearchOption.Children", siblingIds);

            Dictionary<int, SearchOptionCollection> childrenDictionary = new Dictionary<int, SearchOptionCollection>();

            
            //Get Children
            foreach (ContentParameter sibling in siblingParams)
            {
                // A key is added for every parameter even if none of its ids match, so an option
                // can get "has-children" and an empty nested list; two parameters with the same
                // ContentId make Add throw.
                childrenDictionary.Add(sibling.ContentId, new SearchOptionCollection());

                string[] childrenIds = sibling.ContentParameterValue.Split(',');

                foreach (string childId in childrenIds)
                {
                    int option;
                    // Non-numeric ids and ids not in this group's options are skipped. For "5,x,9"
                    // where only 9 is an option, 9 moves under the parent and is removed from the
                    // top level so it is not listed twice.
                    if (int.TryParse(childId, out option))
                    {
                        var match = searchOptions.FirstOrDefault(x => x.Id == option);
                        if (match != null)
                        {
                            childrenDictionary[sibling.ContentId].Add(match);
                            //Remove from main search options collection
                            searchOptions.Remove(match);
                        }
                    }
                }
            }

            // For a group named "Color" this gives "Any Color".
            var anyLink = "Any " + groupName;
            var anyOptionStyle = "option";


            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filters collapse");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Render search option filter
            if (filterSearchOptions && searchOptions.Any())
            {
                // Shown only when the group enables filtering and some top-level options remain
                // after children are moved.
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchOptionFilterControls");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                // For key "gid_42" the ids are "gid_42_optionFilter" and "gid_42_filterClear",
                // which the selectors in the onclick and keyup scripts rely on.
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, String.Format("{0}_optionFilter", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterString");
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Type, "textbox");
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                txtWriter.RenderEndTag();

                txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, String.Format("{0}_filterClear", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Name, String.Format("{0}_filterClear", groupKey));
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterClear");
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Clear Search Option Filter");
                // The selector matches every li under the list with id groupKey, so nested child
                // options are cleared along with top-level ones.
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.SearchCategory.SearchTool.ClearFilter($('#" + groupKey + "_optionFilter'), $('ul#" + groupKey + ".option-list.search-options-list li'));");

                txtWriter.RenderBeginTag(HtmlTextWriterTag.A);
                txtWriter.Write("X");
                txtWriter.RenderEndTag();

                txtWriter.RenderEndTag();

                // Binding runs as a startup script, so it depends on _startUpScripts being flushed
                // in OnPreRender after rendering.
                var optionFilterScript = "$('#" + String.Format("{0}_optionFilter", groupKey) + "').keyup(function () { VP.SearchCategory.SearchTool.RunFilter($('ul#" + groupKey + ".option-list.search-options-list li'), $.trim($(this).val()))});";
                _startUpScripts.AppendLine(optionFilterScript);
            }
           
            
            // This id is the groupKey the filter scripts select on.
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Id, groupKey);
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "option-list search-options-list");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            // Render all
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "any selected");
            // The "Any" item comes first, carries no option key and starts out marked selected.
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            _helper.RenderAnchorTag(txtWriter, null, anyLink, anyLink, "#", anyOptionStyle);
            txtWriter.RenderEndTag();

            // Render search options for group
            foreach (var searchOption in searchOptions.OrderBy(s => s.SortOrder))
            {
                // Top-level options are written by ascending SortOrder.
                var searchOptionStyle = "option";

                if (childrenDictionary.ContainsKey(searchOption.Id))
                {
                    searchOptionStyle += " " + "has-children";
                }

                txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                // Option 17 gets key "oid_17"; child options use the same prefix.
                var key = "oid_" + searchOption.Id.ToString(CultureInfo.InvariantCulture);
                // Names are HTML-decoded, and the label is encoded once because the anchor helper
                // writes it as it is.
                var searchOptionTitle = Server.HtmlDecode(searchOption.Name);
                _helper.RenderAnchorTag(txtWriter, key, searchOptionTitle, Server.HtmlEncode(searchOptionTitle), "#", searchOptionStyle);

        
                // The nested list goes inside the parent's li, after its anchor, and starts
                // hidden.
                if(childrenDictionary.ContainsKey(searchOption.Id))
                {
                    var childSearchOptionStyle = "option child-option";
                    txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "child-option-list option-list search-options-list hide-group");
                    txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // Children keep the order of the ids in the parameter value, not SortOrder.
                    foreach (var childSearchOption in childrenDictionary[searchOption.Id])
                    {
                        txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        
                        var childKey = "oid_" + childSearchOption.Id.ToString(CultureInfo.InvariantCulture);
                        var childSearchOptionTitle = Server.HtmlDecode(childSearchOption.Name);
                        _helper.RenderAnchorTag(txtWriter, childKey, childSearchOptionTitle, Server.HtmlEncode(childSearchOptionTitle), "#", childSearchOptionStyle);

                        txtWriter.RenderEndTag();
                    }

                    txtWriter.RenderEndTag();
                }

                txtWriter.RenderEndTag();
            }

            // Closes the option-list ul.
            txtWriter.RenderEndTag();

            // Closes the "filters collapse" div opened at the top of this method.
            txtWriter.RenderEndTag();
        }
        #endregion 
    }
}
