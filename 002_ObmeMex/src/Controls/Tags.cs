/*
 * Shows the tags attached to one content item as a list of links to the tag search page, and
 * offers tag creation only to signed-in users. OnLoad renders the list into pnlTagNames. It then
 * reads whether the user is authenticated and shows either pnlTagAdd or a sign-in message in
 * pnlMessage. OnPreRender uses that stored flag to register, once per page, a script that passes
 * the content type, content id, search URL, site id and user id to VP.Tag. Callers set
 * TagContentType and TagContentId before the control loads.
 */
namespace ObmeMex.Controls
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    /// <summary>
    /// Tags class
    /// </summary>
    public class Tags : UserControlBase
    {
        #region Class Members

        private TagService _tagService = ServiceFactory.CreateService<TagService>();
        /// <summary>
        /// One instance serves both the authentication check in OnLoad and the user id read in
        /// OnPreRender.
        /// </summary>
        private SecurityManager _securityManager = new SecurityManager();

        /// <summary>
        /// Set in OnLoad and read in OnPreRender, so the script is registered only when OnLoad has
        /// run for this request.
        /// </summary>
        private bool _isUserAuthenticated;

        #endregion  Class Members

        #region Controls
        protected Panel pnlTagAdd;
        protected Panel pnlMessage;
        protected Panel pnlTagNames;
        #endregion Controls

        #region Properties

        /// <summary>
        /// To get or set the ContentType
        /// </summary>
        public ContentType TagContentType { get; set; }

        /// <summary>
        /// To get or set the ContentId.
        /// </summary>
        public int TagContentId { get; set; }

        #endregion Properties

        #region Event Handlers
        /// <summary>
        /// Page onload method
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Tags are listed for every visitor; only the add panel depends on authentication.
            this.DisplayTags();
            this._isUserAuthenticated = this._securityManager.IsAuthenticated;

            if (this._isUserAuthenticated)
            {
                this.pnlTagAdd.Visible = true;
                this.pnlMessage.Visible = false;
            }
            else
            {
                this.pnlTagAdd.Visible = false;
                this.pnlMessage.Controls.Add(new LiteralControl("Please Login or Register to Create Tags"));
                this.pnlMessage.Visible = true;
            }
        }

        /// <summary>
        /// Display Tags
        /// </summary>
        private void DisplayTags()
        {
            // An empty collection still produces an empty ul with id tags.
            TagCollection tags = _tagService.GetTags(TagContentType, TagContentId);
            using (var sw = new StringWriter(CultureInfo.CurrentCulture))
            {
                var writer = new HtmlTextWriter(sw);

                writer.AddAttribute(HtmlTextWriterAttribute.Id, "tags");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "tags");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (Tag tag in tags)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "tagElement");
                    writer.RenderBeginTag(HtmlTextWriterTag.Li);

                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "tagLink");
                    // Each link points to the tag search page for the tag's id, formatted with
                    // invariant culture; the tag name is HTML-encoded as the link text.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlBuilder.GetTagSearchPageUrl(tag.Id.ToString(CultureInfo.InvariantCulture)));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText(tag.TagName);
                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }

                writer.RenderEndTag();

                this.pnlTagNames.Controls.Add(new LiteralControl(sw.ToString()));
                writer.Dispose();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Pre render functionality
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this._isUserAuthenticated)
            {
                const string PageScriptKey = "Tags";
                // The key limits registration to once per page: a second Tags control on the same
                // page adds no script, so the values come from whichever control registered first.
                if (!SiteContext.Current.PageScripts.ContainsKey(PageScriptKey))
                {
                    int userId = this._securityManager.UserId;
                    // Built with the text -TagId- in place of a tag id, and passed to the script
                    // as TagResultsUrl.
                    string tagSearchUrl = UrlBuilder.GetTagSearchPageUrl("-TagId-");

                    // The values are joined into JavaScript assignments. The content type is sent
                    // as its integer value, and every value except TagSiteId is quoted as a
                    // string.
                    string script = "VP.Tag.TagContentType = '" + ((int)this.TagContentType).ToString(CultureInfo.InvariantCulture) +
                       "';" + "VP.Tag.TagContentId = '" + this.TagContentId.ToString(CultureInfo.InvariantCulture) +
                       "';" + "VP.Tag.TagResultsUrl = '" + tagSearchUrl + "';" + "VP.Tag.TagSiteId = " + this.SiteId.ToString() + ";" +
                       "VP.Tag.TagUserId = '" + userId.ToString(CultureInfo.InvariantCulture) + "';";
                    SiteContext.Current.PageScripts.Add(PageScriptKey, script);
                }
            }
        }
        #endregion Event Handlers
    }
}
