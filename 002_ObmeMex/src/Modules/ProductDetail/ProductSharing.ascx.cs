/*
 * Renders sharing options for a product, namely a Twitter button, a Facebook like button and an
 * email share link, into the ltlProductSharing literal. It also fills hidden fields with the
 * product id, the full product URL, privacy-policy markup and signed-in user details. OnInit
 * resolves the product id from "pid" or, failing that, from the leads named in "lids". Only a
 * nonzero id loads settings, site details and the product's fixed URL, and composes the full URL
 * from the site alias plus the fixed URL. OnLoad renders only for a nonzero id, so the fields set
 * in OnInit are in place by then.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using VerticalPlatform.Core.Data.Entities;
using System.Globalization;
using System.IO;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;

namespace ObmeMex.Modules.ProductDetail
{
    public partial class ProductSharing : ModuleBase
    {
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private int _productId;
        /// <summary>
        /// Cache for the content type taken from "ctid"; null until LeadRequestContentType is first
        /// read.
        /// </summary>
        private ContentType? _leadRequestContentType;
        private bool _enableShareViaEmail;
        private bool _enableShareOnTwitter;
        private bool _enableSharingOnFacebook;
        private string _facebookAppId;
        /// <summary>
        /// Path returned by the fixed URL service; PopulateFullProductUrl joins it to
        /// _currentSiteHttpAlias.
        /// </summary>
        private string _productFixedUrl;
        private string _currentSiteName;
        private int _currentSiteId;
        private string _currentSiteHttpAlias;
        private string _productFullUrl;
        /// <summary>
        /// Starts true, so the module is empty unless OnInit resolves a nonzero product id.
        /// </summary>
        private bool _isEmpty = true;

        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Order matters here: PopulateFullProductUrl concatenates the site alias and the fixed
        /// URL, so PopulateCurrentSiteDetail and PopulateProductFixedURL must run before it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            PopulateEntitiesFromQueryString();

            if (_productId != 0)
            {
                _isEmpty = false;

                PopulateModuleSettings();

                PopulateCurrentSiteDetail();

                PopulateProductFixedURL();

                PopulateFullProductUrl();
            }
        }

        private void PopulateCurrentSiteDetail()
        {
            _currentSiteId = MelraDex.Web.SiteContext.Current.Site.Id;
            _currentSiteName = MelraDex.Web.SiteContext.Current.Site.Name;
            _currentSiteHttpAlias = UrlProvider.GetSiteUrl(_currentSiteId);
        }

        private void PopulateProductFixedURL()
        {
            var fixedUrl = ServiceFactory.CreateService<FixedUrlService>().GetFixedUrl(ContentType.Product, _productId);
            _productFixedUrl = fixedUrl.Url;
        }

        private void PopulateFullProductUrl()
        {
            // Plain string concatenation: no slash is added or removed between the alias and the
            // fixed path.
            _productFullUrl = _currentSiteHttpAlias + _productFixedUrl;
        }

        private void PopulateEntitiesFromQueryString()
        {
            int productId;

            if (int.TryParse(Request.QueryString["pid"], out productId))
            {
                _productId = productId;
            }

            // Fallback used only when pid gave no id, "lids" is present, and the content type
            // resolves to Product, which it also does when "ctid" is absent or not an integer.
            if (_productId == 0
                && !String.IsNullOrEmpty(Request.QueryString["lids"])
                && LeadRequestContentType == ContentType.Product)
            {
                // Each lead's ContentId is joined into a comma list, split back and deduplicated;
                // e.g. leads with ContentIds 5 and 5 give one id, 5, while 5 and 7 give two.
                var distictProductIds =
                    _leadService.GetLeads(Request.QueryString["lids"])
                        .GetCommaSeparatedString<Lead>(x => x.ContentId)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Distinct().ToArray();

                // Only a single distinct product is accepted; with several, or none, _productId
                // stays 0 and the module remains empty.
                if (distictProductIds.Length == 1)
                {
                    _productId = Convert.ToInt32(distictProductIds[0], CultureInfo.InvariantCulture);
                }
            }
        }

        private void PopulateModuleSettings()
        {
            _enableShareViaEmail = GetBooleanSetting("ShareViaEmail", true);
            _enableShareOnTwitter = GetBooleanSetting("ShareOnTwitter", true);
            _enableSharingOnFacebook = GetBooleanSetting("ShareOnFacebook", true);

            // The app id is read only when Facebook sharing is on, because only
            // RenderFacebookSharing uses it.
            if (_enableSharingOnFacebook)
            {
                _facebookAppId = GetSetting("FacebookAppId");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (_productId != 0)
            {
                RenderProductSharingOptions();
            }
        }

        /// <summary>
        /// Returns "userId|FirstName LastName" for a signed-in user with a positive id, and an
        /// empty string otherwise; e.g. user 42 named Ann Lee gives "42|Ann Lee". If no profile is
        /// found, the null-conditional parts add nothing, giving "42| ".
        /// </summary>
        private string GetLogedInUserInformation()

        {
            string logedInUserInformation = String.Empty;

            if (MelraDex.Web.SiteContext.Current.CurrentUser != null && SiteContext.Current.CurrentUser.UserId > 0)
            {
                var userService = ServiceFactory.CreateService<UserService>();

                var publicUserProfile = userService.GetUserProfile(SiteContext.Current.CurrentUser.UserId);

                logedInUserInformation = (SiteContext.Current.CurrentUser.UserId + "|" + publicUserProfile?.FirstName + " " + publicUserProfile?.LastName);
            }

            return logedInUserInformation;
        }

        /// <summary>
        /// The writer collects the module text and then the enabled Twitter, Facebook and email
        /// options, so they appear in that order. The hidden fields are filled separately and are
        /// not part of the literal.
        /// </summary>
        private void RenderProductSharingOptions()

        {
            StringWriter rmWriter = new StringWriter(CultureInfo.InvariantCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(rmWriter);
            RenderModuleText(htmlWriter);
            RenderTwitterSharing(htmlWriter);
            RenderFacebookSharing(htmlWriter);
            RenderShareViaEmail(htmlWriter);
            // The privacy link markup is HTML-encoded before it is stored in the hidden field; it
            // is an empty string when the site has no privacy-policy parameter.
            hdnPrivacyPolicy.Value = Server.HtmlEncode(RenderSiteParameter());
            hdnUserInfo.Value = GetLogedInUserInformation();
            hdnProductId.Value = _productId.ToString(CultureInfo.InvariantCulture);
            hdnProductUrl.Value = _productFullUrl.ToString(CultureInfo.InvariantCulture);
            ltlProductSharing.Text = rmWriter.ToString();
        }

        /// <summary>
        /// Computed once and then cached. It defaults to Product when "ctid" is missing or not an
        /// integer; otherwise the integer is cast straight to ContentType.
        /// </summary>
        private ContentType LeadRequestContentType
        {
            get
            {
                if (!_leadRequestContentType.HasValue)
                {
                    _leadRequestContentType = ContentType.Product;

                    string contentType = Request.QueryString["ctid"];
                    int contentTypeId;
                    if (!string.IsNullOrEmpty(contentType)
                        && int.TryParse(contentType, out contentTypeId))
                    {
                        _leadRequestContentType = (ContentType)contentTypeId;
                    }
                }

                return _leadRequestContentType.Value;
            }
        }

        /// <summary>
        /// Builds an li with a link that opens the policy URL in a new window; returns an empty
        /// string when the parameter is absent or blank.
        /// </summary>
        private string RenderSiteParameter()
        {
            var siteParameter = _siteService.GetSiteParameter(_currentSiteId, ParameterType.PrivacyPolicyForLeadForm);

            StringWriter rmWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(rmWriter);

            if (siteParameter != null && !String.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "privacyPolicy");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, siteParameter.ParameterValue);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, "Privacy Policy");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write("Privacy Policy");
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }

            return rmWriter.ToString();
        }

        private void RenderModuleText(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "productShareModuleText");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.Write("Share this product with your colleagues");
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Emits a span holding the Twitter widget script and a share anchor; its data attributes
        /// carry the full product URL as both the shared and counted URL, and the site name as the
        /// via value.
        /// </summary>
        private void RenderTwitterSharing(HtmlTextWriter writer)
        {
            if (_enableShareOnTwitter)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "tweets");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                writer.AddAttribute(HtmlTextWriterAttribute.Type, @"text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, @"//platform.twitter.com/widgets.js");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "twitter-share-button");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, @"//twitter.com/share");
                writer.AddAttribute("data-url", _productFullUrl);
                writer.AddAttribute("data-count", "horizontal");
                writer.AddAttribute("data-counturl", _productFullUrl);
                writer.AddAttribute("data-via", _currentSiteName);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Tweet");
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }

        private void RenderFacebookSharing(HtmlTextWriter writer)
        {
            if (_enableSharingOnFacebook)
            {
                // Without an app id the SDK URL carries only xfbml=1; with one, appId is placed
                // before it in the fragment.
                string source = @"//connect.facebook.net/en_US/all.js#xfbml=1";

                if (!string.IsNullOrEmpty(_facebookAppId))
                {
                    source = @"//connect.facebook.net/en_US/all.js#appId=" + _facebookAppId + "&xfbml=1";
                }

                // The fb-root div, the SDK script and an fb:like element all go inside one span;
                // the like element points at the full product URL with fixed layout options.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "facebook");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);

                writer.AddAttribute(HtmlTextWriterAttribute.Id, "fb-root");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Type, @"text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, source);
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();


                writer.AddAttribute(HtmlTextWriterAttribute.Href, _productFullUrl);
                writer.AddAttribute("send", "false");
                writer.AddAttribute("layout", "button_count");
                writer.AddAttribute(HtmlTextWriterAttribute.Width, "90");
                writer.AddAttribute("show_faces", "false");
                writer.AddAttribute("font", string.Empty);
                writer.RenderBeginTag("fb:like");
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Emits a list with one item holding an "Email" anchor with id btnProductShareViaEmail; no
        /// behaviour is attached to it in this class.
        /// </summary>
        private void RenderShareViaEmail(HtmlTextWriter writer)
        {
            if (_enableShareViaEmail)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "shareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "productShareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                writer.AddAttribute("runat", "server");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "liProductShareViaEmail");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "btnProductShareViaEmail");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ProductEmailShare");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Email");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }
}
