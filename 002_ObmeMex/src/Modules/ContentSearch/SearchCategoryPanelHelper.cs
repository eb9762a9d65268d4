/*
 * Builds the HTML fragments and page-title text for a search category panel, all driven by the
 * settings object given to the constructor. Category parameters fetched through CategoryService
 * switch features on or off. These include title override, vendor filter display, vendor text
 * filtering and search-aspect terms in titles. The vendor list comes from a "SearchPanelVendorIds"
 * entry in SiteContext properties when that key exists, or else from an Elasticsearch aggregation
 * of unique vendors. Settings are shared and mutable: DisplaySearchPanelTitle writes
 * _settings.Title, and BuildPrimaryPageTitle only acts when that title is non-empty. So calling
 * the title method first changes the page title that is produced.
 */
namespace ObmeMex.Modules.ContentSearch
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.UI;

    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Data.Helpers;
    using VerticalPlatform.Core.Enums;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Services.Request;
    using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
    using MelraDex.Web;

    /// <summary>
    /// Holds the panel settings plus one instance of each service it needs, created when the helper
    /// is constructed. Render methods return HTML strings, or string.Empty when there is nothing to
    /// show; they do not write to the response.
    /// </summary>
    public class SearchCategoryPanelHelper
    {
        /// <summary>
        /// Read by every method and written by DisplaySearchPanelTitle, which fills or replaces
        /// Title.
        /// </summary>
        private SearchCategoryPanelSettings _settings;
        private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private ElasticsearchService _searchService = ServiceFactory.CreateService<ElasticsearchService>();

        public SearchCategoryPanelHelper(SearchCategoryPanelSettings settings)
        {
            // The settings reference is stored as given, so Title changes made here are seen by
            // the caller's object too.
            _settings = settings;
        }

        /// <summary>
        /// Build the primary page title
        /// </summary>
        public void BuildPrimaryPageTitle()
        {
            // Nothing is written unless a title exists and OverridePageTitle allows it; otherwise
            // the PrimaryPageTitle property keeps whatever value it already had.
            if (!string.IsNullOrEmpty(_settings.Title) && OverridePageTitle())
            {
                VerticalPlatform.Core.Data.Entities.Page page = SiteContext.Current.CurrentPage;
                StringBuilder title = new StringBuilder();

                if (!string.IsNullOrEmpty(page.TitlePrefix))
                {
                    title.Append(page.TitlePrefix + " ");
                }

                // A sub-home id in the query string takes the place of the page's default prefix.
                // If "shid" is present but not an integer, or matches no sub-home of the site,
                // neither the sub-home name nor DefaultTitlePrefix is added.
                string shidString = HttpContext.Current.Request.QueryString["shid"];
                if (!string.IsNullOrEmpty(shidString))
                {
                    int shid;
                    SubHomeCollection subHomes = _categoryService.GetSubHomesBySiteId(page.SiteId);
                    if (int.TryParse(shidString, out shid))
                    {
                        SubHome subhome = subHomes.FirstOrDefault(s => s.Id == shid);
                        if (subhome != null)
                        {
                            // Example: TitlePrefix "Buy", shid=5 naming sub-home "Lab", Title
                            // "Pumps", TitleSuffix "Store" gives "Buy Lab Pumps Store". Without a
                            // suffix the result keeps a trailing space, "Buy Lab Pumps ".
                            title.Append(subhome.DisplayName + " ");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(page.DefaultTitlePrefix))
                {
                    title.Append(page.DefaultTitlePrefix + " ");
                }

                title.Append(_settings.Title + " ");
                if (!string.IsNullOrEmpty(page.TitleSuffix))
                {
                    title.Append(page.TitleSuffix);
                }
                // Published through SiteContext properties, not returned, so whatever renders the
                // page title reads it from there.
                SiteContext.Current.Properties["PrimaryPageTitle"] = title.ToString();
            }
        }

        /// <summary>
        /// Returns a "Search By" label followed by a radio list of aspects, or an empty string when
        /// the search category has no aspects, so a bare Keywords option is never shown alone.
        /// </summary>
        public string RenderSearchAspects()
        {
            string searchAspectsHtml = string.Empty;

            CategorySearchAspectCollection searchAspectsCollection = _searchCategoryService.GetSearchAspectsByCategoryId(_settings.SearchCategory.Id);
            if (searchAspectsCollection.Count > 0)
            {
                using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                    {
                        Dictionary<int, string> searchAspects = new Dictionary<int, string>();
                        // Id 0 is reserved for keyword search. Aspect ids must be distinct and
                        // nonzero, because Dictionary.Add throws on a repeated key.
                        searchAspects.Add(0, "Keywords");
                        foreach (CategorySearchAspect aspect in searchAspectsCollection)
                        {
                            searchAspects.Add(aspect.Id, aspect.AspectName);
                        }

                        // The label's for attribute names "said", the same name every radio input
                        // gets in RenderRadioOption, which ties the label to that group.
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.For, "said");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchBy");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                        htmlWriter.Write("Search By");
                        htmlWriter.RenderEndTag();

                        // Options are written in the order the dictionary enumerates them, which
                        // puts Keywords first when entries were only added. Example: aspects {3:
                        // "Name", 7: "Part"} give radio values 0, 3, 7.
                        RenderRadioOptionList(htmlWriter, searchAspects);

                        searchAspectsHtml = txtWriter.ToString();
                    }
                }
            }

            return searchAspectsHtml;
        }

        /// <summary>
        /// AddAttribute calls queue attributes for the next RenderBeginTag, so each attribute call
        /// must come right before the tag it belongs to. Each option becomes li &gt; label &gt;
        /// (input + span), and that label closes at the second-to-last end tag in the loop.
        /// </summary>
        private void RenderRadioOptionList(HtmlTextWriter txtWriter, Dictionary<int, string> options)
        {
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "inputs-list");
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (KeyValuePair<int, string> option in options)
            {
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                txtWriter.RenderBeginTag(HtmlTextWriterTag.Label);
                // Keys are formatted with the invariant culture so the submitted radio value is a
                // plain integer string whatever the current culture.
                RenderRadioOption(txtWriter, option.Key.ToString(CultureInfo.InvariantCulture), option.Value);
                txtWriter.RenderEndTag();
                txtWriter.RenderEndTag();
            }

            txtWriter.RenderEndTag();
        }

        /// <summary>
        /// All inputs share the name "said", so a browser allows only one aspect to be selected,
        /// and the selected id is what a form submit sends.
        /// </summary>
        private void RenderRadioOption(HtmlTextWriter txtWriter, string optionValue, string optionName)
        {
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchAspect");
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Name, "said");
            txtWriter.AddAttribute(HtmlTextWriterAttribute.Value, optionValue);
            txtWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            txtWriter.RenderEndTag();

            txtWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            txtWriter.Write(optionName);
            txtWriter.RenderEndTag();
        }

        /// <summary>
        /// Decides whether the vendor list gets a text filter box. Defaults to false when the
        /// FilterVendors parameter is missing, empty or not a valid Boolean string.
        /// </summary>
        public bool GetVendorFilterFilteringStatus()
        {
            bool filterVendors = false;
            CategoryParameter categoryParameter = _categoryService.GetCategoryParameter(_settings.SearchCategory.Id, ParameterType.FilterVendors);
            bool displayFlag;
            if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue) && bool.TryParse(categoryParameter.ParameterValue, out displayFlag))
            {
                filterVendors = displayFlag;
            }
            return filterVendors;
        }

        /// <summary>
        /// Render vendor filter control
        /// </summary>
        /// <param name="show">show the control or not</param>
        /// <returns>Return the html string</returns>
        public string RenderVendorFilter(bool show)
        {
            string vendorFilterHtml = string.Empty;

            if (GetVendorFilterDisplayStatus())
            {
                bool showFilter = GetVendorFilterFilteringStatus();

                VendorCollection filteredVendors = null;
                const string key = "SearchPanelVendorIds";
                // A stored vendor id list takes precedence over a fresh search. If the key exists
                // but holds null, filteredVendors stays null and RenderVendorList returns an empty
                // string.
                if (SiteContext.Current.Properties.ContainsKey(key))
                {
                    object searchVendorIdsObj = SiteContext.Current.Properties[key];
                    if (searchVendorIdsObj != null)
                    {
                        // The stored value is turned into a string and handed to GetVendorsByIds,
                        // so it is expected in the same comma-separated form that
                        // SearchUniqueVendors builds.
                        string vendorIds = searchVendorIdsObj.ToString();
                        var productService = ServiceFactory.CreateService<ProductService>();
                        filteredVendors = productService.GetVendorsByIds(vendorIds);
                    }
                }
                else
                {
                    filteredVendors = SearchUniqueVendors();
                }

                vendorFilterHtml = RenderVendorList(filteredVendors, show, showFilter);
            }

            return vendorFilterHtml;
        }

        /// <summary>
        /// Runs an aggregation search with the current panel criteria to find which vendors have
        /// matching results, then loads those vendors as entities.
        /// </summary>
        private VendorCollection SearchUniqueVendors()
        {
            var aspectContents = _searchCategoryService.GetSearchAspectContentsBySearchAspectId(_settings.SearchAspectId);
            var searchOptions = _searchCategoryService.GetSearchOptions(_settings.SearchOptionIds);

            CategorySearchInformation information = new CategorySearchInformation();
            information.Index = SiteContext.Current.Site.Code;
            information.SearchText = _settings.SearchText;
            information.Size = 1000;
            information.FilterVendorIds = null;
            information.CompletenessMultiplier = 1d;
            information.BusinessValueMultiplier = 1d;
            information.EnableShowInMatrixFilter = false;
            // Results are scoped to the signed-in user's country unless the settings disable
            // localization, in which case Country is cleared.
            information.Country = SiteContext.Current.CurrentUser.Country;

            if (_settings.IsLocalizationDisabled)
            {
                information.Country = null;
            }

            information.Category = _settings.SearchCategory;
            information.AspectContents.AddRange(aspectContents);
            information.SearchOptions.AddRange(searchOptions);

            // Each bucket's Term is treated as a vendor id.
            List<AggregationBucketDocument> uniqueVendorIdCollection = _searchService.SearchUniqueVendors(information);

            StringBuilder clientVendorIds = new StringBuilder();
            foreach (AggregationBucketDocument document in uniqueVendorIdCollection)
            {
                // Builds a comma-joined id list. Example: buckets with terms 12 and 40 produce
                // "12,40," and the trailing comma is then dropped to give "12,40". No buckets
                // leave an empty string, which is still passed to GetVendorsByIds.
                clientVendorIds.Append(document.Term.ToString(CultureInfo.InvariantCulture));
                clientVendorIds.Append(",");
            }

            if (clientVendorIds.Length > 0)
            {
                // Remove last ',' character
                clientVendorIds.Remove(clientVendorIds.Length - 1, 1);
            }

            return _productService.GetVendorsByIds(clientVendorIds.ToString());
        }

        /// <summary>
        /// Produces div.filters-set.vendor-list holding an inner div and, after it, an empty
        /// div.selected-vendors. The inner div contains a "Companies" heading, the Apply Changes
        /// link, and div.filters.collapse with the optional filter box and the vendor ul. An empty
        /// string is returned when vendors is null or empty.
        /// </summary>
        private string RenderVendorList(VendorCollection vendors, bool show, bool showFilter)
        {
            string vendorFilterHtml = string.Empty;
            if (vendors != null && vendors.Count > 0)
            {
                using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                    {
                        // Wrapping Div
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filters-set vendor-list");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        string innerDivClasses = "inner";
                        if (show)
                        {
                            innerDivClasses += " " + "show";
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, innerDivClasses);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        const string Title = "Companies";
                        RenderSearchGroupHeading(htmlWriter, Title, Title);

                        RenderApplyChangesLink(htmlWriter);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filters collapse");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        // The text box id "vendorFilter" and the ".vendors-list li" selector in
                        // the onclick handler must stay in step with the ids and classes rendered
                        // here and in the list below. Changing one without the other breaks the
                        // clear button.
                        if (showFilter)
                        {
                            // Render Filter input
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorFilterControls");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "vendorFilter");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "textbox");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                            htmlWriter.RenderEndTag();

                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "vendorFilterClear");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, "vendorFilterClear");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterClear");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Clear Vendor Filter");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "VP.SearchCategory.SearchTool.ClearFilter($('#vendorFilter'), $('.vendors-list li'));");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                            htmlWriter.Write("X");
                            htmlWriter.RenderEndTag();
                            // This closes div.vendorFilterControls; the input and the anchor were
                            // already closed.
                            htmlWriter.RenderEndTag();
                        }

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "option-list vendors-list");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                        // Vendors are sorted by name before rendering. Each anchor gets id "vid_"
                        // plus the vendor id, for example "vid_40", and the class "vendor".
                        var orderedVendors = vendors.OrderBy(v => v.Name);
                        const string Name = "vendor";

                        foreach (var vendor in orderedVendors)
                        {
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                            string vendorId = "vid_" + vendor.Id.ToString(CultureInfo.InvariantCulture);

                            RenderAnchorTag(htmlWriter, vendorId, vendor.Name, vendor.Name, "#", Name);

                            htmlWriter.RenderEndTag();
                        }

                        // These close, in order, the vendor ul, div.filters.collapse and the inner
                        // div. That leaves div.selected-vendors as a sibling of the inner div
                        // inside the outer wrapper.
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected-vendors");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderEndTag();

                        vendorFilterHtml = txtWriter.ToString();
                    }
                }
            }

            return vendorFilterHtml;
        }

        /// <summary>
        /// Writes hidden inputs carrying the current search state so page script can read it by
        /// element id. Despite its name, it only renders markup and sets nothing.
        /// </summary>
        public string SetSearchCategoryInformation(string categoryUrl)
        {
            string panelHtml = string.Empty;

            // Prepare search options list
            List<string> searchOptions = new List<string>();
            if (!string.IsNullOrEmpty(_settings.SearchOptionIds))
            {
                // Normalises the option id list: entries that are not integers are dropped, each
                // number is written in canonical form and repeats are kept once. Example: "3,
                // 3,x,007" gives "3,7", since int.TryParse accepts surrounding spaces by default.
                foreach (string strOpt in _settings.SearchOptionIds.Split(','))
                {
                    int opt;
                    if (int.TryParse(strOpt, out opt) && !searchOptions.Contains(opt.ToString(CultureInfo.InvariantCulture)))
                    {
                        searchOptions.Add(opt.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnCategoryUrl");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, categoryUrl);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    string searchOptionsStr = string.Join(",", searchOptions.ToArray());

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnSearchOptions");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, searchOptionsStr);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnSearchText");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.SearchText);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnSearchAspect");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.SearchAspectId.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnVendorIds");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.VendorIds);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnCategoryId");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.Category.Id.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnSearchCategoryId");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.SearchCategory.Id.ToString(CultureInfo.InvariantCulture));
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnEnableProgressive");
                    // Lower-casing turns the Boolean's "True"/"False" text into "true"/"false" for
                    // script use.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.IsProgressiveEnabled.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnContentType");
                    // The value's name is written lower-cased.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _settings.SearchPanelContentType.ToString().ToLowerInvariant());
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlWriter.RenderEndTag();

                    panelHtml = txtWriter.ToString();
                }
            }

            return panelHtml;
        }

        /// <summary>
        /// Works out the panel title and stores it back into _settings.Title, so later calls such
        /// as BuildPrimaryPageTitle see the result.
        /// </summary>
        public string DisplaySearchPanelTitle()
        {
            string title = string.Empty;
            // A blank title falls back first to the category's MetaSearchTitle parameter, then to
            // the search category name.
            if (string.IsNullOrEmpty(_settings.Title))
            {
                CategoryParameter categoryParameter = _categoryService.GetCategoryParameter(_settings.SearchCategory.Id, ParameterType.MetaSearchTitle);

                if (categoryParameter != null && !string.IsNullOrEmpty(categoryParameter.ParameterValue))
                {
                    _settings.Title = categoryParameter.ParameterValue;
                }
                else
                {
                    _settings.Title = _settings.SearchCategory.Name;
                }
            }

            // A generated matrix title replaces any title from the step above whenever matrix
            // option ids or search text are present. Otherwise the existing title is returned
            // unchanged.
            if (!string.IsNullOrEmpty(_settings.MatrixTitleSearchOptionsIds) || !string.IsNullOrEmpty(_settings.SearchText))
            {
                // get selected search option terms
                SearchOptionCollection selectedSearchOptions = _searchCategoryService.GetSearchOptions(_settings.MatrixTitleSearchOptionsIds);

                // get search adjective token
                CategoryParameter searchAdjectiveParameter = _categoryService.GetCategoryParameter(_settings.SearchCategory.Id, ParameterType.SearchAdjectiveToken);
                string searchAdjectiveToken = string.Empty;
                if (searchAdjectiveParameter != null && !string.IsNullOrEmpty(searchAdjectiveParameter.ParameterValue))
                {
                    searchAdjectiveToken = searchAdjectiveParameter.ParameterValue;
                }

                // get additional vendor information
                string filteredVendorIds = HttpContext.Current.Request.QueryString["vids"];
                VendorCollection vendors = null;
                if (!string.IsNullOrWhiteSpace(filteredVendorIds))
                {
                    vendors = _productService.GetVendorsByIds(filteredVendorIds);
                }

                // check 'IncludeSearchAspectTermsInMatrixTitle'
                CategoryParameter searchAspectTermsInTitleflag = _categoryService.GetCategoryParameter(_settings.Category.Id, ParameterType.IncludeSearchAspectTermsInMatrixTitle);
                bool includeSearchAspect = true;
                if (searchAspectTermsInTitleflag != null && !string.IsNullOrEmpty(searchAspectTermsInTitleflag.ParameterValue))
                {
                    // Aspect terms are included by default. A present but non-Boolean value makes
                    // bool.Parse throw a FormatException.
                    includeSearchAspect = bool.Parse(searchAspectTermsInTitleflag.ParameterValue);
                }

                // build search panel title
                title = _searchCategoryService.BuildMatrixTitle(searchAdjectiveToken, _settings.SearchCategory, selectedSearchOptions, vendors, _settings.SearchText, _settings.SearchAspectId, includeSearchAspect);
                _settings.Title = title;
            }
            else
            {
                title = _settings.Title;
            }

            return title;
        }

        /// <summary>
        /// Attributes are only emitted when non-empty, apart from href, which is always set. The
        /// label is passed straight to Write, so any encoding must already be done by the caller,
        /// as RenderFilterHtml does.
        /// </summary>
        public void RenderAnchorTag(HtmlTextWriter textWriter, string id, string title, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);

            if (!string.IsNullOrEmpty(id))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Id, id);
            }

            if (!string.IsNullOrEmpty(title))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
            }

            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }

            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            textWriter.Write(label);
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders nothing when title is empty; description becomes the heading's title attribute.
        /// </summary>
        public void RenderSearchGroupHeading(HtmlTextWriter txtWriter, string title, string description)
        {
            if (!string.IsNullOrEmpty(title))
            {
                txtWriter.AddAttribute(HtmlTextWriterAttribute.Title, description);
                txtWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                txtWriter.Write(title);
                txtWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Passes an empty title so the anchor gets no title attribute, only id "apply-changes-id"
        /// and class "apply-changes".
        /// </summary>
        public void RenderApplyChangesLink(HtmlTextWriter textWriter)
        {
            string id = String.Concat("apply-changes-id");
            string classes = "apply-changes";
            string label = "Apply Changes";

            RenderAnchorTag(textWriter, id, string.Empty, label, "#", classes);
        }

        /// <summary>
        /// The vendor filter shows by default unless the EnableVendorsFilter parameter holds a
        /// valid false. It is always hidden when SiteContext reports no search results, whatever
        /// the parameter says.
        /// </summary>
        private bool GetVendorFilterDisplayStatus()
        {
            bool displayFilter = true;
            CategoryParameter vendorFilterParameter = _categoryService.GetCategoryParameter(_settings.SearchCategory.Id, ParameterType.EnableVendorsFilter);
            bool displayFlag;
            if (vendorFilterParameter != null && !string.IsNullOrEmpty(vendorFilterParameter.ParameterValue) && bool.TryParse(vendorFilterParameter.ParameterValue, out displayFlag))
            {
                displayFilter = displayFlag;
            }

            if (!SiteContext.Current.IsSearchResultsExist)
            {
                displayFilter = false;
            }

            return displayFilter;
        }

        /// <summary>
        /// Starts from the search category's OverridePageTitle parameter, defaulting to false when
        /// it is missing or not a valid Boolean.
        /// </summary>
        private bool OverridePageTitle()
        {
            bool overrideFlag = false;

            CategoryParameter p = _categoryService.GetCategoryParameter(_settings.SearchCategory.Id, ParameterType.OverridePageTitle);
            if (p != null && !string.IsNullOrEmpty(p.ParameterValue))
            {
                bool flag;
                if (bool.TryParse(p.ParameterValue, out flag))
                {
                    overrideFlag = flag;
                }
            }

            if ((_settings.Category.IsSearchCategory == false && overrideFlag) || _settings.Category.AutoGenerated)
            {
                overrideFlag = false;
                CategoryParameter override2 = _categoryService.GetCategoryParameter(_settings.Category.Id, ParameterType.OverrideCategoryPageTitle);
                if (override2 != null && !string.IsNullOrEmpty(override2.ParameterValue))
                {
                    bool flag;
                    if (bool.TryParse(override2.ParameterValue, out flag))
                    {
                        overrideFlag = flag;
                    }
                }
            }

            return overrideFlag;
        }

        private bool HasSearchParameters()
        {
            bool displayApplyChangesLink = false;
            if (!string.IsNullOrEmpty(_settings.SearchText) || !string.IsNullOrEmpty(_settings.SearchOptionIds))
            {
                displayApplyChangesLink = true;
            }

            return displayApplyChangesLink;
        }

        /// <summary>
        /// Renders a "Selected Filters" block listing chosen search options grouped by search
        /// group, followed by chosen vendors. It returns an empty string when neither option ids
        /// nor vendor ids are set.
        /// </summary>
        public string RenderAppliedFilters(SearchGroupCollection searchGroupCollection)
        {
            string searchGroupHtml = string.Empty;

            const string Title = "Selected Filters";

            bool hasFilters = !string.IsNullOrEmpty(_settings.SearchOptionIds);
            bool hasVendors = !string.IsNullOrEmpty(_settings.VendorIds);

            using (StringWriter txtWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(txtWriter))
                {
                    if (hasFilters || hasVendors)
                    {
                        string groupClass = String.Concat("applied-filters-set category-search-group-0");

                        string innerDivClasses = "inner";
                        innerDivClasses += " " + "show";

                        // The wrapper is written with display:none, so it stays hidden until
                        // something on the client shows it.
                        htmlWriter.AddStyleAttribute("display", "none");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, groupClass);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, innerDivClasses);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        RenderSearchGroupHeading(htmlWriter, Title, Title);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filters collapse");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "applied-filters-list");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                        if (hasFilters)
                        {
                            var searchOptions = _searchCategoryService.GetSearchOptions(_settings.SearchOptionIds);
                            // Groups follow the order of searchGroupCollection and are kept only
                            // if at least one selected option belongs to them. An option whose
                            // group is not in the collection is not shown. Example: options 11 and
                            // 12 in group 2 and option 30 in group 5 give two filterGroup items.
                            List<int> searchGroupIdList = searchOptions.Select(opt => opt.SearchGroupId).Distinct().ToList();
                            var groups = searchGroupCollection.Where(sg => searchGroupIdList.Contains(sg.Id)).ToList();

                            foreach (var group in groups)
                            {
                                // ToDictionary needs unique option ids within a group and throws
                                // on a repeat.
                                var filterOptions = searchOptions.Where(s => s.SearchGroupId == group.Id).ToDictionary(so => so.Id, so => so.Name);

                                RenderFilterHtml(htmlWriter, group.Name, filterOptions, "filterId", "filterOption");
                            }
                        }

                        if (hasVendors)
                        {
                            ProductService productService = ServiceFactory.CreateService<ProductService>();
                            var vendors = productService.GetVendorsByIds(_settings.VendorIds).ToDictionary(v => v.Id, v => v.Name);
                            // Vendors render as one "Companies" group with anchor ids such as
                            // "vendorId_40", and ToDictionary needs unique vendor ids.
                            RenderFilterHtml(htmlWriter, "Companies", vendors, "vendorId", "vendorFilter");
                        }

                        // These close the list, div.filters.collapse, the inner div and the hidden
                        // wrapper, matching the four begin tags above.
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();

                        searchGroupHtml = txtWriter.ToString();
                    }
                }
            }

            return searchGroupHtml;
        }

        /// <summary>
        /// Writes one li.filterGroup holding a "Name: " paragraph and a div of span-wrapped
        /// anchors. Each anchor id is keyPrefix, an underscore and the option key, and each anchor
        /// uses optionCss as its class.
        /// </summary>
        private void RenderFilterHtml(HtmlTextWriter htmlWriter, string groupName, Dictionary<int, string> options, string keyPrefix, string optionCss)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterGroup");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.P);
            // Names are HTML-decoded and then encoded once, because HtmlTextWriter.Write outputs
            // text unencoded. Stored entities then show as characters.
            htmlWriter.Write(HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(groupName)) + ": ");
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "filterGroupOptions");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            foreach (var option in options)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);

                string key = keyPrefix + "_" + option.Key.ToString(CultureInfo.InvariantCulture);
                // The decoded value is passed as the anchor's title attribute, while the label is
                // encoded once because RenderAnchorTag writes it raw. Example: stored "A &amp; B"
                // and stored "A & B" both decode to "A & B", and both are then written as "A &amp;
                // B".
                var value = HttpUtility.HtmlDecode(option.Value);

                RenderAnchorTag(htmlWriter, key, value, HttpUtility.HtmlEncode(value), "#", optionCss);

                htmlWriter.RenderEndTag();
            }

            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }
    }
}
