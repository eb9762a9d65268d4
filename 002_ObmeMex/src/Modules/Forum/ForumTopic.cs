/*
 * Renders the forum's topic index as an HTML list into a literal and offers an optional form for
 * suggesting a new topic by email. OnLoad runs on every request, postbacks included, in a fixed
 * order. SetSettings reads whether suggestions are enabled, and PopulateSiteParameters reads the
 * recent-days window. RenderForumTopics writes a leading "Most Recent Posts" entry and then one
 * entry per enabled topic, after which RenderSuggestTopic hides the suggestion panel when
 * suggestions are disabled. btnSuggest_Click copies the site details and the suggestion into
 * fields and mails the site admin from a background thread that reads only those fields.
 */
namespace ObmeMex.Modules.Forum
{
    #region References
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Collections.ParameterCollections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Utilities;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    #endregion

    /// <summary>
    /// Responsible for display forum topics.
    /// </summary>
    public class ForumTopic : ModuleBase
    {
        #region Fields

        private ForumService _forumService = ServiceFactory.CreateService<ForumService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        /// <summary>
        /// _siteId, _siteName and _suggestedTopic carry the request's values to SendMail, which
        /// runs on a separate thread.
        /// </summary>
        private int _siteId;
        private string _siteName;
        private string _suggestedTopic;
        /// <summary>
        /// Window in days for the "Most Recent Posts" entry; it is 10 unless the
        /// ForumMostRecentDays site parameter overrides it.
        /// </summary>
        private int _forumMostRecentDays = 10;
        private bool _enableTopicSuggestion;

        protected Literal ltlForumTopic;
        protected Panel suggestForumTopicPanel;
        protected TextBox txtSuggestion;
        protected RequiredFieldValidator rfvSuggestion;
        protected Button btnSuggest;
        #endregion

        #region Page Life Cycle

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            SetSettings();
            PopulateSiteParameters();
            RenderForumTopics();
            RenderSuggestTopic();
        }

        /// <summary>
        /// Runs after OnLoad in the page cycle, so the topic list is already rendered when this
        /// handler runs. The fields are filled before Start so the thread sees them, and the
        /// request does not wait for the mail.
        /// </summary>
        protected void btnSuggest_Click(object sender, System.EventArgs e)
        {
            _siteId = SiteContext.Current.Site.Id;
            _siteName = SiteContext.Current.Site.Name;
            _suggestedTopic = this.txtSuggestion.Text;

            System.Threading.ThreadStart threadStart=new System.Threading.ThreadStart(SendMail);
            Thread emailSendingThread = new Thread(threadStart);
            emailSendingThread.IsBackground = true;
            emailSendingThread.Start();
            this.txtSuggestion.Text = string.Empty;
        }
        
        private void SendMail()
        {
            // The sender address is assembled from the site name; the subject and body are fixed
            // text around the suggestion.
            EmailHelper.SendMailtoSiteAdmin(_siteId, "user@" + _siteName + ".com", "Forum topic suggestion", "Please add a forum topic as '" + _suggestedTopic + "'", false);
        }
        /// <summary>
        /// Must run before RenderForumTopics, which reads _forumMostRecentDays. A missing parameter
        /// or an empty value keeps 10; a non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private void PopulateSiteParameters()
        {
            SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.ForumMostRecentDays);
            if (siteParameter != null)
            {
                if (!string.IsNullOrEmpty(siteParameter.ParameterValue))
                {
                    _forumMostRecentDays = System.Convert.ToInt32(siteParameter.ParameterValue, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the whole list into a string and assigns it to ltlForumTopic. With
        /// HtmlTextWriter, attributes added by AddAttribute attach to the next RenderBeginTag, so
        /// each class is added just before its tag, and each RenderEndTag closes the most recently
        /// opened tag.
        /// </summary>
        private void RenderForumTopics()
        {
            System.IO.StringWriter sWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.CurrentCulture);
            System.Web.UI.HtmlTextWriter writer = new System.Web.UI.HtmlTextWriter(sWriter);

            //Gets a collection of forum topics which enables to display in current site.
            ForumTopicCollection topicList = this._forumService.GetEnableForumTopics(SiteContext.Current.Site.Id);

            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            //preprend the most recent forum topic
            RenderMostRecentTopic(writer);

            // Each topic costs two further service calls: one for its thread count and one for its
            // latest post.
            foreach (VerticalPlatform.Core.Data.Entities.ForumTopic topic in topicList)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopic");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                //<a class="forumTopicLink" href="forumtopics.aspx?ftpgid=1">Algorithms</a>
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopicLink");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetForumTopicPageUrl(topic.Id));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(topic.Title);
                writer.RenderEndTag();

                int noOfDiscussions = _forumService.GetNoOfThreads(topic.Id);

                //render Discussions number
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "discussions");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Discussions:");
                writer.RenderEndTag();
                writer.Write(noOfDiscussions.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.RenderEndTag();

                //get last post
                var mostRecentPost = _forumService.GetMostRecentPostForTopic(topic.Id);
                //if exist
                if (mostRecentPost != null)
                {
                    //<div class="postDate"><span>Last post:</span>02/25/2009</div>
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "postDate");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write("Last Post:");
                    writer.RenderEndTag();

                    writer.Write(mostRecentPost.Modified.ToShortDateString());
                    writer.RenderEndTag();
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopicDescription");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                int synopsisLength;
                // The synopsis length setting is read for each topic. A non-numeric or negative
                // value, or a description no longer than the length, leaves the description whole.
                // For example, a length of 50 and an 80-character description print the first 50
                // characters plus "...", and a length of 0 prints only "...".
                if (int.TryParse(GetSetting("ForumTopicSynopsisLength"), out synopsisLength) && synopsisLength >= 0 && topic.Description.Length > synopsisLength)
                {
                    writer.Write(topic.Description.Substring(0, synopsisLength) + "...");
                }
                else
                {
                    writer.Write(topic.Description);
                }
                writer.RenderEndTag();

                // Closes the topic's list item.
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            ltlForumTopic.Text = sWriter.ToString();
        }

        /// <summary>
        /// Writes the first list entry, which links to the most recent posts page. The discussion
        /// count and last-post date appear only when some thread falls within the
        /// _forumMostRecentDays window. The count is the collection's TotalCount, and the date
        /// comes from whichever thread the collection lists first.
        /// </summary>
        private void RenderMostRecentTopic(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopic");
            writer.RenderBeginTag(HtmlTextWriterTag.Li);

            //<a class="forumTopicLink" href="forumtopics.aspx?ftpgid=1">Algorithms</a>
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopicLink");
            writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetForumMostRecentPostsPageUrl());
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write("Most Recent Posts");
            writer.RenderEndTag();
            int noOfDays = this._forumMostRecentDays;
            //get most recent forumthread
            ForumThreadCollection mostRecentPostForThreads = _forumService.GetMostRecentForumThreadBySiteIdNoofDays(SiteId, noOfDays);              
            var mostRecentPostForThread=  mostRecentPostForThreads.FirstOrDefault();
            
            
            if (mostRecentPostForThread != null)
            {
                //get last post
                var mostRecentPost = _forumService.GetMostRecentPostForThread(mostRecentPostForThread.Id);

                //render Discussions number
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "discussions");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Discussions:");
                writer.RenderEndTag();
                writer.Write(mostRecentPostForThreads.TotalCount.ToString());
                writer.RenderEndTag();


                //if exist
                if (mostRecentPost != null)
                {
                    //<div class="postDate"><span>Last post:</span>02/25/2009</div>
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "postDate");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write("Last Post:");
                    writer.RenderEndTag();

                    writer.Write(mostRecentPost.Modified.ToShortDateString());
                    writer.RenderEndTag();
                }
            }

            // The description is written in every case and names the current site.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "forumTopicDescription");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.Write("The most recent posts from all of " + SiteContext.Current.Site.Name + "'s forum topics.");
            writer.RenderEndTag();

            writer.RenderEndTag();
        }

        private void SetSettings()
        {
            // Suggestions stay off unless the module setting turns them on.
            _enableTopicSuggestion = GetBooleanSetting("EnableTopicSuggestion", false);
        }

        /// <summary>
        /// Only hides the panel; when suggestions are enabled, the panel's visibility is left as
        /// the markup sets it.
        /// </summary>
        private void RenderSuggestTopic()
        {
            if (!_enableTopicSuggestion)
            {
                suggestForumTopicPanel.Visible = false;
            }
        }
        #endregion
    }
}
