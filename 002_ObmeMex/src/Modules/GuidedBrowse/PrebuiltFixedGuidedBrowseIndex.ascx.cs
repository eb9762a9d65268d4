/*
 * Builds an HTML index of fixed guided browse entries for the category named by the "catid" query
 * value, and writes it into one Literal. During Init, PopulateEntitiesFromQueryString loads the
 * category's fixed guided browse records and parses its product directory mapping parameter into
 * _productDirectoryMappings. During Load, RenderFixedGuidedBrowseIndex walks the loaded records
 * and picks one of five nested list layouts for each, based on the list types of its primary and
 * secondary search groups. Every layout shares the same link builders and anchor renderers. The
 * last qualifying record's category is kept in _category, which GetContentMetadata later reads to
 * pass on a NoIndex value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using PrebuiltGuidedBrowseEntity = VerticalPlatform.Core.Data.Entities.PrebuiltGuidedBrowse;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;


namespace ObmeMex.Modules.GuidedBrowse
{
    /// <summary>
    /// A page module that also supplies content metadata, so its output and its metadata both come
    /// from state filled in by the Init and Load handlers.
    /// </summary>
    public class PrebuiltFixedGuidedBrowseIndex : ModuleBase, IContentMetadataProvider
    {
        #region Global Variables


        /// <summary>
        /// Each service below is created once per module instance, when the field initialisers run,
        /// and is reused by every method.
        /// </summary>
        SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
        MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        /// <summary>
        /// Set by RenderFixedGuidedBrowseIndex to the category of the last record it renders;
        /// GetContentMetadata returns null while this is still null.
        /// </summary>
        private Category _category = null;
        /// <summary>
        /// URL of the site's "BrowseCategory" page, computed during Init and used only by the
        /// guided browse branch of BuildAlphabeticalIndexLink.
        /// </summary>
        private string _browseCategoryPageUrl;

        /// <summary>
        /// Records added in the order their ids appear in the category parameter; the index is
        /// rendered in that same order.
        /// </summary>
        private FixedGuidedBrowseInformationCollection _fixedGuidedBrowseInfo = new FixedGuidedBrowseInformationCollection();

        /// <summary>
        /// Selects which branch BuildAlphabeticalIndexLink takes: a non-null value builds guided
        /// browse URLs from the BrowseCategory page, and null builds fixed guided browse URLs.
        /// </summary>
        private GuidedBrowseInformation _matchingGuidedBrowse = null;
        /// <summary>
        /// Starts false, so the module is not reported empty before Load;
        /// RenderFixedGuidedBrowseIndex sets it true and clears it only when at least one record
        /// qualifies.
        /// </summary>
        private bool _isEmpty = false;
        /// <summary>
        /// Keyed by fixed guided browse id, then by a comma-joined list of option ids, giving the
        /// suffix appended to "move_" in a list item's class.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> _productDirectoryMappings = new Dictionary<int, Dictionary<string, string>>();

        protected Literal ltlFixedGuidedBrowseIndex;
        #endregion


        /// <summary>
        /// Reports the flag set during rendering, so it is only meaningful once OnLoad has run.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        #region Events
        /// <summary>
        /// Loads the data during Init so that it is ready before OnLoad renders; the elapsed time
        /// is logged under "Init".
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            base.OnInit(e);

            PopulateEntitiesFromQueryString();

            timer.Stop();
            LogTime((int)timer.ElapsedMilliseconds, "Init");
        }

        /// <summary>
        /// Renders the index and then updates dependent modules, timing both steps together and
        /// logging the result under "Load".
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            base.OnLoad(e);

            RenderFixedGuidedBrowseIndex();
            UpdateDependentModules();
            timer.Stop();
            LogTime((int)timer.ElapsedMilliseconds, "Load");
        }
        #endregion


        #region Functions

        /// <summary>
        /// Gets entities from database rows in querystring
        /// </summary>
        private void PopulateEntitiesFromQueryString()
        {
            // A missing or non-numeric catid skips all loading, leaving both collections empty,
            // but the BrowseCategory URL below is still resolved.
            string catId = Request.QueryString["catid"];
            int catIdInt;
            if (!string.IsNullOrEmpty(catId) && Int32.TryParse(catId, out catIdInt))
            {
                Category category = _categoryService.GetById(catIdInt);
                // A numeric catid with no matching category leaves the collection empty, so the
                // module renders as empty.
                if (category != null && !category.IsSearchCategory)
                {

                    // The parameter holds a comma-separated list of fixed guided browse ids; each
                    // id costs one service call to load its public-page information.
                    CategoryParameter searchPages = _categoryService.GetCategoryParameter(category.Id, ParameterType.CategoryFixedGuidedBrowsePermutations);
                    if (searchPages != null && !string.IsNullOrEmpty(searchPages.ParameterValue))
                    {
                        foreach (int fixedGuidedBrowseId in StringHelper.GetIntegerListFromCommaSeparatedList(searchPages.ParameterValue))
                        {
                            _fixedGuidedBrowseInfo.Add(_searchCategoryService.GetFixedGuidedBrowseInformationForPublicPage(fixedGuidedBrowseId));
                        }
                        SetMatchingGuidedBrowse();
                    }

                    // The mapping value has the form "id;perm,perm|id;perm,...", where each perm
                    // is "a-b-c:x:y". For example, "12;3-5:7:9" stores key "3,5" under id 12 with
                    // value "7_9", which later renders as class "move_7_9".
                    CategoryParameter productDirectoryMappings = _categoryService.GetCategoryParameter(category.Id, ParameterType.ProuctDirectoryMapping);
                    if (productDirectoryMappings != null && !string.IsNullOrEmpty(productDirectoryMappings.ParameterValue))
                    {
                        foreach (string fgb in productDirectoryMappings.ParameterValue.Split('|'))
                        {
                            string[] fgbInfo = fgb.Split(';');
                            // Segments that do not split into exactly an id part and a permutation
                            // part are skipped; the id part must parse as an integer.
                            if (fgbInfo.Length == 2)
                            {
                                int fgbId = int.Parse(fgbInfo[0]);
                                string[] permutations = fgbInfo[1].Split(',');

                                if (permutations.Length > 0)
                                {
                                    foreach (string prdMapData in permutations)
                                    {
                                        string[] permumationInfo = prdMapData.Split(':');
                                        // Only permutations with exactly three colon-separated
                                        // fields are used; others are ignored.
                                        if (permumationInfo.Length == 3)
                                        {
                                            // Turning '-' into ',' makes the key comparable with
                                            // the comma-joined, sorted option path that the
                                            // renderers look up. The ids in the key must therefore
                                            // already be in ascending order to match.
                                            permumationInfo[0] = permumationInfo[0].Replace('-', ',');


                                            // Each key must be unique within one fixed guided
                                            // browse id, because Dictionary.Add rejects a key that
                                            // is already present.
                                            if (_productDirectoryMappings.ContainsKey(fgbId))
                                            {
                                                _productDirectoryMappings[fgbId].Add(permumationInfo[0], permumationInfo[1] + "_" + permumationInfo[2]);
                                            }
                                            else
                                            {
                                                _productDirectoryMappings.Add(fgbId,
                                                                              new Dictionary<string, string>
                                                                                  {
                                                                                      {permumationInfo[0], permumationInfo[1] + "_" + permumationInfo[2]}
                                                                                  });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The BrowseCategory page is looked up for the current site on every request, whatever
            // catid holds.
            var page = _siteService.GetPage(SiteId, "BrowseCategory");
            _browseCategoryPageUrl = GenerateNavigateUrl(ContentType.Page, page.Id);
        }

        /// <summary>
        /// Writes each qualifying record as its own ul.fgbList block. A record qualifies when it is
        /// enabled, prebuilt and has at least one primary search group.
        /// </summary>
        private void RenderFixedGuidedBrowseIndex()
        {
            _isEmpty = true;
            // With no records loaded, the Literal is left untouched and _isEmpty stays true.
            if (_fixedGuidedBrowseInfo.Count > 0)
            {
                using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter writer = new HtmlTextWriter(stringWriter))
                    {
                        foreach (FixedGuidedBrowseInformation fixedGuidedBrowseInfo in _fixedGuidedBrowseInfo)
                        {
                            if (fixedGuidedBrowseInfo.FixedGuidedBrowse.Enabled &&
                                fixedGuidedBrowseInfo.FixedGuidedBrowse.Prebuilt &&
                                fixedGuidedBrowseInfo.PrimarySearchGroups.Count > 0)
                            {
                                _isEmpty = false;

                                // Overwritten on each qualifying record, so after the loop it
                                // holds the category of the last one rendered.
                                _category = fixedGuidedBrowseInfo.Category;
                                writer.AddAttribute(HtmlTextWriterAttribute.Class, "fgbList");
                                writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                                RenderPrimaryAndSecondaryNavigationLevels(writer, fixedGuidedBrowseInfo);

                                writer.RenderEndTag();
                            }
                        }

                        // The Literal receives the whole buffered output at once, even when no
                        // record qualified, in which case the text is empty.
                        this.ltlFixedGuidedBrowseIndex.Text = stringWriter.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a layout from the first primary group's list type and, when secondary groups
        /// exist, from the first secondary group's list type. Alphabet primaries take one of two
        /// alphabet layouts. Selection primaries take one of three layouts depending on the
        /// secondary group. Any other combination leaves an empty inner ul.
        /// </summary>
        private void RenderPrimaryAndSecondaryNavigationLevels(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            // Callers guarantee at least one primary group, so index 0 is always present here.
            ListType primaryListType = fixedGuidedBrowseInfo.PrimarySearchGroups[0].GuidedBrowseSearchGroup.ListType;
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            if (primaryListType == ListType.Alphabet)
            {
                if (fixedGuidedBrowseInfo.SecondarySearchGroups.Count == 0)
                {
                    RenderPrimaryAlphabetNavigation(htmlWriter, fixedGuidedBrowseInfo);
                }
                else
                {
                    RenderPrimaryAlphabetSecondarySearchOptionListNavigation(htmlWriter, fixedGuidedBrowseInfo);
                }
            }
            else if (primaryListType == ListType.Selection)
            {
                if (fixedGuidedBrowseInfo.SecondarySearchGroups.Count == 0)
                {
                    RenderPrimarySearchOptionListNavigation(htmlWriter, fixedGuidedBrowseInfo);
                }
                else if (fixedGuidedBrowseInfo.SecondarySearchGroups[0].GuidedBrowseSearchGroup.ListType == ListType.Selection)
                {
                    RenderPrimarySearchOptionListSecondarySearchOptionListNavigation(htmlWriter, fixedGuidedBrowseInfo);
                }
                else if (fixedGuidedBrowseInfo.SecondarySearchGroups[0].GuidedBrowseSearchGroup.ListType == ListType.Alphabet)
                {
                    RenderPrimarySearchOptionListSecondaryAlphabetNavigation(htmlWriter, fixedGuidedBrowseInfo);
                }
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders one link per starting character that has prebuilt entries, using all entries for
        /// this fixed guided browse, since the empty string passes no option filter.
        /// </summary>
        private void RenderPrimaryAlphabetNavigation(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            int searchGroupId = fixedGuidedBrowseInfo.PrimarySearchGroups[0].GuidedBrowseSearchGroup.SearchGroupId;
            PrebuiltGuidedBrowseCollection prebuiltGuidedBrowses = _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.Fixed, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, string.Empty);
            // The 27 buckets are "#" followed by A to Z; no other characters are checked, so
            // entries starting with any other character are not shown.
            char[] alphaArray = ("#" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ").ToCharArray();
            foreach (char alpha in alphaArray)
            {
                // The entries for one character are sorted by RangeIndex; the lowest supplies the
                // start name and the highest supplies the end name of the displayed range.
                PrebuiltGuidedBrowseEntity first = prebuiltGuidedBrowses.Where(x => x.StartCharacter == alpha.ToString()).OrderBy(x => x.RangeIndex).FirstOrDefault();
                PrebuiltGuidedBrowseEntity last = prebuiltGuidedBrowses.Where(x => x.StartCharacter == alpha.ToString()).OrderByDescending(x => x.RangeIndex).FirstOrDefault();
                if (first != null && last != null)
                {
                    string indexDIVContentText = string.Empty;
                    // Only the first word of each option name is shown. For example, "Apple Corp"
                    // and "Azure Ltd" give "Apple - Azure", and the option name becomes "A (Apple
                    // - Azure)".
                    string firstSearchOptionName = first.StartSearchOptionName.Split(' ')[0].ToString();
                    string lastSearchOptionName = last.EndSearchOptionName.Split(' ')[0].ToString();
                    // When the range starts and ends on the same option, a single name is shown
                    // instead of "X - X".
                    if (first.StartSearchOptionId == last.EndSearchOptionId)
                    {
                        indexDIVContentText = firstSearchOptionName;
                    }
                    else
                    {
                        indexDIVContentText = firstSearchOptionName + " - " + lastSearchOptionName;
                    }

                    string alphaString = alpha.ToString();
                    // "#" becomes "num" for the URL, while the visible label keeps "#".
                    if (alphaString[0] == '#')
                        alphaString = "num";

                    SearchOptionCollection searchOptions = new SearchOptionCollection();
                    // A temporary, unsaved option carries the range label and the primary group
                    // id, so the title builder can format it like a real option.
                    SearchOption so = new SearchOption();
                    so.Name = alpha.ToString() + " (" + indexDIVContentText + ")";
                    so.SearchGroupId = searchGroupId;
                    searchOptions.Add(so);

                    string linkText = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);
                    // An empty option collection is passed, so the link carries only the character
                    // selection and no chosen options.
                    string url = BuildAlphabeticalIndexLink(alphaString, new SearchOptionCollection(), fixedGuidedBrowseInfo);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    RenderFirstLevelFGBLink(htmlWriter, linkText, url, fixedGuidedBrowseInfo);
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// First builds a start-to-end range for each starting character from all prebuilt entries.
        /// It then files each secondary option permutation under every character for which that
        /// permutation has prebuilt entries. Each character with at least one permutation becomes a
        /// non-link heading with a nested list of permutation links.
        /// </summary>
        private void RenderPrimaryAlphabetSecondarySearchOptionListNavigation(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            int primarySearchGroupId = fixedGuidedBrowseInfo.PrimarySearchGroups[0].GuidedBrowseSearchGroup.SearchGroupId;
            PrebuiltGuidedBrowseCollection allGuidedBrowses = _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.Fixed, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, string.Empty);
            // Each returned string is a comma-separated list of option ids, forming one
            // combination of the secondary groups' options.
            List<string> secondaryPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutations(fixedGuidedBrowseInfo.SecondarySearchGroups.ToList());


            // prebuild secondary search options
            Dictionary<string, KeyValuePair<PrebuiltGuidedBrowseEntity, List<SearchOptionCollection>>> alphaRangeGroups = new Dictionary<string, KeyValuePair<PrebuiltGuidedBrowseEntity, List<SearchOptionCollection>>>();
            char[] alphaArray = ("#" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ").ToCharArray();
            foreach (char alpha in alphaArray)
            {
                PrebuiltGuidedBrowseEntity first = allGuidedBrowses.Where(x => x.StartCharacter == alpha.ToString()).OrderBy(x => x.RangeIndex).FirstOrDefault();
                PrebuiltGuidedBrowseEntity last = allGuidedBrowses.Where(x => x.StartCharacter == alpha.ToString()).OrderByDescending(x => x.RangeIndex).FirstOrDefault();
                if (first != null && last != null)
                {
                    PrebuiltGuidedBrowseEntity prebuiltGuidedBrowse = new PrebuiltGuidedBrowseEntity();
                    prebuiltGuidedBrowse.StartCharacter = alpha.ToString();
                    prebuiltGuidedBrowse.StartSearchOptionName = first.StartSearchOptionName;
                    prebuiltGuidedBrowse.EndSearchOptionName = last.EndSearchOptionName;
                    prebuiltGuidedBrowse.StartSearchOptionId = first.StartSearchOptionId;
                    prebuiltGuidedBrowse.EndSearchOptionId = last.EndSearchOptionId;
                    alphaRangeGroups.Add(alpha.ToString(), new KeyValuePair<PrebuiltGuidedBrowseEntity, List<SearchOptionCollection>>(prebuiltGuidedBrowse, new List<SearchOptionCollection>()));
                }
            }

            foreach (string ss in secondaryPermutations)
            {
                List<int> path = StringHelper.GetIntegerListFromCommaSeparatedList(ss);
                // Sorting gives one canonical id order, so the same set of options always yields
                // the same path string for lookups.
                path.Sort();
                string pathCommaStr = StringHelper.GetCommaSeparatedString(path);

                SearchOptionCollection searchOptions = _searchCategoryService.GetSearchOptions(pathCommaStr);
                // Only entries with a non-empty AllSearchOptionIds count, and Distinct stops the
                // same permutation being added twice under one character.
                foreach (string s in _searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.Fixed, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, pathCommaStr).Where(x => x.AllSearchOptionIds != string.Empty).Select(x => x.StartCharacter).Distinct().ToList())
                {
                    // Every character found here must already have a bucket, which holds when the
                    // filtered entries are a subset of the unfiltered entries used to build the
                    // buckets.
                    alphaRangeGroups[s].Value.Add(searchOptions);
                }
            }



            // build url
            foreach (KeyValuePair<string, KeyValuePair<PrebuiltGuidedBrowseEntity, List<SearchOptionCollection>>> kvp in alphaRangeGroups)
            {
                // Characters that no secondary permutation reached are left out, even though they
                // have a range.
                if (kvp.Value.Value.Count > 0)
                {
                    string indexDIVContentText = string.Empty;
                    string firstSearchOptionName = kvp.Value.Key.StartSearchOptionName.Split(' ')[0].ToString();
                    string lastSearchOptionName = kvp.Value.Key.EndSearchOptionName.Split(' ')[0].ToString();
                    if (kvp.Value.Key.StartSearchOptionId == kvp.Value.Key.EndSearchOptionId)
                    {
                        indexDIVContentText = firstSearchOptionName;
                    }
                    else
                    {
                        indexDIVContentText = firstSearchOptionName + " - " + lastSearchOptionName;
                    }

                    string alphaString = kvp.Key;
                    if (alphaString[0] == '#')
                        alphaString = "num";

                    SearchOptionCollection searchOptions = new SearchOptionCollection();
                    SearchOption so = new SearchOption();
                    so.Name = kvp.Key + " (" + indexDIVContentText + ")";
                    so.SearchGroupId = primarySearchGroupId;
                    searchOptions.Add(so);

                    string linkText = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    // renderAsLink is false, so the heading is written without an anchor and the
                    // empty link is not used.
                    RenderFirstLevelFGBLink(htmlWriter, linkText, string.Empty, fixedGuidedBrowseInfo, false);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);


                    foreach (SearchOptionCollection searchOption in kvp.Value.Value)
                    {
                        // The number of options in the permutation is passed as the per-page value
                        // of the jump link. For example, a two-option permutation gives "2".
                        int groupIndex = searchOption.Count;
                        string linkText2 = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOption, false);
                        string url = BuildOptionListJumpPageLink(searchOption, alphaString, groupIndex, fixedGuidedBrowseInfo);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        RenderPrimaryAnchorTag(htmlWriter, linkText2, url, string.Empty);
                        htmlWriter.RenderEndTag();
                    }


                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();

                }
            }
        }

        /// <summary>
        /// Renders one link per primary option permutation that has valid prebuilt entries, with no
        /// nested level.
        /// </summary>
        private void RenderPrimarySearchOptionListNavigation(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            int fgbId = fixedGuidedBrowseInfo.FixedGuidedBrowse.Id;
            List<string> primaryPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutations(fixedGuidedBrowseInfo.PrimarySearchGroups.ToList());
            foreach (string primaryPermutation in primaryPermutations)
            {
                List<int> path = StringHelper.GetIntegerListFromCommaSeparatedList(primaryPermutation);
                path.Sort();
                string pathCommaStr = StringHelper.GetCommaSeparatedString(path);
                // Permutations with no valid prebuilt entries for their sorted path are skipped
                // entirely.
                if (_searchCategoryService.GetValidPrebuiltFixedGuidedBrowsesWithOptions(GuidedBrowseType.Fixed, fgbId, path).Count > 0)
                {
                    SearchOptionCollection searchOptions = _searchCategoryService.GetSearchOptions(pathCommaStr);

                    string linkText = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);
                    string jumpPageLink = string.Empty;
                    // When the record has groups of the None kind, the link goes to the fixed
                    // guided browse page for the options; otherwise it goes to the category matrix
                    // URL.
                    if (fixedGuidedBrowseInfo.NoneSearchGroups.Count > 0)
                    {
                        jumpPageLink = BuildPrimaryOptionLink(searchOptions, fixedGuidedBrowseInfo);
                    }
                    else
                    {
                        jumpPageLink = BuildMatrixLink(searchOptions, fixedGuidedBrowseInfo);
                    }

                    // A mapping entry for this id and path adds a "move_" class. AddAttribute
                    // before RenderBeginTag attaches it to the li that follows, not to the anchor.
                    if (_productDirectoryMappings.ContainsKey(fgbId) && _productDirectoryMappings[fgbId].ContainsKey(pathCommaStr))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "move_" + _productDirectoryMappings[fgbId][pathCommaStr]);
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    RenderFirstLevelFGBLink(htmlWriter, linkText, jumpPageLink, fixedGuidedBrowseInfo);
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Renders each valid primary permutation as a matrix link, then nests a link for each
        /// secondary permutation that, combined with the primary options, still has valid prebuilt
        /// entries.
        /// </summary>
        private void RenderPrimarySearchOptionListSecondarySearchOptionListNavigation(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            List<string> primaryPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutations(fixedGuidedBrowseInfo.PrimarySearchGroups.ToList());
            List<string> secondaryPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutations(fixedGuidedBrowseInfo.SecondarySearchGroups.ToList());

            int fgbId = fixedGuidedBrowseInfo.FixedGuidedBrowse.Id;

            foreach (string primaryPath in primaryPermutations)
            {
                List<int> path = StringHelper.GetIntegerListFromCommaSeparatedList(primaryPath);
                path.Sort();
                string pathCommaStr = StringHelper.GetCommaSeparatedString(path);
                if (_searchCategoryService.GetValidPrebuiltFixedGuidedBrowsesWithOptions(GuidedBrowseType.Fixed, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, path).Count > 0)
                {

                    SearchOptionCollection searchOptions = _searchCategoryService.GetSearchOptions(pathCommaStr);
                    string linkText = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);
                    string jumpPageLink = BuildMatrixLink(searchOptions, fixedGuidedBrowseInfo);

                    if (_productDirectoryMappings.ContainsKey(fgbId) && _productDirectoryMappings[fgbId].ContainsKey(pathCommaStr))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "move_" + _productDirectoryMappings[fgbId][pathCommaStr]);
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    RenderFirstLevelFGBLink(htmlWriter, linkText, jumpPageLink, fixedGuidedBrowseInfo);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    foreach (string secondaryPath in secondaryPermutations)
                    {
                        List<int> secondaryOptions = StringHelper.GetIntegerListFromCommaSeparatedList(secondaryPath);
                        // The secondary ids are merged with the primary ids so that validity is
                        // checked against the full combination.
                        secondaryOptions.AddRange(path);
                        secondaryOptions.Sort(); // in case the options got added out of numerical order
                        string pathStr = StringHelper.GetCommaSeparatedString(secondaryOptions);

                        if (_searchCategoryService.GetValidPrebuiltFixedGuidedBrowsesWithOptions(GuidedBrowseType.Fixed, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, secondaryOptions).Count > 0)
                        {
                            // if we want all searchCategories to be seen, even though all products aren't always related to it
                            if (fixedGuidedBrowseInfo.FixedGuidedBrowse.ExcludePrimaryOptions)
                            {
                                // Except also drops duplicate ids, and keeps the sorted order of
                                // the remaining ones.
                                secondaryOptions = secondaryOptions.Except(path).ToList();
                                pathStr = StringHelper.GetCommaSeparatedString(secondaryOptions);
                            }


                            SearchOptionCollection searchOptions2 = _searchCategoryService.GetSearchOptions(pathStr);
                            string linkText2 = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions2, false);
                            string jumpPageLink2 = string.Empty;
                            if (fixedGuidedBrowseInfo.NoneSearchGroups.Count > 0)
                            {
                                // The per-page value is one less than the option count. For
                                // example, two options give "1", with "all" as the character
                                // selection.
                                int idx = searchOptions2.Count - 1;
                                jumpPageLink2 = BuildOptionListJumpPageLink(searchOptions2, "all", idx, fixedGuidedBrowseInfo);
                            }
                            else
                            {
                                jumpPageLink2 = BuildMatrixLink(searchOptions2, fixedGuidedBrowseInfo);
                            }


                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                            RenderPrimaryAnchorTag(htmlWriter, linkText2, jumpPageLink2, string.Empty);
                            htmlWriter.RenderEndTag();
                        }
                    }

                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Renders each valid primary permutation as a link, and under it a list of
        /// starting-character range links built only from the prebuilt entries that are valid for
        /// that permutation.
        /// </summary>
        private void RenderPrimarySearchOptionListSecondaryAlphabetNavigation(HtmlTextWriter htmlWriter, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            // prebuild alphaRanges
            int secondarySearchGroupId = fixedGuidedBrowseInfo.SecondarySearchGroups[0].GuidedBrowseSearchGroup.SearchGroupId;
            int fgbId = fixedGuidedBrowseInfo.FixedGuidedBrowse.Id;

            List<string> primaryPermutations = _searchCategoryService.GetFixedGuidedBrowsePermutations(fixedGuidedBrowseInfo.PrimarySearchGroups.ToList());
            foreach (string primaryPermutation in primaryPermutations)
            {
                List<int> path = StringHelper.GetIntegerListFromCommaSeparatedList(primaryPermutation);
                path.Sort();
                string pathCommaStr = StringHelper.GetCommaSeparatedString(path);
                // The same result serves as the validity test and as the source of the character
                // ranges below, so no second lookup is needed.
                PrebuiltGuidedBrowseCollection alphaRanges = _searchCategoryService.GetValidPrebuiltFixedGuidedBrowsesWithOptions(GuidedBrowseType.Fixed, fgbId, path);
                if (alphaRanges.Count > 0)
                {
                    SearchOptionCollection searchOptions = _searchCategoryService.GetSearchOptions(pathCommaStr);
                    string linkText = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions, true);
                    // The heading link always goes to the fixed guided browse page for the primary
                    // options, whether or not None groups exist.
                    string jumpPageLink = BuildPrimaryOptionLink(searchOptions, fixedGuidedBrowseInfo);

                    if (_productDirectoryMappings.ContainsKey(fgbId) && _productDirectoryMappings[fgbId].ContainsKey(pathCommaStr))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "move_" + _productDirectoryMappings[fgbId][pathCommaStr]);
                    }
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    RenderFirstLevelFGBLink(htmlWriter, linkText, jumpPageLink, fixedGuidedBrowseInfo);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // A new bucket map is built for each primary permutation, so the ranges shown
                    // reflect only that permutation's entries.
                    Dictionary<string, PrebuiltGuidedBrowseEntity> alphaRangeGroups = new Dictionary<string, PrebuiltGuidedBrowseEntity>();
                    char[] alphaArray = ("#" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ").ToCharArray();
                    foreach (char alpha in alphaArray)
                    {
                        PrebuiltGuidedBrowseEntity first = alphaRanges.Where(x => x.StartCharacter == alpha.ToString()).OrderBy(x => x.RangeIndex).FirstOrDefault();
                        PrebuiltGuidedBrowseEntity last = alphaRanges.Where(x => x.StartCharacter == alpha.ToString()).OrderByDescending(x => x.RangeIndex).FirstOrDefault();
                        if (first != null && last != null)
                        {
                            PrebuiltGuidedBrowseEntity prebuiltGuidedBrowse = new PrebuiltGuidedBrowseEntity();
                            prebuiltGuidedBrowse.StartCharacter = alpha.ToString();
                            prebuiltGuidedBrowse.StartSearchOptionName = first.StartSearchOptionName;
                            prebuiltGuidedBrowse.EndSearchOptionName = last.EndSearchOptionName;
                            prebuiltGuidedBrowse.StartSearchOptionId = first.StartSearchOptionId;
                            prebuiltGuidedBrowse.EndSearchOptionId = last.EndSearchOptionId;
                            alphaRangeGroups.Add(alpha.ToString(), prebuiltGuidedBrowse);
                        }
                    }

                    // renderAlpha...
                    foreach (KeyValuePair<string, PrebuiltGuidedBrowseEntity> kvp in alphaRangeGroups)
                    {
                        string indexDIVContentText = string.Empty;
                        string firstSearchOptionName = kvp.Value.StartSearchOptionName.Split(' ')[0].ToString();
                        string lastSearchOptionName = kvp.Value.EndSearchOptionName.Split(' ')[0].ToString();
                        if (kvp.Value.StartSearchOptionId == kvp.Value.EndSearchOptionId)
                        {
                            indexDIVContentText = firstSearchOptionName;
                        }
                        else
                        {
                            indexDIVContentText = firstSearchOptionName + " - " + lastSearchOptionName;
                        }

                        string alphaString = kvp.Key;
                        if (alphaString[0] == '#')
                            alphaString = "num";

                        SearchOptionCollection searchOptions2 = new SearchOptionCollection();
                        SearchOption so2 = new SearchOption();
                        so2.Name = kvp.Key + " (" + indexDIVContentText + ")";
                        // The temporary option uses the secondary group id, because here the
                        // characters index the secondary group.
                        so2.SearchGroupId = secondarySearchGroupId;
                        searchOptions2.Add(so2);

                        string linkText2 = _searchCategoryService.BuildFixedGuidedBrowseLinkTitle(fixedGuidedBrowseInfo, searchOptions2, false);
                        // The primary options are passed so that the character link keeps the
                        // chosen primary selection.
                        string url = BuildAlphabeticalIndexLink(alphaString, searchOptions, fixedGuidedBrowseInfo);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                        // Unlike the other nested links, these anchors are written without an
                        // inner div.
                        RenderAnchorTag(htmlWriter, linkText2, url, string.Empty);
                        htmlWriter.RenderEndTag();
                    }

                    htmlWriter.RenderEndTag();
                    htmlWriter.RenderEndTag();
                }
            }
        }

        /// <summary>
        /// Builds a URL for a starting-character selection together with option ids, which are
        /// sorted ascending first. For example, ids 8 and 3 give [3,8], a page size of "2" and a
        /// group index of "0".
        /// </summary>
        private string BuildAlphabeticalIndexLink(string indexSelection, SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            string url = string.Empty;
            List<int> allOptions = new List<int>();
            allOptions.AddRange(searchOptions.Select(so => so.Id));
            allOptions.Sort();
            if (_matchingGuidedBrowse != null)
            {
                VerticalPlatform.Core.Data.Entities.GuidedBrowse guidedBrowse = _matchingGuidedBrowse.GuidedBrowse;

                string groupIndex = "0";
                string groupPageSize = allOptions.Count.ToString(CultureInfo.InvariantCulture);
                // The comparison ignores case. An "all" selection drops the page size, group index
                // and options from the guided browse URL.
                if (indexSelection.ToLowerInvariant() == "all")
                {
                    url = UrlHelper.GetGuidedBrowseUrl(_browseCategoryPageUrl, guidedBrowse.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.CategoryId.ToString(CultureInfo.InvariantCulture), indexSelection, null, null, null);
                }
                else
                {
                    url = UrlHelper.GetGuidedBrowseUrl(_browseCategoryPageUrl, guidedBrowse.Id.ToString(CultureInfo.InvariantCulture), guidedBrowse.CategoryId.ToString(CultureInfo.InvariantCulture), indexSelection, groupPageSize, groupIndex, UrlHelper.GenerateSelectedOptionsString(allOptions));
                }
            }
            else
            {
                VerticalPlatform.Core.Data.Entities.FixedGuidedBrowse fgb = fixedGuidedBrowseInfo.FixedGuidedBrowse;
                string groupIndex = string.Empty;
                string groupPageSize = string.Empty;
                // With no options, the page size and group index stay empty strings instead of
                // "0".
                if (allOptions.Count > 0)
                {
                    groupIndex = "0";
                    groupPageSize = allOptions.Count.ToString(CultureInfo.InvariantCulture);
                }
                url = UrlHelper.GetFixedGuidedBrowseUrl(fgb.Id, indexSelection, groupPageSize, groupIndex, UrlHelper.GenerateSelectedOptionsString(allOptions));
            }

            return url;
        }

        /// <summary>
        /// With no options, this returns the category's fixed URL as it is. Otherwise it returns
        /// "/pfu/{fixed url id}/soids/{option ids}/{cleaned category name}/{option names}", with
        /// the ids in the collection's order.
        /// </summary>
        private string BuildMatrixLink(SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            List<int> allSelectedOptions = searchOptions.Select(s => s.Id).ToList();

            // The category must have a fixed URL record, because both of its fields are read
            // without a check.
            FixedUrl fixedUrlForCategory = _fixedUrlService.GetFixedUrl(ContentType.Category, fixedGuidedBrowseInfo.Category.Id);
            string matrixUrl = fixedUrlForCategory.Url;

            if (searchOptions.Count > 0)
            {
                matrixUrl = "/pfu/" + fixedUrlForCategory.Id + "/" + "soids" + "/" + UrlHelper.GenerateSelectedOptionsString(allSelectedOptions) + "/" + UrlHelper.RemoveSpecialCharacters(fixedGuidedBrowseInfo.Category.Name) + "/" + UrlHelper.GenerateSelectedOptionNamesString(allSelectedOptions);
            }

            return matrixUrl;
        }

        /// <summary>
        /// The groupIndex argument is actually sent as the per-page value, while the group index
        /// sent is always "0". This overload takes the record's FixedUrl rather than its id.
        /// </summary>
        private string BuildOptionListJumpPageLink(SearchOptionCollection searchOptions, string startCharacter, int groupIndex, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            string perPage = (groupIndex).ToString(CultureInfo.InvariantCulture);
            List<int> selectedSearchOptionIds = searchOptions.Select(o => o.Id).ToList();
            return UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowseInfo.FixedUrl, startCharacter, perPage, "0", UrlHelper.GenerateSelectedOptionsString(selectedSearchOptionIds));
        }

        /// <summary>
        /// Always requests every character ("all") with a page size of "1" and a group index of
        /// "0", passing the option collection straight to the options-string builder.
        /// </summary>
        private string BuildPrimaryOptionLink(SearchOptionCollection searchOptions, FixedGuidedBrowseInformation fixedGuidedBrowseInfo)
        {
            return UrlHelper.GetFixedGuidedBrowseUrl(fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, "all", "1", "0", UrlHelper.GenerateSelectedOptionsString(searchOptions));
        }

        /// <summary>
        /// Attributes are added before RenderBeginTag because HtmlTextWriter applies the pending
        /// attributes to the next tag it opens. The label goes out as encoded text and is also used
        /// as the title.
        /// </summary>
        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.AddAttribute(HtmlTextWriterAttribute.Title, label);
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Same as RenderAnchorTag, except the label is wrapped in a div inside the anchor; two end
        /// tags close the div and then the anchor.
        /// </summary>
        private void RenderPrimaryAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.AddAttribute(HtmlTextWriterAttribute.Title, label);
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            textWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Called once after the fixed guided browse records are loaded, and leaves
        /// _matchingGuidedBrowse null.
        /// </summary>
        private void SetMatchingGuidedBrowse()
        {
            _matchingGuidedBrowse = null;
        }


        #endregion

        #region Interface Implementations

        /// <summary>
        /// Returns metadata only when a category was rendered and its stored metadata for the
        /// current page has a non-blank NoIndex. Only that one value is copied into a new object;
        /// in all other cases the result is null.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata result = null;
            var contentService = ServiceFactory.CreateService<ContentService>();
            if (_category != null)
            {
                ContentMetadata metadata = contentService.GetContentMetadata((int)ContentType.Category, _category.Id, SiteContext.Current.CurrentPage.Id);
                if (metadata != null && !string.IsNullOrWhiteSpace(metadata.NoIndex))
                {
                    result = new ContentMetadata() { NoIndex = metadata.NoIndex };
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Writes div.firstLevelLink, which optionally contains an anchor, then an optional image
        /// and then a div.firstLevelName holding the encoded title. With renderAsLink false the
        /// anchor is omitted and the link argument is ignored.
        /// </summary>
        private void RenderFirstLevelFGBLink(HtmlTextWriter htmlWriter, string title, string link, FixedGuidedBrowseInformation fixedGuidedBrowseInfo, bool renderAsLink = true)
        {
            // The image appears only when the "FixedGuidedBrowse.HasImage" parameter exists and
            // its value is exactly "True"; the comparison is case-sensitive.
            ContentParameter showCategoryImage = fixedGuidedBrowseInfo.ContentParameters.FirstOrDefault(cp => cp.ContentParameterType == "FixedGuidedBrowse.HasImage");

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "firstLevelLink");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (renderAsLink)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            }
            if (showCategoryImage != null && showCategoryImage.ContentParameterValue == "True")
            {
                // The image is the fixed guided browse's content image at the 250 size, with the
                // title used for both its title and alt text.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.FixedGuidedBrowse, fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, ThumbImagesSize.Image250));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "fixedGuidedBrowseImage");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, title);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlWriter.RenderEndTag();
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "firstLevelName");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteEncodedText(title);
            htmlWriter.RenderEndTag();
            // The anchor is closed only if it was opened, which keeps the begin and end tags
            // balanced in both modes.
            if (renderAsLink)
            {
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
        }
    }
}
