/*
 * Renders a prebuilt, fixed guided-browse page as a web-forms module. OnInit reads the selection
 * state from the query string: the guided-browse id, the selected option ids, the index letter,
 * the group index and the segment page. OnLoad then builds four HTML fragments into literals,
 * hides any container whose fragment comes out empty, and builds the page title.
 * RenderCurrentOptionsSegments stores the matching prebuilt segment, which BuildPageTitle and
 * GetBreadcrumb read later, so it must run before them. Every link encodes the index letter ('#'
 * as "num"), a group index, a segment page and the selected option ids.
 */
using VerticalPlatform.Extensibility;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Context;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Templating;
using VerticalPlatform.Core.Web.Dto.GuidedBrowser;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
using PrebuiltGuidedBrowseEntity = VerticalPlatform.Core.Data.Entities.PrebuiltGuidedBrowse;

namespace ObmeMex.Modules.GuidedBrowse
{
	/// <summary>
	/// GetBreadcrumb and GetContentMetadata read state filled in during OnInit and OnLoad, so their
	/// results are complete only after the module has loaded.
	/// </summary>
	public class PrebuiltFixedGuidedBrowse : ModuleBase, IBreadcrumbProvider, IContentMetadataProvider
	{
		#region Private Properties
        /// <summary>
        /// Each module instance creates its own service objects from the factory.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
		private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
		private SearchCategoryService _searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
		/// <summary>
		/// Loaded from "fgbid". It stays null when that value is missing or not an integer, and
		/// RenderFixedGuidedBrowse then marks the module empty without calling any builder.
		/// </summary>
		private FixedGuidedBrowseInformation _fixedGuidedBrowseInfo;
        private MelraDex.Web.Providers.Breadcrumb _breadCrumb = new MelraDex.Web.Providers.Breadcrumb();

        /// <summary>
        /// Set by BuildCurrentOptionsSegmentsHtml to the visible segment whose RangeIndex equals
        /// the requested segment page. It is null when no segment matches or that builder never
        /// ran, and both the title and the breadcrumb handle that case.
        /// </summary>
        private PrebuiltGuidedBrowseEntity _prebuiltGuidedBrowseInfo;
        /// <summary>
        /// Raw "gbmis" value: a start character, "num" in place of '#', or "all", which switches
        /// the results area to the all-segments listing. It is empty when absent.
        /// </summary>
        private string _mainIndexSelection = string.Empty;
        /// <summary>
        /// Primary, then secondary, then none groups in one list. _currentGroupIndex and every
        /// group index placed in links count positions in this combined order.
        /// </summary>
        private GuidedBrowseSearchGroupInformationCollection _orderedGuidedBrowseSearchGroups = new GuidedBrowseSearchGroupInformationCollection();
        /// <summary>
        /// Ids parsed from "soids". Several builders sort this list in place before joining it, so
        /// after the first sort it is in ascending order. Duplicates are kept.
        /// </summary>
        private List<int> _selectedOptions = new List<int>();
        /// <summary>
        /// Options resolved from the same ids in their query-string order. Sorting _selectedOptions
        /// does not reorder this list, so the two are not aligned index by index.
        /// </summary>
        private List<SearchOption> _selectedSearchOptions = new List<SearchOption>();
        /// <summary>
        /// From "gbspi"; 0 when absent or not numeric. It is compared with each segment's
        /// RangeIndex.
        /// </summary>
        private int _optionSegmentPageIndex;
        /// <summary>
        /// From "gbcgi"; 0 when absent or not numeric. It is a position in
        /// _orderedGuidedBrowseSearchGroups.
        /// </summary>
        private int _currentGroupIndex;
        /// <summary>
        /// Fixed URL of the guided browse's category, whose Id starts every result link.
        /// </summary>
        private FixedUrl _categoryFixedUrl;
        private string _title = string.Empty;
        /// <summary>
        /// Becomes true only when the guided browse could not be loaded or is not flagged Prebuilt.
        /// </summary>
        private bool _isEmpty;

		#endregion Private Properties

		#region Protected Properties

		#endregion Protected Properties

		#region Protected Methods

        /// <summary>
        /// Each container and literal pair works the same way: a builder's HTML goes into the
        /// literal, and the container is hidden when that HTML is empty.
        /// </summary>
        protected HtmlGenericControl guidedBrowseCurrentOptionSegmentsTitle;
        protected Literal currentOptionSegmentsTitle;

        protected HtmlGenericControl guidedBrowseAlphabeticalIndex;
        protected Literal alphabeticalIndex;

        protected HtmlGenericControl guidedBrowseCurrentOptionsSegments;
        protected Literal currentOptionsSegments;

        protected HtmlGenericControl guidedBrowseNextLevelOptions;
        protected Literal nextLevelOptions;

        protected HtmlGenericControl guidedBrowseResults;
        protected Literal results;

		/// <summary>
		/// Meaningful only after OnLoad, since the flag is set during rendering.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				return this._isEmpty;
			}
		}

		/// <summary>
		/// Times only the query-string parsing and logs the elapsed milliseconds under "Init".
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
            //Capture Stop Watch
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

			base.OnInit(e);

            // Parsing runs in OnInit so all selection fields are filled before OnLoad renders from
            // them.
            this.ReadParametersFromQueryString();

            stopWatch.Stop();
            LogTime((int)stopWatch.ElapsedMilliseconds, "Init");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
            // Rendering sets the title and the current segment, so it runs before dependent
            // modules are updated.
            this.RenderFixedGuidedBrowse();
            this.UpdateDependentModules();
        }
		#endregion Protected Methods

		#region Private Methods

        /// <summary>
        /// Fills every selection field from the query string. Values that are missing or unparsable
        /// leave the field at its default.
        /// </summary>
        private void ReadParametersFromQueryString()
        {
            string optionIds = Request.QueryString["soids"];
            if (!string.IsNullOrEmpty(optionIds))
            {
                // Entries that fail int.TryParse are skipped silently; for example "12,x,7"
                // selects 12 and 7.
                foreach (string optionId in optionIds.Split(new char[] { ',' }))
                {
                    int id;
                    if (int.TryParse(optionId, out id))
                    {
                        this._selectedOptions.Add(id);
                        // Each accepted id costs one service lookup, and the result is stored next
                        // to the raw id.
                        this._selectedSearchOptions.Add(this._searchCategoryService.GetSearchOption(id));
                    }
                }
            }

            int fixedGuidedBrowseId, optionSegmentIndex, groupIndex;

            if (int.TryParse(Request.QueryString["fgbid"], out fixedGuidedBrowseId))
            {
                this._fixedGuidedBrowseInfo = this._searchCategoryService.GetFixedGuidedBrowseInformationForPublicPage(fixedGuidedBrowseId);

                // The order of these three AddRange calls defines group positions. With two
                // primary groups and one secondary group, position 2 is the secondary group and
                // position 3 is the first none group.
                this._orderedGuidedBrowseSearchGroups.AddRange(this._fixedGuidedBrowseInfo.PrimarySearchGroups);
                this._orderedGuidedBrowseSearchGroups.AddRange(this._fixedGuidedBrowseInfo.SecondarySearchGroups);
                this._orderedGuidedBrowseSearchGroups.AddRange(this._fixedGuidedBrowseInfo.NoneSearchGroups);

                // Looked up only when the guided browse loaded, so GenerateResultLink depends on a
                // valid "fgbid".
                this._categoryFixedUrl = this._fixedUrlService.GetFixedUrl(ContentType.Category, this._fixedGuidedBrowseInfo.Category.Id);
            }

			if (!string.IsNullOrEmpty(Request.QueryString["gbmis"]))
			{
				this._mainIndexSelection = Request.QueryString["gbmis"];
			}

            string segmentIndex = Request.QueryString["gbspi"];
            optionSegmentIndex = 0;
            // TryParse writes 0 on failure, and the field keeps its default, so a missing "gbspi"
            // means segment page 0. Negative numbers are accepted as given.
            if(int.TryParse(segmentIndex, out optionSegmentIndex))
            {
                this._optionSegmentPageIndex = optionSegmentIndex;
            }

            string groupId = Request.QueryString["gbcgi"];
            groupIndex = 0;
            // Same rule for "gbcgi": when it is absent the module starts at group position 0.
            if (int.TryParse(groupId, out groupIndex))
            {
                this._currentGroupIndex = groupIndex;
            }
        }

        /// <summary>
        /// The builders all read _fixedGuidedBrowseInfo, so they run only after the null and
        /// Prebuilt check has passed.
        /// </summary>
        private void RenderFixedGuidedBrowse()
		{
            if (this._fixedGuidedBrowseInfo != null && this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Prebuilt)
			{
				this.RenderAlphabeticalIndex();
				// Must precede BuildPageTitle, because this call sets _prebuiltGuidedBrowseInfo,
				// which the title uses.
				this.RenderCurrentOptionsSegments();
				this.RenderNextLevelOptions();
				this.RenderResults();
				this.BuildPageTitle();
			}
			else
			{
				this._isEmpty = true;
			}
		}

        /// <summary>
        /// Renders into a temporary string writer so the output can be tested for emptiness before
        /// it is assigned.
        /// </summary>
        private void RenderAlphabeticalIndex()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    this.BuildAlphabeticalIndexHtml(htmlTextWriter);
                    // An empty string means the builder wrote nothing (no start characters), so
                    // the whole container is hidden.
                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        this.alphabeticalIndex.Text = stringWriter.ToString();
                    }
                    else
                    {
                        this.guidedBrowseAlphabeticalIndex.Visible = false;
                    }
                }
            }
        }

        private void RenderCurrentOptionsSegments()
		{
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
				{
                    this.BuildCurrentOptionsSegmentsHtml(htmlTextWriter);
                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        this.currentOptionsSegments.Text = stringWriter.ToString();
                    }
                    else
                    {
                        this.guidedBrowseCurrentOptionsSegments.Visible = false;
                    }
                }
            }
		}

        private void RenderResults()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    // "all" replaces the single-segment results with the full letter-grouped
                    // segment listing.
                    if (this._mainIndexSelection == "all")
                    {
                        this.BuildAllOptionSegmentsHtml(htmlTextWriter);
                    }
                    else
                    {
                        this.BuildResultsHtml(htmlTextWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        this.results.Text = stringWriter.ToString();
                    }
                    else
                    {
                        this.guidedBrowseResults.Visible = false;
                    }
                }
            }
        }

        private void RenderNextLevelOptions()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    // In "all" mode nothing is written, so the emptiness check below also hides
                    // the container.
                    if (this._mainIndexSelection == "all")
                    {
                        this.guidedBrowseNextLevelOptions.Visible = false;
                    }
                    else
                    {
                        this.BuildNextLevelOptionsHtml(htmlTextWriter);
                    }

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        this.nextLevelOptions.Text = stringWriter.ToString();
                    }
                    else
                    {
                        this.guidedBrowseNextLevelOptions.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the distinct start characters of all prebuilt segments that still hold options
        /// for the current selection, then renders them as an index list. For example, segments
        /// starting "B", "#", "A", "B" produce the links #, A, B, with '#' always placed first.
        /// </summary>
        private void BuildAlphabeticalIndexHtml(HtmlTextWriter htmlWriter)
        {
            // Sorting before joining means the same selection always produces the same id string,
            // whatever order the URL listed the ids in.
            this._selectedOptions.Sort();
            string selectedOptionsString = StringHelper.GetCommaSeparatedString(this._selectedOptions);
            // Segments whose AllSearchOptionIds is empty are dropped, so letters that would lead
            // to no results never appear.
            List<string> prebuiltStartCharacters = this._searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedOptionsString)
                                                                        .Where(x => x.AllSearchOptionIds != string.Empty)
                                                                        .Select(x => x.StartCharacter)
                                                                        .Distinct()
                                                                        .OrderBy(y => y)
                                                                        .ToList();
            if (prebuiltStartCharacters.Count > 0)
            {
                string cssTagClasses = string.Empty;
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                // '#' is rendered ahead of the loop and removed from the list, so it appears first
                // and only once.
                if (prebuiltStartCharacters.Contains('#'.ToString()))
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    // "num" is passed for the CSS check because _mainIndexSelection holds "num",
                    // not '#', when that entry is active.
                    cssTagClasses = this.GetAnchorTagCss("num");
                    this.RenderAnchorTag(htmlWriter, '#'.ToString(), this.GetGuidedBrowseUrlFromAlphabeticalIndexLinks("num"), cssTagClasses);
                    htmlWriter.RenderEndTag();
                    prebuiltStartCharacters.Remove('#'.ToString());
                }

                foreach (string character in prebuiltStartCharacters)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    string link = this.GetGuidedBrowseUrlFromAlphabeticalIndexLinks(character);
                    cssTagClasses = this.GetAnchorTagCss(character);
                    this.RenderAnchorTag(htmlWriter, character, link, cssTagClasses);
                    htmlWriter.RenderEndTag();
                }
                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Fetches the prebuilt segments for the current letter and selection, records the one
        /// matching the requested page, and lists them only when there is more than one.
        /// </summary>
        private void BuildCurrentOptionsSegmentsHtml(HtmlTextWriter htmlWriter)
        {
			this._selectedOptions.Sort();
			string selectedOptionsString = StringHelper.GetCommaSeparatedString(this._selectedOptions);
			string selectedIndex = this._mainIndexSelection;
			// The URL carries "num", but the service expects the '#' character.
			if (this._mainIndexSelection == "num")
			{
				selectedIndex = '#'.ToString();
			}
			PrebuiltGuidedBrowseCollection browseInfoCollection = this._searchCategoryService.GetPrebuiltGuidedBrowseSearchInformation(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedIndex, selectedOptionsString);
            PrebuiltGuidedBrowseCollection visibleOptionSegments = new PrebuiltGuidedBrowseCollection();
            // Empty segments are removed before matching the page index, so a requested page
            // pointing at an empty segment leaves _prebuiltGuidedBrowseInfo null.
            visibleOptionSegments.AddRange(browseInfoCollection.Where(x => x.AllSearchOptionIds != string.Empty));
			this._prebuiltGuidedBrowseInfo = visibleOptionSegments.FirstOrDefault(x => x.RangeIndex == this._optionSegmentPageIndex);
            // A single segment needs no navigation, so nothing is written and the container is
            // hidden. The current segment has still been recorded above.
            if (visibleOptionSegments.Count > 1)
            {
                this.RenderCurrentOptionSegmentsTitle(this._fixedGuidedBrowseInfo.AlphabeticalSearchGroup.GuidedBrowseSearchGroup);
                this.BuildCurrentOptionsSegmentsListHtml(visibleOptionSegments, htmlWriter);
            }
		}

        /// <summary>
        /// Writes the alphabetical group's heading straight into its own literal, separate from the
        /// caller's writer. Only that literal is hidden when the group has neither a name nor a
        /// description.
        /// </summary>
        private void RenderCurrentOptionSegmentsTitle(GuidedBrowseSearchGroup guidedBrowseSearchGroup)
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    this.RenderSearchGroupHeading(guidedBrowseSearchGroup, htmlTextWriter);

                    if (!string.IsNullOrEmpty(stringWriter.ToString()))
                    {
                        this.currentOptionSegmentsTitle.Text = stringWriter.ToString();
                    }
                    else
                    {
                        this.currentOptionSegmentsTitle.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each segment link keeps the current group position. The segment whose RangeIndex equals
        /// the requested page gets the class "selected_segment", the rest get "segment".
        /// </summary>
        private void BuildCurrentOptionsSegmentsListHtml(PrebuiltGuidedBrowseCollection browseInfoCollection, HtmlTextWriter htmlWriter)
		{
			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (PrebuiltGuidedBrowseEntity browseInfo in browseInfoCollection)
			{
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
				// These attributes are added after the Li has begun, so the writer applies them to
				// the next begin tag, the anchor.
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateSegmentLink(browseInfo, this._currentGroupIndex));
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, this.GenerateSegmentName(browseInfo));

                if (browseInfo.RangeIndex == this._optionSegmentPageIndex)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selected_segment");
                }
                else
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
                }
				
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
				htmlWriter.Write(this.GenerateSegmentName(browseInfo));
				htmlWriter.RenderEndTag();
				htmlWriter.RenderEndTag();
			}
			htmlWriter.RenderEndTag();
		}
		
        /// <summary>
        /// The "all" view: writes the title, fetches every prebuilt segment for the current
        /// selection, and lists them grouped under their start letters.
        /// </summary>
        private void BuildAllOptionSegmentsHtml(HtmlTextWriter htmlWriter)
		{
            this.RenderCurrentOptionSegmentsTitle(this._fixedGuidedBrowseInfo.AlphabeticalSearchGroup.GuidedBrowseSearchGroup);
			this._selectedOptions.Sort();
			string selectedOptionsString = StringHelper.GetCommaSeparatedString(this._selectedOptions);
			PrebuiltGuidedBrowseCollection browseInfoCollection = this._searchCategoryService.GetAllPrebuiltGuidedBrowseWithPostSearchInformation(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedOptionsString);
			if (browseInfoCollection.Count > 0)
			{
				Dictionary<char, PrebuiltGuidedBrowseCollection> prebuiltOptionSegmentsDictionary = this.PrepareKeyedOptionSegments(browseInfoCollection);
                this.BuildAllOptionSegmentsListHtml(prebuiltOptionSegmentsDictionary, htmlWriter);
			}
		}

        /// <summary>
        /// Groups segments by the invariant upper-case form of their first start character, so "a"
        /// and "A" share one key. For example, segments starting "a", "B", "A" give A holding two
        /// segments and B holding one. StartCharacter must contain at least one character.
        /// </summary>
        private Dictionary<char, PrebuiltGuidedBrowseCollection> PrepareKeyedOptionSegments(PrebuiltGuidedBrowseCollection browseInfoCollection)
		{
			Dictionary<char, PrebuiltGuidedBrowseCollection> browseInfoByName = new Dictionary<char, PrebuiltGuidedBrowseCollection>();
			foreach (PrebuiltGuidedBrowseEntity browseInfo in browseInfoCollection)
			{
				char startLetter = browseInfo.StartCharacter[0];
				if (!browseInfoByName.ContainsKey(char.ToUpper(startLetter, CultureInfo.InvariantCulture)))
				{
					browseInfoByName.Add(char.ToUpper(startLetter, CultureInfo.InvariantCulture), new PrebuiltGuidedBrowseCollection());
				}
                browseInfoByName[char.ToUpper(startLetter, CultureInfo.InvariantCulture)].Add(browseInfo);
			}
			return browseInfoByName;
		}

        /// <summary>
        /// For each letter, writes an anchor to that letter's index view, then a list of its
        /// segment links.
        /// </summary>
        private void BuildAllOptionSegmentsListHtml(Dictionary<char, PrebuiltGuidedBrowseCollection> browseInfoByName, HtmlTextWriter htmlWriter)
		{
			foreach (KeyValuePair<char, PrebuiltGuidedBrowseCollection> keyedOptionSegments in browseInfoByName)
			{
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateIndexLink(keyedOptionSegments.Key));
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, keyedOptionSegments.Key.ToString());
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "all_segment_index");
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
				htmlWriter.Write(keyedOptionSegments.Key.ToString());
				htmlWriter.RenderEndTag();
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                // The last primary or secondary position: primary count plus secondary count minus
                // 1. With two primary groups and one secondary group this is 2. The same formula
                // is used in GenerateIndexLink and GetGuidedBrowseUrlFromAlphabeticalIndexLinks.
                int currentGroupIndex = this._fixedGuidedBrowseInfo.PrimarySearchGroups.Count + this._fixedGuidedBrowseInfo.SecondarySearchGroups.Count - 1;
				foreach (PrebuiltGuidedBrowseEntity browseInfo in keyedOptionSegments.Value)
				{
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateSegmentLink(browseInfo, currentGroupIndex));
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, this.GenerateSegmentName(browseInfo));
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "segment");
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
					htmlWriter.Write(this.GenerateSegmentName(browseInfo));
					htmlWriter.RenderEndTag();
					htmlWriter.RenderEndTag();
				}
				htmlWriter.RenderEndTag();
			}
		}

        /// <summary>
        /// Shows the options of the group after the current one, stepping over one Indexed group.
        /// For example, groups [P0, P1 Indexed, S2] at current position 0 show S2. When no later
        /// group exists and there are at least two groups, it shows the current group's options
        /// instead, with the selected ones marked.
        /// </summary>
        private void BuildNextLevelOptionsHtml(HtmlTextWriter htmlWriter)
		{
			int nextSearchGroupIndex = this._currentGroupIndex + 1;
			
            if (this._orderedGuidedBrowseSearchGroups.Count > nextSearchGroupIndex)
			{
                GuidedBrowseSearchGroupInformation nextGuidedBrowseSearchGroupInformation = this._orderedGuidedBrowseSearchGroups[nextSearchGroupIndex];
                if (nextGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup.ListType == ListType.Indexed)
				{
					// Only one Indexed group is skipped. If the group after it is missing, nothing
					// is rendered.
					nextSearchGroupIndex++;
					nextGuidedBrowseSearchGroupInformation = null;
                    if (this._orderedGuidedBrowseSearchGroups.Count > nextSearchGroupIndex)
					{
                        nextGuidedBrowseSearchGroupInformation = this._orderedGuidedBrowseSearchGroups[nextSearchGroupIndex];
					}
				}

				if (nextGuidedBrowseSearchGroupInformation != null)
				{
                    SearchOptionCollection nextGuidedBrowseOptions = this._searchCategoryService.GetGuidedBrowseOptions(nextGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup);
					SearchOptionCollection nextEnabledGuidedBrowseOptions = new SearchOptionCollection();
					// Only enabled options are kept, sorted by name. An empty result writes
					// nothing, so the container is hidden.
					nextEnabledGuidedBrowseOptions.AddRange(nextGuidedBrowseOptions.Where(x => x.Enabled).OrderBy(y => y.Name).ToList());
					if (nextEnabledGuidedBrowseOptions.Count > 0)
					{
						this.RenderSearchGroupHeading(nextGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup, htmlWriter);
						this.BuildNextLevelOptionsListHtml(nextEnabledGuidedBrowseOptions, htmlWriter);
					}
				}
			}
            else if (this._orderedGuidedBrowseSearchGroups.Count > 1)
			{
                // Reached when the current group is the last one. The current group's options are
                // listed so the user can switch between them.
                GuidedBrowseSearchGroupInformation currentGuidedBrowseSearchGroupInformation = this._orderedGuidedBrowseSearchGroups[this._currentGroupIndex];
                if (currentGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup.ListType != ListType.Indexed)
				{
                    SearchOptionCollection currentGuidedBrowseOptions = this._searchCategoryService.GetGuidedBrowseOptions(currentGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup);
					SearchOptionCollection currentEnabledGuidedBrowseOptions = new SearchOptionCollection();
					currentEnabledGuidedBrowseOptions.AddRange(currentGuidedBrowseOptions.Where(x => x.Enabled).OrderBy(y => y.Name).ToList());
					if (currentEnabledGuidedBrowseOptions.Count > 0)
					{
                        this.RenderSearchGroupHeading(currentGuidedBrowseSearchGroupInformation.GuidedBrowseSearchGroup, htmlWriter);
						this.BuildCurrentLevelOptionsListHtml(currentEnabledGuidedBrowseOptions, htmlWriter);
					}
				}
			}
		}

        /// <summary>
        /// Lists each candidate option only if a prebuilt segment exists for it combined with the
        /// selections from other groups, at the current letter and segment page. For example,
        /// selections 5 (group A) and 9 (group B) with candidate 12 in group B give "5,12": 9 is
        /// dropped because 12 replaces it in the same group.
        /// </summary>
        private void BuildNextLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
		{
			string selectedIndex = this._mainIndexSelection;
			if (this._mainIndexSelection == "num")
			{
				selectedIndex = '#'.ToString();
			}
			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (SearchOption searchOption in searchOptions)
			{
				List<int> searchOptions1 = new List<int>()
				{ 
					searchOption.Id
				};
				searchOptions1.AddRange(this._selectedSearchOptions
					.Where(x => x.SearchGroupId != searchOption.SearchGroupId)
					.Select(x => x.Id)
					.ToList());
				// Sorted so the id string has the same ascending form that the service lookups in
				// this module use.
				searchOptions1.Sort();
                string optionIds = StringHelper.GetCommaSeparatedString(searchOptions1, x => x);
                PrebuiltGuidedBrowseEntity prebuiltGuidedBrowseInfo = this._searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedIndex, optionIds, this._optionSegmentPageIndex);
				// A missing segment, or one with no option ids, means the choice would lead to no
				// results, so the option is left out.
				if (prebuiltGuidedBrowseInfo != null && prebuiltGuidedBrowseInfo.AllSearchOptionIds != string.Empty)
				{
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateNextOptionLink(searchOption));
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "next_level_option");
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
					htmlWriter.Write(searchOption.Name);
					htmlWriter.RenderEndTag();
					htmlWriter.RenderEndTag();
				}
			}
			htmlWriter.RenderEndTag();
		}

        /// <summary>
        /// Same existence filter as BuildNextLevelOptionsListHtml, but the links keep the current
        /// group position and already-selected options get the extra class "selected_segment".
        /// </summary>
        private void BuildCurrentLevelOptionsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
		{
			string selectedIndex = this._mainIndexSelection;
			if (this._mainIndexSelection == "num")
			{
				selectedIndex = '#'.ToString();
			}
			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (SearchOption searchOption in searchOptions)
            {

                List<int> searchOptions1 = new List<int>() { searchOption.Id };
                searchOptions1.AddRange(this._selectedSearchOptions
                    .Where(x => x.SearchGroupId != searchOption.SearchGroupId)
                    .Select(x => x.Id)
                    .ToList());

                searchOptions1.Sort();

                string optionIds = StringHelper.GetCommaSeparatedString(searchOptions1, x => x);
                PrebuiltGuidedBrowseEntity prebuiltGuidedBrowseInfo = this._searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedIndex,
                    optionIds, this._optionSegmentPageIndex);

				if (prebuiltGuidedBrowseInfo != null && prebuiltGuidedBrowseInfo.AllSearchOptionIds != string.Empty)
				{
					string anchorTagClasses = "next_level_option";
					if (this._selectedOptions.Contains(searchOption.Id))
					{
						anchorTagClasses += " selected_segment";
					}
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateCurrentOptionLink(searchOption));
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, searchOption.Name);
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, anchorTagClasses);
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
					htmlWriter.Write(searchOption.Name);
					htmlWriter.RenderEndTag();
					htmlWriter.RenderEndTag();
				}
			}
			htmlWriter.RenderEndTag();
		}		

        /// <summary>
        /// Looks up the one prebuilt segment for the sorted selection, current letter and segment
        /// page, then lists the options that segment holds.
        /// </summary>
        private void BuildResultsHtml(HtmlTextWriter htmlWriter)
		{
			this._selectedOptions.Sort();
			string selectedOptionsString = StringHelper.GetCommaSeparatedString(this._selectedOptions);
			string selectedIndex = this._mainIndexSelection;
			if (this._mainIndexSelection == "num")
			{
				selectedIndex = '#'.ToString();
			}
			PrebuiltGuidedBrowseEntity prebuiltGuidedBrowseInfo = this._searchCategoryService.GetPrebuiltGuidedBrowseSegment(GuidedBrowseType.Default, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id, selectedIndex, selectedOptionsString, this._optionSegmentPageIndex);
			// As in the option lists, when no prebuilt segment matches the selection nothing is
			// rendered and the results container is hidden as empty.
			if (prebuiltGuidedBrowseInfo == null)
			{
				return;
			}
			// AllSearchOptionIds is passed to the service unchanged to fetch the segment's
			// options.
			SearchOptionCollection searchOptions = this._searchCategoryService.GetSearchOptions(prebuiltGuidedBrowseInfo.AllSearchOptionIds);
			this.BuildResultsListHtml(searchOptions, htmlWriter);
		}
        
        /// <summary>
        /// Splits the results into two lists, giving the first column the extra item on odd counts.
        /// For example, 5 options give 3 and 2, and 4 give 2 and 2. With 0 options both lists are
        /// still written empty, so the results container stays visible.
        /// </summary>
        private void BuildResultsListHtml(SearchOptionCollection searchOptions, HtmlTextWriter htmlWriter)
        {
			int resultsCountPerColumn;
            if (searchOptions.Count % 2 > 0)
            {
                resultsCountPerColumn = (searchOptions.Count / 2) + 1;
            }
            else
            {
                resultsCountPerColumn = searchOptions.Count / 2;
            }
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column1");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < resultsCountPerColumn; i++)
            {
                // The tooltip is the result name HTML-decoded and stripped of tags. The link text
                // below writes the name through Write, which does not encode it.
                string optionNameToolTip = this.Server.HtmlDecode(this.GenerateResultName(searchOptions[i]));
                optionNameToolTip = StringHelper.RemoveHtmlTags(optionNameToolTip);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateResultLink(searchOptions[i]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, optionNameToolTip);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(this.GenerateResultName(searchOptions[i]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "result_column2");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = resultsCountPerColumn; i < searchOptions.Count; i++)
            {
                string optionNameToolTip = this.Server.HtmlDecode(this.GenerateResultName(searchOptions[i]));
                optionNameToolTip = StringHelper.RemoveHtmlTags(optionNameToolTip);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, this.GenerateResultLink(searchOptions[i]));
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, optionNameToolTip);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "category_result");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(this.GenerateResultName(searchOptions[i]));
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Builds a segment link from the segment's start character ('#' becomes "num"), the given
        /// group position, the segment's RangeIndex and the current selected ids. Numbers are
        /// formatted with the invariant culture.
        /// </summary>
        private string GenerateSegmentLink(PrebuiltGuidedBrowseEntity browseInfo, int groupIndex)
        {
			string selectedIndex = browseInfo.StartCharacter;
			if (selectedIndex == '#'.ToString())
			{
				selectedIndex = "num";
			}

            string selectedGroupIndex = groupIndex.ToString(CultureInfo.InvariantCulture);
            string selectedSegmentIndex = browseInfo.RangeIndex.ToString(CultureInfo.InvariantCulture);
		    return UrlHelper.GetFixedGuidedBrowseUrl(this._fixedGuidedBrowseInfo.FixedUrl, selectedIndex, selectedGroupIndex, selectedSegmentIndex, UrlHelper.GenerateSelectedOptionsString(this._selectedOptions));
        }

		/// <summary>
		/// Builds a letter link for the "all" view. It targets the last primary or secondary group
		/// and keeps the current segment page and selection.
		/// </summary>
		private string GenerateIndexLink(char selectedCharactor)
		{
			string selectedIndex = selectedCharactor.ToString();
			if (selectedIndex == '#'.ToString())
			{
				selectedIndex = "num";
			}

            int lastSearchGroupIndex = this._fixedGuidedBrowseInfo.PrimarySearchGroups.Count + this._fixedGuidedBrowseInfo.SecondarySearchGroups.Count - 1;
            string selectedGroupIndex = lastSearchGroupIndex.ToString(CultureInfo.InvariantCulture);

			string selectedSegmentIndex = this._optionSegmentPageIndex.ToString();
			
			return UrlHelper.GetFixedGuidedBrowseUrl(this._fixedGuidedBrowseInfo.FixedUrl, selectedIndex, selectedGroupIndex, selectedSegmentIndex, UrlHelper.GenerateSelectedOptionsString(this._selectedOptions));
		}

        /// <summary>
        /// Builds a link that adds the option, replacing any selection in the same group, and moves
        /// to the next group position. It steps over one Indexed group just as
        /// BuildNextLevelOptionsHtml does. _mainIndexSelection already holds "num" rather than '#',
        /// so it goes into the URL unchanged.
        /// </summary>
        private string GenerateNextOptionLink(SearchOption searchOption)
        {
            SearchOptionCollection currentSearchOptions = this.GetCurerntOptionsList(searchOption);
            int nextGroupIndex = this._currentGroupIndex + 1;
            if (this._orderedGuidedBrowseSearchGroups.Count > nextGroupIndex && this._orderedGuidedBrowseSearchGroups[nextGroupIndex].GuidedBrowseSearchGroup.ListType == ListType.Indexed)
            {
                nextGroupIndex++;
            }
            string selectedGroupIndex = nextGroupIndex.ToString();
            string selectedSegmentIndex = this._optionSegmentPageIndex.ToString();
            return UrlHelper.GetFixedGuidedBrowseUrl(this._fixedGuidedBrowseInfo.FixedUrl, this._mainIndexSelection, selectedGroupIndex, selectedSegmentIndex, UrlHelper.GenerateSelectedOptionsString(currentSearchOptions));
        }

        /// <summary>
        /// Like GenerateNextOptionLink, but stays on the current group position, so the user can
        /// swap the choice within the last group.
        /// </summary>
        private string GenerateCurrentOptionLink(SearchOption searchOption)
        {
            SearchOptionCollection currentSearchOptions = this.GetCurerntOptionsList(searchOption);
            string selectedGroupIndex = this._currentGroupIndex.ToString();
            string selectedSegmentIndex = this._optionSegmentPageIndex.ToString();
            return UrlHelper.GetFixedGuidedBrowseUrl(this._fixedGuidedBrowseInfo.FixedUrl, this._mainIndexSelection, selectedGroupIndex, selectedSegmentIndex, UrlHelper.GenerateSelectedOptionsString(currentSearchOptions));
        }

        /// <summary>
        /// Builds the result path from the category's fixed URL id, the literal "soids", the option
        /// ids, the category name with special characters removed, and the option names. The
        /// options are those from GetCurerntOptionsList, so the chosen option comes first.
        /// </summary>
        private string GenerateResultLink(SearchOption searchOption)
		{
			SearchOptionCollection searchOptions = this.GetCurerntOptionsList(searchOption);
			return "/pfu/" + this._categoryFixedUrl.Id + "/" + "soids" + "/" + UrlHelper.GenerateSelectedOptionsString(searchOptions) + "/" + UrlHelper.RemoveSpecialCharacters(this._fixedGuidedBrowseInfo.Category.Name) + "/" + UrlHelper.GenerateSelectedOptionNamesString(searchOptions);
		}

        /// <summary>
        /// Labels a segment with the first word of its start option name, or "first - last" when
        /// the start and end ids differ. For example, "Alpha One" to "Delta Two" gives "Alpha -
        /// Delta".
        /// </summary>
        private string GenerateSegmentName(PrebuiltGuidedBrowseEntity browseInfo)
        {
			string segmentName = string.Empty;
			if (browseInfo.StartSearchOptionId == browseInfo.EndSearchOptionId)
			{
                segmentName = browseInfo.StartSearchOptionName.Split(new char[] { ' ' })[0].ToString();
			}
			else
			{
				segmentName = browseInfo.StartSearchOptionName.Split(new char[] { ' ' })[0].ToString() + " - " + browseInfo.EndSearchOptionName.Split(new char[] { ' ' })[0].ToString();
			}
			return segmentName;
		}

        /// <summary>
        /// Builds the result title from the clicked option, preceded by the current selections
        /// unless ExcludePrimaryOptions is set. The service formats the text.
        /// </summary>
        private string GenerateResultName(SearchOption searchOption)
        {
			SearchOptionCollection searchOptions = new SearchOptionCollection();
			if (!this._fixedGuidedBrowseInfo.FixedGuidedBrowse.ExcludePrimaryOptions)
			{
				searchOptions.AddRange(this._selectedSearchOptions);
			}
			searchOptions.Add(searchOption);

			return this._searchCategoryService.BuildFixedGuidedBrowseLinkTitle(this._fixedGuidedBrowseInfo, searchOptions, false);
		}

        /// <summary>
        /// Returns the new option first, followed by the current selections from other groups, so
        /// it replaces any selection in its own group. With ExcludePrimaryOptions set, only the new
        /// option is returned. The list is not sorted.
        /// </summary>
        private SearchOptionCollection GetCurerntOptionsList(SearchOption newSearchOption)
		{
			SearchOptionCollection currentSearchOptions = new SearchOptionCollection();
			currentSearchOptions.Add(newSearchOption);
			if (!this._fixedGuidedBrowseInfo.FixedGuidedBrowse.ExcludePrimaryOptions)
			{
				currentSearchOptions.AddRange(this._selectedSearchOptions.Where(s => s.SearchGroupId != newSearchOption.SearchGroupId).ToList());
			}
			return currentSearchOptions;
		}

        /// <summary>
        /// Writes a heading div only when the group has a name or a description. Each part is
        /// written only if present, and neither is HTML-encoded.
        /// </summary>
        private void RenderSearchGroupHeading(GuidedBrowseSearchGroup guidedBrowseSearchGroup, HtmlTextWriter htmlWriter)
		{
			if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name) || !string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
			{
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "guidedBrowseHeading");
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
				if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Name))
				{
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
					htmlWriter.Write(guidedBrowseSearchGroup.Name);
					htmlWriter.RenderEndTag();
				}
				if (!string.IsNullOrEmpty(guidedBrowseSearchGroup.Description))
				{
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
					htmlWriter.Write(guidedBrowseSearchGroup.Description);
					htmlWriter.RenderEndTag();
				}
				htmlWriter.RenderEndTag();
			}
		}
        
        /// <summary>
        /// Adds "active" when the label equals the raw index selection, so the '#' entry must be
        /// checked with "num".
        /// </summary>
        private string GetAnchorTagCss(string tagLabel)
        {
            string anchorTagClasses = "index_letter";
            if (this._mainIndexSelection == tagLabel)
            {
                anchorTagClasses += " " + "active";
            }
            return anchorTagClasses;
        }

        private void RenderAnchorTag(HtmlTextWriter textWriter, string label, string link, string classes)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Href, link);
            if (!string.IsNullOrEmpty(classes))
            {
                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, classes);
            }
            textWriter.RenderBeginTag(HtmlTextWriterTag.A);
            // The label is HTML-encoded, unlike the names written elsewhere in this module.
            textWriter.WriteEncodedText(label);
            textWriter.RenderEndTag();
        }

        /// <summary>
        /// Letter links restart at segment page "0" on the last primary or secondary group. They
        /// keep only selections from primary and secondary groups, so options from none groups are
        /// dropped when the letter changes.
        /// </summary>
        private string GetGuidedBrowseUrlFromAlphabeticalIndexLinks(string character)
		{
            string segmentIndex = "0";

            if (character == '#'.ToString())
            {
                character = "num";
            }

            int lastSearchGroupIndex = this._fixedGuidedBrowseInfo.PrimarySearchGroups.Count + this._fixedGuidedBrowseInfo.SecondarySearchGroups.Count - 1;
            string selectedGroupIndex = lastSearchGroupIndex.ToString(CultureInfo.InvariantCulture);

			List<int> selectedIds = new List<int>();
            foreach (SearchOption option in this._selectedSearchOptions)
            {
                if (this._fixedGuidedBrowseInfo.PrimarySearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == option.SearchGroupId) != null ||
                    this._fixedGuidedBrowseInfo.SecondarySearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == option.SearchGroupId) != null)
                {
                    selectedIds.Add(option.Id);
                }
            }

            return UrlHelper.GetFixedGuidedBrowseUrl(this._fixedGuidedBrowseInfo.FixedUrl, character, selectedGroupIndex, segmentIndex, UrlHelper.GenerateSelectedOptionsString(selectedIds));
		}

        /// <summary>
        /// Builds a template context from the guided browse, its category, the alphabetical group's
        /// current range and every selected option, then runs the title template. The result
        /// becomes both the page title and the module title.
        /// </summary>
        private void BuildPageTitle()
        {
            GuidedBrowseDetail contextObject = new GuidedBrowseDetail();
            contextObject.FixedGuidedBrowse = this._fixedGuidedBrowseInfo.FixedGuidedBrowse;
            contextObject.Category = this._fixedGuidedBrowseInfo.Category;
            SearchGroup searchGroup = this._searchCategoryService.GetSearchGroup(this._fixedGuidedBrowseInfo.AlphabeticalSearchGroup.GuidedBrowseSearchGroup.SearchGroupId);
            if (searchGroup != null)
            {
                string alphabeticalGroupOption = string.Empty;
                // Without a current segment, the alphabetical value is "All" in the all-segments
                // view and an empty string otherwise.
                if (this._prebuiltGuidedBrowseInfo == null)
                {
                    if (this._mainIndexSelection == "all")
                    {
                        alphabeticalGroupOption = "All";
                    }
                }
                else
                {
                    string startOption = this._prebuiltGuidedBrowseInfo.StartSearchOptionName.Split(new char[] { ' ' })[0].ToString();
                    string endOption = this._prebuiltGuidedBrowseInfo.EndSearchOptionName.Split(new char[] { ' ' })[0].ToString();
                    // First words are compared rather than option ids, so two different options
                    // with the same first word produce a single word here. GenerateSegmentName
                    // would show a range in that case.
                    if (startOption == endOption)
                    {
                        alphabeticalGroupOption = startOption;
                    }
                    else
                    {
                        alphabeticalGroupOption = startOption + " - " + endOption;
                    }
                }

                GuidedBrowseSearchGroupDetail groupDetail = new GuidedBrowseSearchGroupDetail();
                groupDetail.SearchGroupId = searchGroup.Id;
                groupDetail.SearchGroup = searchGroup;
                groupDetail.GuidedBrowseSearchGroup = this._fixedGuidedBrowseInfo.AlphabeticalSearchGroup.GuidedBrowseSearchGroup;
                groupDetail.SearchOption = alphabeticalGroupOption;
                contextObject.GroupDetails.Add(groupDetail);
            }

            // One detail per selected id, in the sorted order left by the earlier builders. Each
            // id costs two service lookups.
            foreach (int selectedOptionId in this._selectedOptions)
            {
                SearchOption selectedOption = this._searchCategoryService.GetSearchOption(selectedOptionId);
                SearchGroup groupDetail = this._searchCategoryService.GetSearchGroup(selectedOption.SearchGroupId);
                GuidedBrowseSearchGroup groupInformation = this._fixedGuidedBrowseInfo.GuidedBrowseSearchGroups.FirstOrDefault(x => x.GuidedBrowseSearchGroup.SearchGroupId == groupDetail.Id).GuidedBrowseSearchGroup;
                GuidedBrowseSearchGroupDetail groupDetail1 = new GuidedBrowseSearchGroupDetail();
                groupDetail1.SearchGroupId = groupDetail.Id;
                groupDetail1.SearchGroup = groupDetail;
                groupDetail1.GuidedBrowseSearchGroup = groupInformation;
                groupDetail1.SearchOption = selectedOption.Name;
                contextObject.GroupDetails.Add(groupDetail1);
            }

            string scriptToBuild = string.Empty;
            // Template precedence: the guided browse's "FixedGuidedBrowse.ModuleTitleRule" content
            // parameter, then the site's GuidedBrowseModuleTitleFormat parameter, then the
            // built-in script. A blank value at any level falls through to the next.
            ContentParameter titleRuleParameter = this._fixedGuidedBrowseInfo.ContentParameters.FirstOrDefault(x => x.ContentParameterType == "FixedGuidedBrowse.ModuleTitleRule");

            if (titleRuleParameter != null && !string.IsNullOrEmpty(titleRuleParameter.ContentParameterValue))
            {
                scriptToBuild = titleRuleParameter.ContentParameterValue;
            }

            if (string.IsNullOrWhiteSpace(scriptToBuild))
            {
                var titleScriptParameter = _siteService.GetSiteParameter(this._fixedGuidedBrowseInfo.Category.SiteId, ParameterType.GuidedBrowseModuleTitleFormat);
                if (titleScriptParameter != null && !String.IsNullOrEmpty(titleScriptParameter.ParameterValue))
                {
                    scriptToBuild = titleScriptParameter.ParameterValue;
                }
            }

            if (string.IsNullOrWhiteSpace(scriptToBuild))
            {
                scriptToBuild = ScriptingContent.GetGuidedBrowseModuleTitleScript();
            }

            var processor = new Processor();
            try
            {
                var hashtable = new Hashtable();
                hashtable.Add("context", contextObject);
                this._title = processor.Process(scriptToBuild, hashtable);
            }
            catch (TemplateProcessException ex)
            {
                var defaultHashtable = new Hashtable();
                defaultHashtable.Add("context", contextObject);
                scriptToBuild = ScriptingContent.GetGuidedBrowseModuleTitleScript();
                this._title = processor.Process(scriptToBuild, defaultHashtable);
                Log.Error(ex);
            }
            this._title = StringHelper.RemoveLeadingAndTrailingWhitespaces(this._title, '-');

            // Apostrophes are removed only from the page title. The module Title keeps the
            // processed text unchanged.
            SiteContext.Current.CurrentPage.Title = this._title.Replace("'", string.Empty);
            this.Title = this._title;
        }

		#endregion Private Methods

		#region Inherited Methods

		/// <summary>
		/// Builds the trail from the category, plus the current segment's start id, link and title
		/// when a segment is set. Each call appends more links to the same _breadCrumb instance.
		/// </summary>
		public Breadcrumb GetBreadcrumb()
        {
			BreadCrumb.BreadcrumbManager breadcrumbManager = new BreadCrumb.BreadcrumbManager(Request, Response);
            SearchOptionSegmentInformation browseInfo = new SearchOptionSegmentInformation();
			if (this._prebuiltGuidedBrowseInfo != null)
			{
				browseInfo.OptionSegmentKey = this._prebuiltGuidedBrowseInfo.StartSearchOptionId;
				browseInfo.NavigationUrl = this.GenerateSegmentLink(this._prebuiltGuidedBrowseInfo, this._currentGroupIndex);
				browseInfo.Title = this._title;
			}
            breadcrumbManager.PopulateBreadcrumbItems(this._fixedGuidedBrowseInfo.Category, browseInfo);
            this._breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
			this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
			return this._breadCrumb;
        }

        /// <summary>
        /// Returns the fixed guided browse's metadata, or null when it has none. When its NoIndex
        /// is blank, the category's NoIndex for the current page is copied in if that is set.
        /// </summary>
        public ContentMetadata GetContentMetadata()
        {
            ContentMetadata contentMetadata = null;

            contentMetadata = ServiceFactory.CreateService<ContentService>().GetContentMetadata((int)ContentType.GuidedBrowseFixed, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.Id);

            if (contentMetadata!=null && string.IsNullOrWhiteSpace(contentMetadata.NoIndex))
            {
                ContentMetadata categoryMetadata = this._contentService.GetContentMetadata((int)ContentType.Category, this._fixedGuidedBrowseInfo.FixedGuidedBrowse.CategoryId, SiteContext.Current.CurrentPage.Id);
                if (categoryMetadata != null && !string.IsNullOrWhiteSpace(categoryMetadata.NoIndex))
                {
                    contentMetadata.NoIndex = categoryMetadata.NoIndex;
                }
            }

            return contentMetadata;
        }

        #endregion Inherited Methods
	}
}
