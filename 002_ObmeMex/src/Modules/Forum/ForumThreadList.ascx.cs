/*
 * Renders a configurable list of forum threads as hand-built HTML, along with sorting links, a
 * pager and breadcrumb data. Module settings choose the topics or hand-picked threads to list,
 * which columns appear in each row and in what order, which sort links are offered, and the page
 * size and limits. The current sort comes from a per-instance query value of the form
 * "<number>|<order>", with a setting as fallback, and the same value drives both the sorting links
 * and the query. OnInit writes the sorting links, sets up the pager and then reads
 * ForumThreadInfo, whose first read queries the service and caches the result for the rest of the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;
using ObmeMex.Controls;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using VerticalPlatform.Core.Helpers;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Data.CompositeEntities;
using MelraDex.Web.Providers;

namespace ObmeMex.Modules.Forum
{
    public class ForumThreadList : ModuleBase, IBreadcrumbProvider
    {
        /// <summary>
        /// Returned by GetBreadcrumb after its current page fields are set.
        /// </summary>
        private Breadcrumb _breadCrumb = new Breadcrumb();

        private const string AscendingSortOrder = "asc";
        private const string DescendingSortOrder = "desc";

        private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
        /// <summary>
        /// Filled on the first read of ForumThreadInfo and reused afterwards; null means not yet
        /// loaded.
        /// </summary>
        private ForumThreadInformationCollection _forumThreadInformationCollection = null;

        private bool _isAlternatingRow = false;
        private bool _forumThreadOpenInNewWindow = false;

        protected HtmlGenericControl forumThreadListSortingDiv;
        protected Label lblMessage;
        protected PlaceHolder forumThreadListPlaceHolder;
        protected Pager forumThreadListPager;

        /// <summary>
        /// Per-instance sort key, e.g. instance 42 reads "ftsb_42", so several lists on one page
        /// sort independently.
        /// </summary>
        public string QueryStringSortingKey
        {
            get
            {
                return string.Format("{0}_{1}", "ftsb", ModuleInstanceId);
            }
        }

        /// <summary>
        /// Per-instance page key, e.g. "ftp_42", assigned to the pager in OnInit.
        /// </summary>
        public string QueryStringPagingKey
        {
            get
            {
                return string.Format("{0}_{1}", "ftp", ModuleInstanceId);
            }
        }

        /// <summary>
        /// The value has the form "&lt;sort property number&gt;|&lt;asc or desc&gt;". Callers split
        /// on '|' and read both parts, so a query string value without '|' or without a numeric
        /// first part is ignored in favour of the setting or default.
        /// </summary>
        public string ModuleSortingProperty
        {
            get
            {
                string queryValue = Request.QueryString[QueryStringSortingKey];
                int sortNumber;
                // For example "2|desc" is accepted, while "2" or "x|desc" falls back; only the
                // first part is checked, so the order part is passed on as given.
                if (!string.IsNullOrEmpty(queryValue) && queryValue.IndexOf('|') >= 0 && int.TryParse(queryValue.Split('|')[0], out sortNumber))
                {
                    return queryValue;
                }
                else
                {
                    // Without a setting the default is the Title property in ascending order,
                    // written as its enum number followed by "|asc".
                    return GetSettingValue("ForumThreadListDefaultSortingProperty", string.Format("{0}|{1}", (int)ForumThreadSortingProperty.Title, AscendingSortOrder));
                }
            }
        }

        public ForumThreadInformationCollection ForumThreadInfo
        {
            get
            {
                // The query uses the pager's row range at the moment of the first read, so the
                // pager must already have its page key and size; later reads return the cached
                // result.
                if (_forumThreadInformationCollection == null)
                {
                    PopulateForumThreads();
                }

                return _forumThreadInformationCollection;
            }
        }

        public List<ForumThreadSortingProperty> SortingProperties
        {
            get
            {
                // A comma-separated list of enum numbers; empty entries are skipped, so an empty
                // setting gives an empty list and "1,,3" gives two entries, while a non-numeric
                // entry makes int.Parse throw.
                return GetSettingValue("ForumThreadListSortingProperties", string.Empty)
                        .Split(',')
                        .Where(prop => !string.IsNullOrEmpty(prop))
                        .Select(prop => (ForumThreadSortingProperty)int.Parse(prop))
                        .ToList();
            }
        }

        public List<ForumThreadDisplaySetting> DisplaySettings
        {
            get
            {
                // Parsed the same way as SortingProperties on every read; the list order is the
                // order in which columns are written in each row.
                return GetSettingValue("FourmThreadListDisplaySettings", string.Empty)
                        .Split(',')
                        .Where(prop => !string.IsNullOrEmpty(prop))
                        .Select(prop => (ForumThreadDisplaySetting)int.Parse(prop))
                        .ToList();
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // Because || short-circuits, threads are not loaded when no display settings are
                // configured.
                if ((!DisplaySettings.Any() || !ForumThreadInfo.Any()))
                {
                    // Hiding when empty is on unless the setting turns it off.
                    if (GetBooleanSetting("ForumThreadListHideWhenEmpty", true))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Sorting links are written whether or not any display settings exist.
            RenderSortingLinks();

            _forumThreadOpenInNewWindow = GetBooleanSetting("ForumThreadListOpenInNewWindow", false);

            // With no display settings, no list is built and the pager is left as the markup
            // declares it.
            if (DisplaySettings.Any())
            {
                _isAlternatingRow = false;

                // These two assignments must come before the first read of ForumThreadInfo below,
                // which takes its row range from the pager.
                this.forumThreadListPager.PageIndexParameter = QueryStringPagingKey;
                // The page size falls back to 10; a non-numeric setting makes int.Parse throw.
                this.forumThreadListPager.RecordsPerPage = int.Parse(GetSettingValue("ForumThreadListThreadsPerPage", "10"));

                // The list is written into a string and added as one literal control, so no server
                // controls exist per thread.
                using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter()))
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreads");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                    // Reading ForumThreadInfo here triggers PopulateForumThreads, which also sets
                    // the pager's total record count.
                    ForumThreadInfo.ToList().ForEach(threadInfo =>
                    {
                        RenderForumThread(htmlTextWriter, threadInfo);
                    });

                    htmlTextWriter.RenderEndTag();

                    forumThreadListPlaceHolder.Controls.Add(new LiteralControl(htmlTextWriter.InnerWriter.ToString()));
                }

                // Paging is on by default; when it is turned off, the pager keeps the visibility
                // set in the markup.
                if (GetBooleanSetting("ForumThreadListEnablePaging", true))
                {
                    this.forumThreadListPager.Visible = true;
                }
            }
        }

        private void RenderForumThread(HtmlTextWriter htmlTextWriter, ForumThreadInformation forumThreadInfo)
        {
            // Attributes added before RenderBeginTag attach to the next opened tag, so the class
            // goes on the li.
            if (_isAlternatingRow)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadRow alternate");
            }
            else
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadRow");
            }

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);

            // Each display setting writes one div inside the li, in the setting's order; values
            // without a case here write nothing.
            DisplaySettings.ForEach(setting =>
            {
                switch (setting)
                {
                    default:
                        break;
                    case ForumThreadDisplaySetting.ThreadAuthor:
                        RenderForumAuthor(htmlTextWriter, forumThreadInfo);
                        break;
                    case ForumThreadDisplaySetting.ThreadLastPostDate:
                        // A thread with no last post date gets no date div at all, which also
                        // keeps RenderForumLatestPostDate from reading a null value.
                        if (forumThreadInfo.LastPostModifiedDate != null)
                        {
                            RenderForumLatestPostDate(htmlTextWriter, forumThreadInfo);
                        }
                        break;
                    case ForumThreadDisplaySetting.ThreadTitle:
                        RenderForumTitle(htmlTextWriter, forumThreadInfo);
                        break;
                    case ForumThreadDisplaySetting.ThreadTotalPosts:
                        RenderForumTotalPosts(htmlTextWriter, forumThreadInfo);
                        break;
                }
            });

            htmlTextWriter.RenderEndTag();
        }

        private void RenderForumAuthor(HtmlTextWriter htmlTextWriter, ForumThreadInformation forumThreadInfo)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadAuthor");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // The author name is HTML-encoded because Write emits text unchanged.
            htmlTextWriter.Write(HttpUtility.HtmlEncode(forumThreadInfo.ThreadAuthor));

            htmlTextWriter.RenderEndTag();
        }

        private void RenderForumLatestPostDate(HtmlTextWriter htmlTextWriter, ForumThreadInformation forumThreadInfo)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadLatestPostDate");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.B);
            htmlTextWriter.Write("Last Post:");
            htmlTextWriter.RenderEndTag();

            // Relies on the caller having checked that LastPostModifiedDate has a value; it is
            // formatted as a short date in the current culture.
            htmlTextWriter.Write(forumThreadInfo.LastPostModifiedDate.Value.ToShortDateString());

            htmlTextWriter.RenderEndTag();
        }

        private void RenderForumTitle(HtmlTextWriter htmlTextWriter, ForumThreadInformation forumThreadInfo)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadTitle");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadLink");
            // All anchor attributes are queued before its RenderBeginTag so they land on the a
            // element, not on the surrounding div.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetForumThreadPostListPageUrl(forumThreadInfo.ForumThread.Id));
            if (_forumThreadOpenInNewWindow)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, forumThreadInfo.ForumThread.Title);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            int displayLength;
            string resultLegend = forumThreadInfo.ForumThread.Title;
            // An absent, zero or non-numeric length leaves the title whole; a positive length
            // truncates it with TruncateHtml and then always appends "...".
            if (int.TryParse(GetSettingValue("ForumThreadListTitleDisplayLength", "0"), out displayLength))
            {
                if (displayLength > 0)
                {
                    resultLegend = string.Format("{0}{1}", resultLegend.TruncateHtml(displayLength, string.Empty), "...");
                }
            }
            // Encoding is applied after truncation, so the length setting limits the raw title,
            // not the encoded markup.
            htmlTextWriter.Write(HttpUtility.HtmlEncode(resultLegend));

            htmlTextWriter.RenderEndTag();

            htmlTextWriter.RenderEndTag();
        }

        private void RenderForumTotalPosts(HtmlTextWriter htmlTextWriter, ForumThreadInformation forumThreadInfo)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadTotalPosts");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.Write(forumThreadInfo.PostCount.ToString(CultureInfo.InvariantCulture));

            htmlTextWriter.RenderEndTag();
        }

        private void RenderSortingLinks()
        {
            using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter()))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "forumThreadListSortingLinks");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                // The current sort split on '|': the first part is the active property number and
                // the second its order.
                string[] sortingProperyParts = ModuleSortingProperty.Split('|');

                SortingProperties.ForEach(property =>
                {
                    bool isActive = false;
                    bool isAscending = false;
                    string sortingProperty;

                    // Only the active property's link flips the order: with "2|asc" current,
                    // property 2 links to "2|desc" with classes "active desc", and with "2|desc"
                    // it links to "2|asc" with "active asc"; every other property links in
                    // ascending order.
                    if (sortingProperyParts[0] == ((int)property).ToString())
                    {
                        isActive = true;

                        if (sortingProperyParts[1] == AscendingSortOrder)
                        {
                            sortingProperty = string.Format("{0}|{1}", (int)property, DescendingSortOrder);
                        }
                        else
                        {
                            isAscending = true;
                            sortingProperty = string.Format("{0}|{1}", (int)property, AscendingSortOrder);
                        }
                    }
                    else
                    {
                        sortingProperty = string.Format("{0}|{1}", (int)property, AscendingSortOrder);
                    }

                    // The li is opened before the attributes are added, so the class, title and
                    // href land on the anchor rather than on the li.
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, string.Format("{0} {1} {2}", "forumThreadListSortingLink", (isActive) ? "active" : string.Empty, (isAscending) ? AscendingSortOrder : DescendingSortOrder).Trim());
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Title, string.Format("Sort by {0}", VerticalPlatform.Core.Helpers.EnumHelper.GetForumThreadSortingPropertyText(property)));
                    // The link keeps only the decoded path of the current URL and adds just the
                    // sort key, so other query values, the page index included, are not carried
                    // over.
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, string.Format("{0}?{1}={2}", HttpUtility.UrlDecode(SiteContext.Current.Url).Split('?')[0], QueryStringSortingKey, sortingProperty));
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlTextWriter.Write(VerticalPlatform.Core.Helpers.EnumHelper.GetForumThreadSortingPropertyText(property));
                    htmlTextWriter.RenderEndTag();
                    htmlTextWriter.RenderEndTag();
                });

                htmlTextWriter.RenderEndTag();

                forumThreadListSortingDiv.Controls.Add(new LiteralControl(htmlTextWriter.InnerWriter.ToString()));
            }
        }

        private void PopulateForumThreads()
        {
            // Uses the same sort value as the sorting links, so the list and the active link
            // agree.
            var sortingProperyParts = ModuleSortingProperty.Split('|');

            // Topic and manual thread id settings are comma-separated; empty entries are skipped
            // and a non-numeric one makes int.Parse throw.
            ForumThreadListQueryParameter parameter = new ForumThreadListQueryParameter
            {
                SiteId = SiteContext.Current.Site.Id,
                ForumTopicIds = GetSettingValue("ForumThreadListForumTopics", string.Empty).Split(',').Where(id => !string.IsNullOrEmpty(id)).Select(id => int.Parse(id)).ToList(),
                SortOrder = sortingProperyParts[1],
                ManualListingForumThreadIds = GetSettingValue("ForumThreadListManualListing", string.Empty).Split(',').Where(id => !string.IsNullOrEmpty(id)).Select(id => int.Parse(id)).ToList(),
                StartIndex = this.forumThreadListPager.StartingRowNumber,
                EndIndex = this.forumThreadListPager.EndingRowNumber
            };

            // Maps the property number to the sort key string the service takes; a number outside
            // these four cases leaves SortBy unassigned.
            switch ((ForumThreadSortingProperty)int.Parse(sortingProperyParts[0].ToString()))
            {
                case ForumThreadSortingProperty.Author:
                    parameter.SortBy = "user";
                    break;
                case ForumThreadSortingProperty.LatestDate:
                    parameter.SortBy = "date";
                    break;
                case ForumThreadSortingProperty.Post:
                    parameter.SortBy = "post";
                    break;
                case ForumThreadSortingProperty.Title:
                    parameter.SortBy = "title";
                    break;
            }

            int maxThreds = 0;
            // The maximum is set only when the setting holds an integer; otherwise the parameter
            // object keeps its own default.
            if (!string.IsNullOrEmpty(GetSettingValue("ForumThreadListMaxThreads", string.Empty)) && int.TryParse(GetSettingValue("ForumThreadListMaxThreads", string.Empty), out maxThreds))
            {
                parameter.MaximumThreads = maxThreds;
            }

            // With neither topics nor manual thread ids configured, the service is not called and
            // an empty collection is used.
            _forumThreadInformationCollection = (parameter.ForumTopicIds.Any() || parameter.ManualListingForumThreadIds.Any()) ? this._forumService.GetEnableForumThreads(parameter) : new ForumThreadInformationCollection();

            // A missing total count gives the pager zero records.
            forumThreadListPager.TotalRecords = (_forumThreadInformationCollection.TotalCount.HasValue) ? _forumThreadInformationCollection.TotalCount.Value : 0;
        }

        /// <summary>
        /// Sets the current page name on the shared breadcrumb and keeps the current page from
        /// being shown at the end of the trail.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            _breadCrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadCrumb;
        }
    }
}
