/*
 * Shows a signed-in user a checklist of articles related to the article named by the "aid" query
 * value, keeps only those that carry a lead form, and turns the checked ones into product leads.
 * OnLoad reads the module settings first. It then either submits a popup's preselected article ids
 * directly, or builds the checkbox list and buttons for a non-zero user id; otherwise it shows
 * only the first-page message. The list is rebuilt with the same control ids on every load, so the
 * click handlers that run after load find the checkboxes and reuse the filtered articles and their
 * lead forms. Submitting saves one lead per eligible vendor and replaces the list with download
 * links.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Web.Dto.Articles;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Services.Interfaces;
using System.Linq;
using MelraDex.Web;
using MelraDex.Web.UI;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Helpers;

using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web.Providers;

using WebControl = System.Web.UI.WebControls.WebControl;

namespace ObmeMex.Modules.Article
{
    using Article = VerticalPlatform.Core.Data.Entities.Article;

    /// <summary>
    /// Also exposes the analytics events gathered on the first request through
    /// IWebAnalyticsProvider.
    /// </summary>
    public class RelatedArticle : ModuleBase, IWebAnalyticsProvider
    {
        readonly IArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        readonly ILeadService _leadService = ServiceFactory.CreateService<LeadService>();
        readonly IContentService _contentService = ServiceFactory.CreateService<ContentService>();
	    readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        int _primaryArticleId;
        string _searchOptionsIds;
        string _articleTypeIds;
        bool _allArticles;
        string _thumbNailImageSize;
        /// <summary>
        /// Related articles that passed the lead-form filter in PopulateData. The list, its
        /// checkbox ids and btnRequestInfo_Click all walk this same collection.
        /// </summary>
        ArticleCollection _realatedArticles;
        /// <summary>
        /// Lead form per article id, filled by PopulateLeadData or replaced wholesale by
        /// SubmitPopupLeads. RenderDownloadLinks only shows articles found here.
        /// </summary>
        Dictionary<int, LeadFormResource> _leadFormResources;
        /// <summary>
        /// Stays 0 when the setting does not parse as an integer.
        /// </summary>
        int _numberOfArticles;
        bool _isRegisteredUserLead;
        /// <summary>
        /// Created in OnLoad before any click handler runs, so the handlers can read UserId from
        /// it; SubmitPopupLeads creates its own when it runs first.
        /// </summary>
        SecurityManager _securityManager;
        bool _showSynopsis;
        string _firstPageText;
        string _postbackText;
        string _requestInfoButtonTextNewUser;
        string _requestInfoButtonTextOldUser;
        ArticleTypeCollection _articleTypes;
        bool _showArticleTypeName;
        /// <summary>
        /// Stays 0 when the setting is empty or not a number; PopulateData then looks up property 0
        /// and loads custom values only if that lookup returns something.
        /// </summary>
        int _articleCustomPropertyId;
	    readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();
	    ArticleCustomPropertyCollection _articleCustomProperties;
	    readonly WebAnalytics _webAnalytics = new WebAnalytics();

        protected HtmlGenericControl mainDiv;
        protected PlaceHolder phArticle;
        protected PlaceHolder phDownloadLinks;
        protected PlaceHolder phErrorMessage;

        public bool IsPopupModule { get; set; }

        public bool IsPopupSubmit { get; set; }

        /// <summary>
        /// Article ids to submit when the module runs as a popup submit; they are joined into a
        /// comma list, so the host must set this before load.
        /// </summary>
        public List<int> PopupIdList { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Both collections are recreated on every load because the page instance is new per
            // request and the click handlers read them later in the same request.
            _leadFormResources = new Dictionary<int, LeadFormResource>();
            _realatedArticles = new ArticleCollection();
            _articleTypes = _articleService.GetArticleTypes(SiteId);
            LoadSettings();

            // A popup submit saves leads and shows download links without building the checkbox
            // list or checking analytics.
            if (IsPopupModule && IsPopupSubmit)
            {
                SubmitPopupLeads();
                return;
            }
		

            // track webanlytics 
            if ( IsPostBack == false)
            {
                // Events are added only on the first request, so a postback from the buttons does
                // not record them again.
                SetWebAnalytics();
            }

            _securityManager = new SecurityManager();
            // The list, and with it the buttons whose Click handlers must be re-attached on
            // postback, is built only for a non-zero user id.
            if (_securityManager.UserId != 0)
            {

                PopulateData();
                RenderArticles();

            }
            else
            {
                RenderModuleMessage(_firstPageText);
            }

        }

        private void LoadSettings()
        {
            _articleTypeIds = GetSettingValue("RelatedArticleModuleArticleTypes", string.Empty);
            // The value goes to the article query as its last argument.
            _allArticles = GetBooleanSetting("RelatedShowPublishedOnly", false);
            // Defaults to the NoThumbMediaImage value written as a string; both thumbnail methods
            // compare against that exact text to skip images.
            _thumbNailImageSize = GetSettingValue("RelatedArticleThumbnailSize", ((int)ThumbImagesSize.NoThumbMediaImage).ToString());
            _searchOptionsIds = GetSettingValue("RelatedArticleModuleSearchOptions", string.Empty);
            // A missing setting yields "5", so five articles are requested by default.
            int.TryParse(GetSettingValue("RelatedArticleNumberOfArticles", "5"), out _numberOfArticles);
            _showSynopsis = GetBooleanSetting("RelatedArticleShowSynopsis", false);
            _firstPageText = GetSettingValue("RelatedArticleFirstPageText", string.Empty);
            _postbackText = GetSettingValue("RelatedArticlePostbackText", string.Empty);
            _requestInfoButtonTextNewUser = GetSettingValue("RelatedArticleSubmitButtonTextNewUser", string.Empty);
            _requestInfoButtonTextOldUser = GetSettingValue("RelatedArticleSubmitButtonTextOldUser", string.Empty);
            _showArticleTypeName = GetBooleanSetting("RelatedArticleShowArticleTypeName", false);
            // Uses GetSetting rather than GetSettingValue, unlike the other reads here.
            Int32.TryParse(GetSetting("RelatedArticleCustomProperty", string.Empty), out _articleCustomPropertyId);

            if (Request.QueryString["aid"] != null)
            {
                // When "aid" is absent or not a number the id stays 0, and no associated content,
                // skip button or primary download link is used.
                int.TryParse(Request.QueryString["aid"], out _primaryArticleId);
            }

            // Checking the this query string to know whether user is registered user or not
            if (string.IsNullOrEmpty(Request.QueryString["inur"]))
            {
                // Any non-empty "inur" value leaves the flag false, which switches the button text
                // to the new-user setting and hides the skip button.
                _isRegisteredUserLead = true;
            }
        }

        private void PopulateData()
        {
            // Each candidate needs its configuration entity loaded so its sections can be searched
            // for a lead form; only articles that have one are kept.
            foreach (Article article in GetRelatedArticles())
            {
                var articleInfo = _articleService.GetArticleConfigurationEntity(article.Id);
                if (PopulateLeadData(articleInfo))
                {
                    _realatedArticles.Add(article);
                }
            }

            var customProperty = _articleService.GetCustomProperty(_articleCustomPropertyId);
            // Ids are taken from the filtered list, so custom property values are fetched only for
            // articles that will be shown.
            var articleIdList = _realatedArticles.Select(a => a.Id.ToString()).ToList();
            if (customProperty != null)
            {
                // The ids are passed as one comma string, e.g. articles 4 and 9 give "4,9".
                _articleCustomProperties = _articleService.GetArticleCustomPropertyByNameArticleIdList(string.Join(",", articleIdList), customProperty.PropertyName);
            }
        }

        private ArticleCollection GetRelatedArticles()
        {
            // Stays empty without a primary article, so only the configured search options are
            // used.
            var associatedContentIds = string.Empty;
            if (_primaryArticleId != 0)
            {
                // Collects the search options linked to the primary article so related articles
                // share its search options.
                var contentToContentCollection = _contentService.GetContentToContentByContentTypes(SiteId, ContentType.Article, ContentType.SearchOption, _primaryArticleId);
                List<int> contentIds = contentToContentCollection?.Select(cc => cc.AssociatedContentId).ToList();
                associatedContentIds = string.Join(",", contentIds?.Select(s => s.ToString()));
            }

            // Merges the two lists: configured "12,15" and associated "40,41" become
            // "12,15,40,41"; with no configured options the associated list is used alone. The
            // field itself is overwritten, so the merged value holds for the rest of the request.
            if (!string.IsNullOrEmpty(associatedContentIds) && !string.IsNullOrEmpty(_searchOptionsIds))
                _searchOptionsIds = _searchOptionsIds + "," + associatedContentIds;
            else if (!string.IsNullOrEmpty(associatedContentIds))
                _searchOptionsIds = associatedContentIds;
            // The primary article id is passed along with the count, type ids and merged search
            // options.
            return _articleService.GetArticlesByArticleTypeAndSearchOptions(_numberOfArticles, _primaryArticleId, _articleTypeIds, _searchOptionsIds, SiteId, _allArticles);
        }

        /// <summary>
        /// Each lead-form section is stored under the article id. A later lead-form section of the
        /// same article replaces an earlier one.
        /// </summary>
        private bool PopulateLeadData(VerticalPlatform.Core.Web.Dto.Articles.Article articleInfo)
        {
            bool hasLeadData = false;
            foreach (Section section in articleInfo.Sections)
            {
                // Only the first lead-form resource in each section is considered; other resource
                // types are ignored.
                var leadFormResource = section.Resources.FirstOrDefault(r => r.ResourceType == ResourceType.LeadForm) as LeadFormResource; 
                if (leadFormResource != null)
                {
                    _leadFormResources[articleInfo.Id] = leadFormResource;
                    // Any one section with a lead form is enough for the article to be kept.
                    hasLeadData = true;
                }
            }

            return hasLeadData;
        }

        private void RenderArticles()
        {
            // The first-page message heads the list in both branches of OnLoad.
            RenderModuleMessage(_firstPageText);
            phArticle.Controls.Add(new LiteralControl("<div class=\"relatedArticle_div\">"));
            phArticle.Controls.Add(new LiteralControl("<ul class=\"relatedArticlesList\" >"));

            foreach (Article article in _realatedArticles)
            {
                RenderArticle(article);
            }

            phArticle.Controls.Add(new LiteralControl("</ul>"));
            phArticle.Controls.Add(new LiteralControl("<div class=\"information_div clearfix\" >"));
            phArticle.Controls.Add(new LiteralControl("<div class=\"info\" >"));
            // This fixed instruction text is always shown, whatever the settings say.
            phArticle.Controls.Add(new LiteralControl("Select the eBooks you are interested in and click 'Request Information'. All information has been saved from your previous request."));
            phArticle.Controls.Add(new LiteralControl("</div>"));
            // Rendering the request information button
            string requestInformationButtonText = "Request Information";
            // A setting overrides the default text only when non-empty: a registered user with
            // "Get it" configured sees "Get it", while an unregistered user with no new-user text
            // sees "Request Information".
            if (_isRegisteredUserLead && !string.IsNullOrEmpty(_requestInfoButtonTextOldUser))
            {
                requestInformationButtonText = _requestInfoButtonTextOldUser;
            }
            else if (!_isRegisteredUserLead && !string.IsNullOrEmpty(_requestInfoButtonTextNewUser))
            {
                requestInformationButtonText = _requestInfoButtonTextNewUser;
            }
            // With no articles there is nothing to submit, so the normal request button is left
            // out; popups get their own button instead.
            if (_realatedArticles.Count > 0 && !IsPopupModule)
            {
                var linkButton = new LinkButton();
                linkButton.ID = "btnRequestInfo";
                linkButton.CssClass = "request_button";
                linkButton.Text = requestInformationButtonText;
                linkButton.Click += btnRequestInfo_Click;
                phArticle.Controls.Add(linkButton);
            }
            // Rendering the request information button for popup
            if (IsPopupModule)
            {
                // This button has no Click handler; popup submission goes through IsPopupSubmit
                // and PopupIdList on a later load.
                var linkButton = new LinkButton();
                linkButton.ID = "btnPopupArticleSubmit";
                linkButton.CssClass = "popup_article_submit";
                linkButton.Text = requestInformationButtonText;
                phArticle.Controls.Add(linkButton);
            }
            // Rendering the skip button
            if (_isRegisteredUserLead && _primaryArticleId != 0)
            {
                phArticle.Controls.Add(new LiteralControl("<br/>"));
                var linkButton = new LinkButton();
                linkButton.ID = "btnSkip";
                linkButton.CssClass = "request_button_skip";
                linkButton.Text = "No, I am not interested";
                // Handlers attached here fire on postback only because this control is recreated
                // with the same ID during load.
                linkButton.Click += btnSkip_Click;
                phArticle.Controls.Add(linkButton);
            }
            phArticle.Controls.Add(new LiteralControl("</div>"));
            phArticle.Controls.Add(new LiteralControl("</div>"));
        }

        private void RenderArticle(Article article)
        {
            phArticle.Controls.Add(new LiteralControl("<li class=\"article-row\" >"));
            CheckBox chkEBooks = new CheckBox();
            chkEBooks.CssClass = "requested_article";
            // The id built from the article id is what btnRequestInfo_Click looks up, so the two
            // formats must stay identical.
            chkEBooks.ID = "chk_pro_" + article.Id.ToString(CultureInfo.InvariantCulture);
            phArticle.Controls.Add(chkEBooks);
            RenderArticleThumbnailImage(article, "relatedArticleThumbnail");
            RenderArticleDetails(article);
            phArticle.Controls.Add(new LiteralControl("</li>"));
        }

        private void RenderArticleDetails(Article article)
        {
            if (_showArticleTypeName)
            {
                // The type name comes from the site's article types loaded in OnLoad, matched on
                // the article's TypeId.
                var articleTypeName = _articleTypes.Where(at => at.Id == article.TypeId).FirstOrDefault().ArticleTypeName;

                if (_articleCustomProperties?.Any() == true)
                {
                    var articleCustomProperty = _articleCustomProperties.Where(cp => cp.ArticleId == article.Id).FirstOrDefault();
                    // A non-empty custom property value for this article replaces the type name;
                    // an absent or empty value keeps the type name.
                    articleTypeName = string.IsNullOrEmpty(articleCustomProperty?.CustomPropertyValue) ? articleTypeName : articleCustomProperty.CustomPropertyValue;
                }

                phArticle.Controls.Add(new LiteralControl("<p class=\"RelatedArticle-ArticleType\">"));
                phArticle.Controls.Add(new LiteralControl(articleTypeName));
                phArticle.Controls.Add(new LiteralControl("</p>"));
            }

            phArticle.Controls.Add(new LiteralControl("<h4 class=\"RelatedArticleTitle\">"));
            phArticle.Controls.Add(new LiteralControl(article.Title));
            phArticle.Controls.Add(new LiteralControl("</h4>"));

            if (_showSynopsis)
            {
                var summary = article.Summary;
                int synopsislength = 150;
                // Truncation happens only when the setting parses to a positive number; a missing
                // or non-numeric setting leaves the summary whole.
                int.TryParse(GetSetting("RelatedArticleSynopsisLength", string.Empty), out synopsislength);
                if (synopsislength > 0 && summary.Length > synopsislength)
                {
                    // Example: with a 150 limit a 400-character summary is cut by TruncateHtml to
                    // 150 characters and "..." is appended; a 120-character summary is shown
                    // unchanged.
                    summary = HtmlHelper.TruncateHtml(summary, synopsislength, "") + "...";
                }

                phArticle.Controls.Add(new LiteralControl("<div class=\"RelatedArticleSummery\">"));
                phArticle.Controls.Add(new LiteralControl(summary));
                phArticle.Controls.Add(new LiteralControl("</div>"));
            }
        }

        private void RenderArticleThumbnailImage(Article article, string cssClass)
        {
            // Compares text, not numbers, so the setting must match the enum value exactly to
            // suppress the image.
            if (!_thumbNailImageSize.Equals(((int)ThumbImagesSize.NoThumbMediaImage).ToString()))
            {

                var site = ServiceFactory.CreateService<SiteService>().GetSite(article.SiteId);
                // The setting must hold an integer here; it is cast directly to ThumbImagesSize
                // for the image lookup.
                int imageSize = int.Parse(_thumbNailImageSize);
                string thumbnailImageUrl = _mediaService.GetContentImage(site, ContentType.Article, article.ThumbnailImageCode, (ThumbImagesSize)imageSize);
                // The alt text is the title reduced to plain text by GetPureText.
                string thumbnailImageAlt = HtmlHelper.GetPureText(article.Title);
                phArticle.Controls.Add(new LiteralControl("<div class=\"" + cssClass + "\">"));
                phArticle.Controls.Add(new LiteralControl("<img src=\"" + thumbnailImageUrl + "\" alt=\"" + thumbnailImageAlt + "\" />"));
                phArticle.Controls.Add(new LiteralControl("</div>"));
            }
        }

        /// <summary>
        /// Runs after OnLoad on postback, so _realatedArticles, _leadFormResources and the
        /// checkboxes have already been rebuilt for this request.
        /// </summary>
        protected void btnRequestInfo_Click(object sender, EventArgs e)
        {
            var ipAddress = IPAddressHelper.GetRequestIP(Request);
            var ipAddressNum = IPAddressHelper.IPAddressToNumber(ipAddress);
            LeadCollection leads = new LeadCollection();
            var selectedArticles = new List<Article>();
            foreach (Article rArticle in _realatedArticles)
            {
                // Looks up the checkbox by the id RenderArticle gave it; its Checked state
                // reflects the posted form.
                var chkBox = FindControl("chk_pro_" + rArticle.Id.ToString(CultureInfo.InvariantCulture)) as CheckBox;
                if (chkBox != null)
                {
                    LeadFormResource leadFormResource;
                    _leadFormResources.TryGetValue(rArticle.Id, out leadFormResource);
                    // An article is selected only when checked, has a lead form and a user id is
                    // present.
                    if (chkBox.Checked && leadFormResource != null && _securityManager.UserId != 0)
                    {
                        selectedArticles.Add(rArticle);
                        // ContentIds is a comma list of product ids, and each entry must parse as
                        // an integer for int.Parse.
                        var contentIds = leadFormResource.ContentIds.Split(',');
                        foreach (var contentid in contentIds)
                        {
                            int cid = int.Parse(contentid);
                            // One lead is made per eligible vendor: ContentIds "101,102" with two
                            // vendors for 101 and one for 102 gives three leads.
                            var vendors = GetProductVendors(cid, leadFormResource.CategoryId, leadFormResource.LeadTypeId);
                            foreach (ProductVendor pv in vendors)
                            {
                                var lead = _leadService.GetProductLead(SiteId, cid, leadFormResource.LeadTypeId, ipAddress, ipAddressNum, _securityManager.UserId, pv.VendorId);
                                leads.Add(lead);
                            }
                        }
                    }
                }
            }
            // When nothing produced a lead, a registered user still gets the download page; others
            // see the list unchanged.
            if (leads.Count > 0 && IsPostBack)
            {
                _leadService.SaveLeads(leads);
                RenderDownloadLinks(selectedArticles);
            }
            else if (_isRegisteredUserLead && IsPostBack)
            {
                RenderDownloadLinks(selectedArticles);
            }
        }

        /// <summary>
        /// Replaces the article list with download links: first the primary article's link if its
        /// lead was already submitted, then one link per selected article that has a lead form.
        /// </summary>
        private void RenderDownloadLinks(List<Article> selectedArticles)
        {
            // Clearing phArticle removes the checkbox list and buttons, then the postback message
            // is written in their place.
            phArticle.Controls.Clear();
            phDownloadLinks.Controls.Clear();
            RenderModuleMessage(_postbackText);

            if (_primaryArticleId != 0)
            {
                var primaryArticle = _articleService.GetArticleConfigurationEntity(_primaryArticleId);
                var article = _articleService.GetArticle(_primaryArticleId);
                var downloadContentUrl = string.Empty;
                var cssClassName = "RelatedArticlePrimaryResource";
                foreach (var section in primaryArticle.Sections)
                {
                    var leadFormResource = section.Resources.FirstOrDefault(r => r.ResourceType == ResourceType.LeadForm) as LeadFormResource;  
                    if (leadFormResource != null)
                    {
                        // Only the first product id of the primary article's lead form decides
                        // whether this user already submitted a lead.
                        var firstContentId = leadFormResource.ContentIds.Split(',').FirstOrDefault();
                        if (_leadService.IsLeadSubmitted( _securityManager.UserId, ContentType.Product, int.Parse(firstContentId)))  
                        {
                            downloadContentUrl = leadFormResource.DownloadContentUrl;
                            var cssClassThumbnail = cssClassName + "-thumbnail";
                            phDownloadLinks.Controls.Add(new LiteralControl("<div class=\"" + cssClassName + "\"> "));
                            RenderDowloadLinkThumbnailImage(article, cssClassThumbnail);
                            var primaryResourceHtml = "<a class=\"" + cssClassName + "-link\" href=\"" + downloadContentUrl + "\" target=\"_blank\"> " + article.Title + " </a>";
                            phDownloadLinks.Controls.Add(new LiteralControl(primaryResourceHtml));
                            phDownloadLinks.Controls.Add(new LiteralControl("</div>"));
                        }

                    }
                }
            }

            var cssClassNameOther = "RelatedArticleDownloadResource";
            phDownloadLinks.Controls.Add(new LiteralControl("<div class=\"" + cssClassNameOther + "-container\"> "));
            var cssClass = cssClassNameOther + "-thumbnail";
            var downloadcontentUrl = string.Empty;
            // Selected articles without a stored lead form are skipped, so no empty link boxes are
            // written.
            foreach (Article article in selectedArticles)
            {
                LeadFormResource leadFormResource;
                if (_leadFormResources.TryGetValue(article.Id, out leadFormResource))
                {
                    phDownloadLinks.Controls.Add(new LiteralControl("<div class=\"" + cssClassNameOther + "\"> "));
                    RenderDowloadLinkThumbnailImage(article, cssClass);
                    // Rendering the download url link
                    downloadcontentUrl = string.IsNullOrEmpty(leadFormResource.DownloadContentUrl) ? leadFormResource.RedirectUrl : leadFormResource.DownloadContentUrl;
                    var otherResourceHtml = "<a class=\"" + cssClassNameOther + "-link\" href=\"" + downloadcontentUrl + "\" target=\"_blank\"> " + article.Title + " </a>";
                    phDownloadLinks.Controls.Add(new LiteralControl(otherResourceHtml));
                    phDownloadLinks.Controls.Add(new LiteralControl("</div>"));
                }
            }
            // The container is always closed and written, even when no selected article produced a
            // link.
            phDownloadLinks.Controls.Add(new LiteralControl("</div>"));
        }

        protected void btnSkip_Click(object sender, EventArgs e)
        {
            // Passing an empty list shows only the primary article's link, if its lead was
            // submitted, and an empty container.
            RenderDownloadLinks(new List<Article>());
        }

        private void RenderModuleMessage(string Message)
        {
            phArticle.Controls.Add(new LiteralControl("<div class=\"related_article_message\">"));
            // The message is added as literal markup, so setting text may contain HTML.
            phArticle.Controls.Add(new LiteralControl(Message));
            phArticle.Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>
        /// Same image logic as RenderArticleThumbnailImage but writes into phDownloadLinks, which
        /// stays after phArticle is cleared.
        /// </summary>
        private void RenderDowloadLinkThumbnailImage(Article article, string cssClass)
        {
            if (!_thumbNailImageSize.Equals(((int)(ThumbImagesSize.NoThumbMediaImage)).ToString()))
            {
                var site = ServiceFactory.CreateService<SiteService>().GetSite(article.SiteId);
                int imageSize = int.Parse(_thumbNailImageSize);
                string thumbnailImageUrl = _mediaService.GetContentImage(site, ContentType.Article, article.ThumbnailImageCode, (ThumbImagesSize)imageSize);
                string thumbnailImageAlt = HtmlHelper.GetPureText(article.Title);
                phDownloadLinks.Controls.Add(new LiteralControl("<div class=\"" + cssClass + "\">"));
                phDownloadLinks.Controls.Add(new LiteralControl("<img src=\"" + thumbnailImageUrl + "\" alt=\"" + thumbnailImageAlt + "\" />"));
                phDownloadLinks.Controls.Add(new LiteralControl("</div>"));
            }
        }

        /// <summary>
        /// This method submit the leads for popup modules
        /// </summary>
        private void SubmitPopupLeads()
        {
            var articleService = ServiceFactory.CreateService<ArticleService>();
            var leadService = ServiceFactory.CreateService<LeadService>();
            var productService = ServiceFactory.CreateService<ProductService>();

            // OnLoad reaches this method before it creates the security manager, so one is made
            // here to read the user id.
            if (_securityManager == null)
            {
                _securityManager = new SecurityManager();
            }

            // Example: PopupIdList [7, 9] becomes "7,9" for the article lookup.
            string articleIds = string.Join(",", PopupIdList);
            var selectedArticles = articleService.GetArticlesByArticleIds(articleIds);
            var leadFormResources = new Dictionary<int, LeadFormResource>();
            var leads = new LeadCollection();

            foreach (var selectedArticle in selectedArticles)
            {
                var articleInfo = articleService.GetArticleConfigurationEntity(selectedArticle.Id);
                foreach (var section in articleInfo.Sections)
                {
                    var leadFormResource = section.Resources.FirstOrDefault(r => r.ResourceType == ResourceType.LeadForm) as LeadFormResource;
                    if (leadFormResource != null)
                    {
                        // Collected per article so the later swap into _leadFormResources lets
                        // RenderDownloadLinks find each popup article's lead form.
                        leadFormResources[selectedArticle.Id] = leadFormResource;

                        // The request IP and its numeric form are recorded on every lead.
                        var ipAddress = IPAddressHelper.GetRequestIP(Request);
                        var ipAddressNum = IPAddressHelper.IPAddressToNumber(ipAddress);

                        // Each comma-separated entry in ContentIds is one product id. An entry
                        // that does not parse leaves productId at 0.
                        foreach (var contentId in leadFormResource.ContentIds.Split(','))
                        {
                            var productId = 0;
                            int.TryParse(contentId, out productId);
                            var vendors = GetProductVendors(productId, leadFormResource.CategoryId, leadFormResource.LeadTypeId);
                            foreach (ProductVendor vendor in vendors)
                            {
                                var lead = _leadService.GetProductLead(SiteId, productId, leadFormResource.LeadTypeId, ipAddress, ipAddressNum, _securityManager.UserId, vendor.VendorId);
                                leads.Add(lead);
                            }
                        }
                    }
                }
            }

            if (leads.Count > 0)
            {
                leadService.SaveLeads(leads);
                // The dictionary is swapped in only after saving, and only when leads exist; with
                // no leads nothing is rendered.
                _leadFormResources = leadFormResources;
                RenderDownloadLinks(selectedArticles.ToList());
            }
        }

        /// <summary>
        /// Filters a product's vendors down to those that may receive a lead. The manufacturer is
        /// read once and reused for every vendor's content-level check.
        /// </summary>
        private ProductVendorCollection GetProductVendors(int productId, int categoryId, int leadTypeId)
        {
            ProductVendorCollection productVendors = new ProductVendorCollection();
            Vendor manufacturer = _productService.GetManufacturer(productId);
            // Each condition short-circuits, so a failing earlier check skips the later service
            // calls for that vendor.
            foreach (ProductVendor pv in _productService.GetProductVendorsByProductId(productId))
                if (!_productService.IsAllActionsDisableProduct(pv.ProductId) && _productService.GetVendor(pv.VendorId).Enabled && !_productService.IsAllActionsDisable(pv.VendorId) && _productService.LeadEnabled(pv.VendorId, pv.ProductId) &&
                    IsLeadActionEnableInContentLevels(pv.ProductId, manufacturer.Id, categoryId, leadTypeId))
                    productVendors.Add(pv);

            return productVendors;
        }

        private bool IsLeadActionEnableInContentLevels(int productId, int manufacturerId, int categoryId, int leadTypeId)
        {
            // Starts enabled, so the action counts as allowed unless a stored setting says
            // otherwise.
            var actionEnabled = true;
           
            // Passes the product, manufacturer, category and site ids so GetActionInformation can
            // resolve the lead action setting across these content levels.
            Dictionary<ContentType, int> contentInfoList = new Dictionary<ContentType, int>();
            contentInfoList.Add(ContentType.Product, productId);
            contentInfoList.Add(ContentType.Manufacturer, manufacturerId);
            contentInfoList.Add(ContentType.Category, categoryId);
            contentInfoList.Add(ContentType.Site, SiteId);

            var eActionInfo = _leadService.GetActionInformation(contentInfoList, leadTypeId);

            // A null result or one without ActionContent leaves the action enabled; only an
            // explicit disabled setting blocks the vendor.
            if (eActionInfo != null && eActionInfo.ActionContent != null)
            {
                if (!eActionInfo.ActionContent.Enabled)
                    actionEnabled = false;
            }

            return actionEnabled;
        }

        private void SetWebAnalytics()
        {
            // Each non-empty query value adds its own event, so one request can record several
            // events.
            if (!string.IsNullOrEmpty(Request.QueryString["alfp"]))
            {
                _webAnalytics.Events.Add("event10");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["alsp"]))
            {
                _webAnalytics.Events.Add("event2");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["stn"]))
            {
                _webAnalytics.Events.Add("event3");
            }

            if (!string.IsNullOrEmpty(Request.QueryString["sto"]))
            {
                _webAnalytics.Events.Add("event4");
            }
        }

        /// <summary>
        /// Returns the instance filled in OnLoad; on a postback or popup submit it holds no events
        /// from this module.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }
    }
}
