/*
 * Renders a row of content-sharing options (Twitter, Facebook, LinkedIn, email, print, comments)
 * for one piece of site content, and marks the module empty when no content can be identified. On
 * load, ContentId resolves the content type from the SharingContentType setting and the id from
 * the query string, the current page or the lead ids. A non-zero id triggers rendering. Each
 * Render method appends markup to one shared HtmlTextWriter whose buffer ends up in a Literal.
 * Hidden fields carry the privacy-policy link, user info, id, URL and type into the page.
 * ContentUrl, ContentId and LeadRequestContentType are computed on first use and cached in fields.
 */
namespace ObmeMex.Modules.Page
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web.UI;
    using System.Xml.Serialization;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Parameters;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;
    using VerticalPlatform.Core.Web;

    /// <summary>
    /// ContentSharing
    /// </summary>
    public partial class ContentSharing : ModuleBase
    {
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        /// <summary>
        /// Set only by OnLoad when no content id could be resolved; IsEmpty returns it.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Nullable so that a null value means the ctid query value has not been read yet.
        /// </summary>
        private ContentType? _leadRequestContentType;
        private ContentType _contentType;
        /// <summary>
        /// Zero means "not resolved yet", so ContentId keeps calling DetermineContentDetails while
        /// it stays zero.
        /// </summary>
        private int _contentId;
        /// <summary>
        /// Cache for ContentUrl; once non-empty it is returned without being rebuilt.
        /// </summary>
        private string _contentUrl;

        /// <summary>
        /// Get Modules Empty Status
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Get Content Url
        /// </summary>
        public string ContentUrl
        {
            get
            {
                // When EnableGetCurrentUrl is on, the current request URL is shared instead of the
                // content's fixed URL.
                if (GetBooleanSetting("EnableGetCurrentUrl", false) && string.IsNullOrEmpty(_contentUrl))
                {
                    _contentUrl = SiteContext.Current.Url;
                }
                else if(string.IsNullOrEmpty(_contentUrl))
                {
                    // Builds an absolute link from the site root plus the fixed URL for the
                    // content type and id. Arguments are evaluated left to right, so _contentType
                    // is read before the ContentId getter runs. This relies on OnLoad having
                    // resolved ContentId before any rendering reads ContentUrl.
                    var url = UrlProvider.GetSiteUrl(SiteContext.Current.Site.Id);
                    var fixedUrl = ServiceFactory.CreateService<FixedUrlService>().GetFixedUrl(_contentType, ContentId).Url;
                    _contentUrl = url + fixedUrl;
                }

                return _contentUrl;
            }
        }

        /// <summary>
        /// Content Id
        /// </summary>
        public int ContentId
        {
            get
            {
                // Resolution is retried on every read while the id is zero, so pages with no
                // resolvable content repeat the lookup each time.
                if (_contentId == 0)
                {
                    DetermineContentDetails();
                }

                return _contentId;
            }
        }

        private void DetermineContentDetails()
        {
            int contentTypeId;

            // If the setting is missing or not numeric, _contentType keeps its previous value,
            // which is the enum's default when nothing has set it.
            if (int.TryParse(GetSetting("SharingContentType"), out contentTypeId))
            {
                _contentType = (ContentType)contentTypeId;
            }

            string id = string.Empty;

            switch (_contentType)
            {
                case ContentType.Product:
                    id = Request.QueryString["pid"];
                    // Only a missing pid falls back to lead ids; a pid that is present but not
                    // numeric leaves the id at zero.
                    if (id == null)
                    {
                        _contentId = GetContentIdFromLeads();
                    }
                    break;
                case ContentType.Category:
                    id = Request.QueryString["catid"];
                    break;
                case ContentType.Article:
                    id = Request.QueryString["aid"];
                    break;
                case ContentType.FormTemplate:
                    id = Request.QueryString["ftid"];
                    break;
                case ContentType.FormTemplateHistory:
                    id = Request.QueryString["fthid"];
                    break;
                case ContentType.Page:
                    // Page content uses the current page's own id rather than a query value.
                    var page = SiteContext.Current.CurrentPage;
                    id = page.Id.ToString();
                    break;
                // These content types yield no id, so the module ends up empty for them.
                case ContentType.PageRevision:
                    break;
                case ContentType.Campaign:
                    break;
                case ContentType.HomePage:
                    break;
                default:
                    break;
            }

            int contentId;

            // The lead fallback takes priority; a parsed query id is used only when that fallback
            // left the id at zero. Example: Category with catid=42 gives 42, while catid=abc
            // leaves 0.
            if (_contentId == 0 && int.TryParse(id, out contentId))
            {
                _contentId = contentId;
            }
        }

        private int GetContentIdFromLeads()
        {
            int id = 0;

            // Requires a non-empty lids value, and the lead request type must be Product (the
            // default when ctid is absent).
            if (!string.IsNullOrEmpty(Request.QueryString["lids"]) && LeadRequestContentType == ContentType.Product)
            {
                var leads = _leadService.GetLeads(Request.QueryString["lids"]);

                // Only product leads count, and duplicates collapse. Leads for products 7 and 7
                // give a single id of 7, but leads for 7 and 9 give two ids and the result stays
                // 0.
                var productsIds = leads.Where(l => l.ContentType == ContentType.Product).Select(l => l.ContentId).Distinct();

                if (productsIds.Count() == 1)
                {
                    id = productsIds.First();
                }
            }

            return id;
        }

        /// <summary>
        /// OnLoad Event
        /// </summary>
        /// <param name="e">link to EventArgs</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Reading ContentId here is the step that resolves _contentType and _contentId before
            // any rendering uses them.
            if (ContentId != 0)
            {
                RenderContentSharingOptions();
            }
            else
            {
                _isEmpty = true;
            }
        }

        private string GetLogedInUserInformation()
        {
            string userInformation = string.Empty;

            // Anonymous users and non-positive ids yield an empty string.
            if (SiteContext.Current.CurrentUser != null && SiteContext.Current.CurrentUser.UserId > 0)
            {
                PublicUserProfile publicUserProfile = ServiceFactory.CreateService<UserService>().GetUserProfile(SiteContext.Current.CurrentUser.UserId);

                // Format is "id|First Last". If no profile is found the names become null, so user
                // 12 yields "12| ".
                userInformation = SiteContext.Current.CurrentUser.UserId + "|" + publicUserProfile?.FirstName + " " + publicUserProfile?.LastName;
            }

            return userInformation;
        }

        private void RenderContentSharingOptions()
        {
            // All sharing blocks are written into this single invariant-culture buffer. The order
            // of the calls below is the order in which they appear in the page.
            using (HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture)))
            {
                RenderModuleText(writer);
                RenderTwitterSharing(writer);
                RenderFacebookLikeShare(writer);
                RenderLinkedInSharing(writer);
                RenderShareViaEmail(writer);
                RenderPrintContent(writer);
                RenderCommentContent(writer);
                // The privacy-policy markup is HTML-encoded so it is stored as text in the hidden
                // field value; it is an empty string when the site has no policy URL.
                hdnPrivacyPolicy.Value = Server.HtmlEncode(RenderSiteParameter());
                hdnUserInfo.Value = GetLogedInUserInformation();
                hdnContentId.Value = ContentId.ToString(CultureInfo.InvariantCulture);
                hdnContentUrl.Value = ContentUrl.ToString(CultureInfo.InvariantCulture);
                // The content type is stored as its numeric enum value.
                hdnContentType.Value = ((int)_contentType).ToString();
                // The Literal receives the whole buffer in one assignment, after every block has
                // been written.
                ltlContentSharing.Text = writer.InnerWriter.ToString();
            }
        }

        private ContentType LeadRequestContentType
        {
            get
            {
                // Computed once per control instance. Product is the fallback whenever ctid is
                // missing or not an integer.
                if (!_leadRequestContentType.HasValue)
                {
                    _leadRequestContentType = ContentType.Product;

                    string contentType = Request.QueryString["ctid"];
                    int ctid;

                    if (!string.IsNullOrEmpty(contentType) && int.TryParse(contentType, out ctid))
                    {
                        _leadRequestContentType = (ContentType)ctid;
                    }
                }

                return _leadRequestContentType.Value;
            }
        }

        private string RenderSiteParameter()
        {
            // Looks up the site's PrivacyPolicyUrl parameter. A missing parameter or an empty
            // value produces no markup.
            var sitePrivacyPolicy = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.PrivacyPolicyUrl);
            StringWriter output = new StringWriter(CultureInfo.CurrentCulture);

            using (HtmlTextWriter writer = new HtmlTextWriter(output))
            {
                if (sitePrivacyPolicy != null && !string.IsNullOrEmpty(sitePrivacyPolicy.ParameterValue))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "privacyPolicy");
                    writer.RenderBeginTag(HtmlTextWriterTag.Li);
                    // The stored parameter value is used directly as the link target and opens in
                    // a new window.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, sitePrivacyPolicy.ParameterValue);
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, "Privacy Policy");
                    writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write("Privacy Policy");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }

                // Returns the list item markup, or an empty string when the parameter was absent.
                return output.ToString();
            }
        }

        private void RenderModuleText(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "contentShareModuleText");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            // The ContentSharingText setting is written without encoding inside a div with a
            // nested paragraph.
            String contentSharingText = GetSetting("ContentSharingText");
            writer.Write(contentSharingText);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        private void RenderTwitterSharing(HtmlTextWriter writer)
        {
            // render tweet data if enabled
            if (GetBooleanSetting("ShareOnTwitter", true))
            {
                // With HtmlTextWriter, attributes added before RenderBeginTag belong to that tag.
                // Each block here therefore queues its attributes, opens the tag, then closes it
                // with RenderEndTag.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "tweets");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "//platform.twitter.com/widgets.js");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "twitter-share-button");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "//twitter.com/share");
                // Both the shared URL and the count URL use the resolved ContentUrl, and the site
                // name is passed as the via value.
                writer.AddAttribute("data-url", ContentUrl);
                writer.AddAttribute("data-count", "horizontal");
                writer.AddAttribute("data-counturl", ContentUrl);
                writer.AddAttribute("data-via", SiteContext.Current.Site.Name);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Tweet");
                writer.RenderEndTag();

                // for article
                if (_contentType == ContentType.Article)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Name, "twitter:card");
                    writer.AddAttribute(HtmlTextWriterAttribute.Content, "summary");
                    writer.RenderBeginTag(HtmlTextWriterTag.Meta);
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }
        }

        private void RenderFacebookLikeShare(HtmlTextWriter writer)
        {
            // Both Facebook options default to off, and the wrapper span is written only when at
            // least one is enabled.
            bool shareOnfacebook = GetBooleanSetting("ShareOnFacebook", false);
            bool facebookLike = GetBooleanSetting("LikeOnFacebook", false);

            if (shareOnfacebook || facebookLike)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "facebook");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                // The fb-root div and the SDK script are emitted once and shared by the like and
                // share buttons below.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "fb-root");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "//connect.facebook.net/en_US/all.js#xfbml=0");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();

                if (facebookLike)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "facebookLike");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    // The outer div gets facebookLike and the inner div gets fb-like. The like
                    // button points at ContentUrl and has its own share option turned off.
                    writer.AddAttribute("class", "fb-like");
                    writer.AddAttribute("data-href", ContentUrl);
                    writer.AddAttribute("data-layout", "button_count");
                    writer.AddAttribute("data-action", "like");
                    writer.AddAttribute("data-show-faces", "true");
                    writer.AddAttribute("data-share", "false");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write("Facebook");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }

                if (shareOnfacebook)
                {
                    // The share button is rendered independently of the like button, so both can
                    // appear side by side in the same span.
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "facebookShare");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.AddAttribute("class", "fb-share-button");
                    writer.AddAttribute("data-href", ContentUrl);
                    writer.AddAttribute("data-layout", "button_count");
                    writer.AddAttribute("data-mobile-iframe", "false");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.Write("Facebook");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }
        }

        private void RenderShareViaEmail(HtmlTextWriter writer)
        {
            // Email sharing defaults to on. The anchor carries the fixed ids
            // liContentShareViaEmail and btnContentShareViaEmail.
            if (GetBooleanSetting("ShareViaEmail", true))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "shareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "contenttShareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "liContentShareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "btnContentShareViaEmail");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ContentEmailShare");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Email");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }

        private void RenderLinkedInSharing(HtmlTextWriter writer)
        {
            // render linkedIn Share data
            if (GetBooleanSetting("ShareOnLinkedin", true))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "linkedin");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "//platform.linkedin.com/in.js");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();
                // This second script element carries the IN/Share type and the data-url; it is
                // separate from the loader script above.
                writer.AddAttribute("data-counter", "right");
                writer.AddAttribute("type", "IN/Share");
                writer.AddAttribute("data-url", ContentUrl);
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.Write("Linkedin");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }

        private void RenderPrintContent(HtmlTextWriter writer)
        {
            // render print content option if enabled
            if (GetBooleanSetting("EnablePrint", true))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "print");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "contentPrint");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "liPrintButton");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "btnPrint");

                // Articles get the articlePrinting class and all other content types get
                // contentPrinting, so the two can be told apart by class.
                if (_contentType == ContentType.Article)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "articlePrinting");
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "contentPrinting");
                }

                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Print");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }

        private void RenderCommentContent(HtmlTextWriter writer)
        {
            // render comment content option if enabled
            if (GetBooleanSetting("EnableComment", true))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "comment");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "contentComment");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "liCommentButton");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "btnComment");
                // The link targets the #disqus_thread anchor on the same page rather than another
                // URL.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#disqus_thread");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon comments");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Comments");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }
}
