/*
 * Builds every response of a single ASP.NET page that hosts a per-page template control and fills
 * the head and body placeholders with titles, meta tags, canonical links, styles and scripts.
 * OnPreInit starts timing and copies article filters from the request into SiteContext; OnInit
 * sets frame headers, enforces login and loads the template named by the current page.
 * OnLoadComplete adds schema metadata, OnPreRender adds the icon, canonical link, client
 * variables, ad, header and body scripts and the status code, and OnPreRenderComplete emits
 * analytics, title and meta tags. PrepareMetadata must run before SetPageTitle and SetMetaTags,
 * because they read the fields it fills. OnUnload reports the elapsed time, and OnError turns a
 * page-not-found exception into a transfer or redirect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Templating;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Extensibility;
using MelraDex.Web;
using MelraDex.Web.UI;
using ScriptManager = MelraDex.Web.UI.ScriptManager;

namespace ObmeMex
{
    public partial class _Default : PageBase
    {
        /// <summary>
        /// SiteContext property key; when another part of the request has stored a title under it,
        /// SetPageTitle uses that title ahead of any other source.
        /// </summary>
        private const string PrimaryPageTitleKey = "PrimaryPageTitle";
        /// <summary>
        /// Started in OnPreInit and stopped in OnUnload, so the elapsed time covers nearly the
        /// whole page life cycle.
        /// </summary>
        private Stopwatch _stopwatch;
        private ScriptManager _bodyScriptManager;
        private ScriptManager _headerScriptManager;
        private ScriptManager _advertisementCodeManager;
        private PerformanceLogger _performanceLogger;
        /// <summary>
        /// Filled by PrepareMetadata from the content metadata list; a null value means no metadata
        /// supplied it, and the consumers then fall back to page or site values.
        /// </summary>
        private string _metaKeywords, _metaDescription, _metaRobots, _metaReferrerPolicy, _title;
        /// <summary>
        /// Each page instance creates its own service objects when it is constructed.
        /// </summary>
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private PageService _pageService = ServiceFactory.CreateService<PageService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

        /// <summary>
        /// Created on first use and bound to phBody, so every script added through it during the
        /// request ends up in that one placeholder.
        /// </summary>
        public ScriptManager BodyScriptManager
        {
            get
            {
                if (_bodyScriptManager == null)
                {
                    _bodyScriptManager = new ScriptManager(this.phBody);
                }
                return _bodyScriptManager;
            }
        }

        /// <summary>
        /// Created on first use and bound to phHeaderScript; SetCustomHeaderScript is the code here
        /// that writes to it.
        /// </summary>
        public ScriptManager HeaderScriptManager
        {
            get
            {
                if (_headerScriptManager == null)
                {
                    _headerScriptManager = new ScriptManager(this.phHeaderScript);
                }
                return _headerScriptManager;
            }
        }

        /// <summary>
        /// Created on first use and bound to phCustomAdCode; SetCustomJavascripts writes the
        /// advertisement code through it.
        /// </summary>
        public ScriptManager AdCodeManager
        {
            get
            {
                if (_advertisementCodeManager == null)
                {
                    _advertisementCodeManager = new ScriptManager(this.phCustomAdCode);
                }
                return _advertisementCodeManager;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Runs before the authorization check, so the frame header is set even when the
            // request ends in a redirect to the login page.
            AddCustomHeadersToResponse();

            // Check if page is secure
            if (!IsAuthorized())
            {
                // The current fixed URL is passed to the login/register page URL, so the visitor
                // can be sent back to this page after signing in.
                string redirectUrl = UrlBuilder.GetLogingRegisterPageUrl(UrlProvider.GenerateNavigateUrl(SiteContext.Current.FixedUrl, SiteContext.Current.Site.Id));
                // Response.Redirect with a single argument ends the response, so the template
                // below is not loaded for a visitor who is not authorized.
                Response.Redirect(redirectUrl);
            }

            string templateName = SiteContext.Current.CurrentPage.Template;

            // The page's Template value is the virtual path of a user control; when the loaded
            // control is not a TemplateBase, nothing is added and the page renders without a
            // template.
            TemplateBase templateBase = this.LoadControl(templateName) as TemplateBase;
            if (templateBase != null)
            {
                // Gives the template a reference back to this page, so it can reach members such
                // as the script managers.
                templateBase.PageBase = this;
                phTemplate.Controls.Add(templateBase);
            }

            // Called after the template is added; it reads SiteContext and the query string and
            // sets the form's class attribute.
            AddFormCssClass();
        }

        /// <summary>
        /// Adds the page name, the page identifier and the enabled sub home name as CSS classes of the form.
        /// </summary>
        private void AddFormCssClass()
        {
            // Spaces are removed so the page name forms one CSS class, for example "Product
            // Detail" becomes "ProductDetail".
            string pageName = SiteContext.Current.CurrentPage.Name.Replace(" ", string.Empty);
            var pageParameter = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.PageIdentifier);
            SubHome subHome = new SubHome();
            string shid = Request.QueryString["shid"];
            int subhomeId = 0;
            // Only a positive integer shid triggers the lookup; a missing, non-numeric or zero
            // value leaves the default SubHome in place.
            if (!string.IsNullOrEmpty(shid) && int.TryParse(shid, out subhomeId) && subhomeId > 0)
            {
                subHome = _categoryService.GetSubHome(SiteContext.Current.Site.Id, subhomeId);
            }

            // With page identifier "pd" and an enabled sub home named "Lab", the class attribute
            // becomes "ProductDetail pd Lab".
            if (pageParameter != null && !string.IsNullOrEmpty(pageParameter.ParameterValue))
                pageName = pageName + " " + pageParameter.ParameterValue;


            // GetSubHome may return null, so a null check comes before reading Enabled.
            if (subHome != null && subHome.Enabled)
            {
                pageName = pageName + " " + subHome.Name;
            }

            Form.Attributes.Add("class", pageName);
        }

        /// <summary>
        /// Checks if page is secured or not.
        /// </summary>
        /// <returns>True said page is authorized, otherwise false</returns>
        private bool IsAuthorized()
        {
            bool isValat = true;
            bool isAuthenticated = new SecurityManager().IsAuthenticated;
            SiteParameter secureSite = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.SecuredSite);
            // The login/register page itself is always authorized; otherwise a secured site would
            // send visitors to the login page again and again.
            if (SiteContext.Current.CurrentPage.Name != PFCPageNames.LoginRegister.ToString())
            {
                // The site counts as secured only when the parameter text is exactly "True"; any
                // other value, including "true", leaves the site open.
                if (secureSite != null && !string.IsNullOrEmpty(secureSite.ParameterValue) && secureSite.ParameterValue == "True" && !isAuthenticated)
                {
                    isValat = false;
                }

                // A page flagged LogIntoView requires sign-in even when the site as a whole is not
                // secured.
                if (SiteContext.Current.CurrentPage.LogIntoView && !isAuthenticated)
                {
                    isValat = false;
                }
            }

            return isValat;
        }

        /// <summary>
        /// Sets shortcut icon for the site.
        /// </summary>
        private void SetShortCutIcon()
        {
            var siteId = SiteContext.Current.Site.Id;
            // Checks the physical file under the site's media folder first, so no icon link is
            // written when the site has no shortcut.ico.
            if (System.IO.File.Exists(Server.MapPath("~/Media/") + siteId + "\\Images\\shortcut.ico"))
            {
                string url = ResolveUrl("~/Media/" + siteId + "/Images/shortcut.ico");
                phShortcutIcon.Controls.Add(new LiteralControl("<link rel=\"SHORTCUT ICON\" href=\"" + url + "\" type=\"image/ico\" />"));
            }
        }

        /// <summary>
        /// Returns the given value, or the site parameter value when it is empty, followed by a space.
        /// </summary>
        /// <param name="defaultValue">Value to use when it is not empty</param>
        /// <param name="parameterType">ParameterType</param>
        /// <returns>Parameter value</returns>
        private string GetParameterValue(string defaultValue, ParameterType parameterType)
        {
            string parameterValue = string.Empty;

            // Whitespace-only page values count as empty; for example a page value "Buy" yields
            // "Buy ", while an empty page value yields the site parameter value plus a space, or
            // an empty string when that is unset.
            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                // The trailing space lets callers join several parts by plain concatenation.
                parameterValue = defaultValue + " ";
            }
            else
            {
                SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, parameterType);

                if (siteParameter != null && !string.IsNullOrWhiteSpace(siteParameter.ParameterValue))
                {
                    parameterValue = siteParameter.ParameterValue + " ";
                }
            }
            return parameterValue;
        }

        /// <summary>
        /// Creates and returns the full page title.
        /// </summary>
        /// <returns>Page Title</returns>
        private string GetPageTitle()
        {
            string subHomePageTitle = string.Empty;
            string pageTitle = string.Empty;
            string pageTitleSuffix = string.Empty;

            VerticalPlatform.Core.Data.Entities.Page page = SiteContext.Current.CurrentPage;
            string titlePrefix = GetParameterValue(page.TitlePrefix, ParameterType.PageTitlePrefix);
            pageTitleSuffix = GetParameterValue(page.TitleSuffix, ParameterType.PageTitleSuffix);

            // A shid in the query string takes priority over the page's DefaultTitlePrefix, even
            // when it does not parse or matches no sub home, in which case neither one is used.
            String subhomeIdString = Request.QueryString["shid"];
            if (!string.IsNullOrEmpty(subhomeIdString))
            {
                int subhomeId;

                // All sub homes of the site are loaded and the match is found in memory by id.
                var subHomes = _categoryService.GetSubHomesBySiteId(page.SiteId);

                if (int.TryParse(subhomeIdString, out subhomeId))
                {
                    var subHome = subHomes.FirstOrDefault(s => s.Id == subhomeId);

                    if (subHome != null)
                    {
                        subHomePageTitle = ((SubHome)subHome).DisplayName + " ";
                    }
                }
            }
            else if (!string.IsNullOrEmpty(page.DefaultTitlePrefix))
            {
                subHomePageTitle = page.DefaultTitlePrefix + " ";
            }

            bool dontAddTitleToPageTitle = false;
            PageParameter param = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.DontAddPageTitleToPageTitle);
            // The flag takes effect only when the parameter parses as a boolean; a missing or
            // unparsable value keeps the page title in the result.
            if (param != null && !string.IsNullOrWhiteSpace(param.ParameterValue) && bool.TryParse(param.ParameterValue, out bool value))
            {
                dontAddTitleToPageTitle = value;
            }
            if (!dontAddTitleToPageTitle)
            {
                pageTitle = page.Title + " ";
            }

            // With site prefix "Shop", sub home display name "Pumps", page title "Valves" and no
            // suffix, the result is "Shop Pumps Valves "; SetPageTitle trims the trailing space.
            return (titlePrefix + subHomePageTitle + pageTitle + pageTitleSuffix);
        }

        /// <summary>
        /// Sets the name for the page title and page heading tag.
        /// </summary>
        private void SetPageTitle()
        {
            // Precedence is a title stored under PrimaryPageTitleKey, then the metadata title from
            // PrepareMetadata, then the title built from page and site parameters.
            if (SiteContext.Current.Properties.ContainsKey(PrimaryPageTitleKey))
            {
                var pageDetailPageTitle = SiteContext.Current.Properties[PrimaryPageTitleKey];

                // When the key exists but holds null, the title already on the page is kept and
                // only goes through the tag stripping below.
                if (pageDetailPageTitle != null)
                {
                    this.Title = pageDetailPageTitle.ToString();
                }
            }
            else if (_title != null)
            {
                this.Title = _title;
            }
            else
            {
                this.Title = GetPageTitle();
            }

            // Removes anything that looks like an HTML tag, including tags that span lines, so
            // "<b>Valves</b> " becomes "Valves".
            Title = Regex.Replace(Title, "<(.|\\n)*?>", string.Empty).Trim();
        }

        /// <summary>
        /// Adds the Meta tags(for description and keywords) to the head. Modified as per SEO guidelines.
        /// </summary>
        private void SetMetaTags()
        {
            string productKeyword = string.Empty;
            string description = string.Empty;
            string keyWords = string.Empty;
            string robots = string.Empty;
            string prefix = string.Empty;
            string suffix = string.Empty;

            // Add meta description
            if (_metaDescription != null)
            {
                description = _metaDescription;
            }
            else
            {
                VerticalPlatform.Core.Data.Entities.Page page = SiteContext.Current.CurrentPage;
                productKeyword = SiteContext.Current.CurrentPage.Title;
                prefix = GetParameterValue(page.DescriptionPrefix, ParameterType.MetaDescriptionPrefix);
                suffix = GetParameterValue(page.DescriptionSuffix, ParameterType.MetaDescriptionSuffix);
                VerticalMatrixDetail verticalMatrixDetail = new VerticalMatrixDetail();
                if (SiteContext.Current.Properties.ContainsKey("MatrixProductCount"))
                {
                    // The stored value must be an integer string; Int32.Parse throws on anything
                    // else.
                    verticalMatrixDetail.FilteredProductCount = Int32.Parse(SiteContext.Current.Properties["MatrixProductCount"].ToString());
                }
                if (SiteContext.Current.Properties.ContainsKey("MatrixReviewCount"))
                {
                    verticalMatrixDetail.ReviewCount = Int32.Parse(SiteContext.Current.Properties["MatrixReviewCount"].ToString());
                }
                // The prefix is treated as a template that can refer to the matrix product and
                // review counts through the "context" object; an empty prefix skips template
                // processing.
                if (!string.IsNullOrEmpty(prefix))
                {
                    try
                    {
                        Processor processor = new Processor();
                        Hashtable hash = new Hashtable();
                        hash.Add("context", verticalMatrixDetail);
                        prefix = processor.Process(prefix, hash);
                    }
                    catch (TemplateProcessException e)
                    {
                        // When processing fails, the error is logged and the unprocessed prefix
                        // text is used in the description.
                        Log.Error(e, e.Message);
                    }
                }

                // Prefix and suffix already end in a space when set, so "Best " + "Valves" + " " +
                // "Guide " trims to "Best Valves Guide".
                description = prefix + productKeyword + " " + suffix;
            }

            phMetaDescription.Controls.Add(new LiteralControl("\n<meta name=\"description\" content=\"" + description.Trim() + "\" />"));

            // Add keywords
            if (_metaKeywords != null)
            {
                keyWords = _metaKeywords;
            }
            else
            {
                // Without metadata keywords, the page title's words become the list, so "Gate
                // Valves" becomes "Gate, Valves".
                keyWords = SiteContext.Current.CurrentPage.Title.Replace(" ", ", ");
            }

            phMetaKeywords.Controls.Add(new LiteralControl("\n<meta name=\"keywords\" content=\"" + keyWords + "\" />\n"));

            // Add Robots for email archive url
            if (!string.IsNullOrEmpty(Request.QueryString["arev"]))
            {
                phMetaRobots.Controls.Add(new LiteralControl("<meta name=\"robots\" content=\"noindex, nofollow\" />\n"));
            }
            else if (!string.IsNullOrWhiteSpace(_metaRobots))
            {
                robots = _metaRobots.Trim();
                phMetaRobots.Controls.Add(new LiteralControl("<meta name=\"robots\" content=\"" + robots + "\" />\n"));
            }

            // Add OpenGraph tags
            if (SiteContext.Current.OpenGraphTags != null)
            {
                // Each key becomes an og: property, for example key "title" is written as
                // og:title.
                foreach (string tagName in SiteContext.Current.OpenGraphTags.Keys)
                {
                    openGraphMetaTags.Controls.Add(new LiteralControl("\n<meta property=\"og:" + tagName + "\" content=\"" + SiteContext.Current.OpenGraphTags[tagName] + "\" />"));
                }
            }

            // Set in PrepareMetadata only when a metadata entry has a referrer type other than
            // None.
            if (!string.IsNullOrEmpty(_metaReferrerPolicy))
            {
                phMetaReferrer.Controls.Add(new LiteralControl("<meta name=\"referrer\" content=\"" + _metaReferrerPolicy + "\" />\n"));
            }
        }

        /// <summary>
        /// Sets the page specific canonical URL.
        /// Refer https://support.google.com/webmasters/answer/139394
        /// Please note that some of the search engines like (Google) restricts canonical URLs are specified across different domains,
        /// it only helps consolidate the URLs within a single domain.
        /// </summary>
        /// <returns>True if page specific canonical URL was set, otherwise false</returns>
        private bool SetPageSpecificCanonicalUrl()
        {
            string canonicalUrl = string.Empty;
            // Pages not listed here leave canonicalUrl empty, so the method returns false and
            // SetCanonicalUrl falls back to the default link.
            switch (SiteContext.Current.CurrentPage.Name)
            {
                case "VerticalMatrix":
                    // Handle the deep links
                    if (Request.RawUrl.Contains("?"))
                    {
                        StringBuilder absoluteUrl = new StringBuilder(GetHostNameUrlPart());
                        // Without "soids", the path and any "vids" value are kept; for example
                        // "/matrix/valves?vids=3&x=1" becomes host + "/matrix/valves?vids=3"
                        // before the fixed URL properties are added.
                        if (string.IsNullOrEmpty(Request.QueryString["soids"]))
                        {
                            absoluteUrl.Append(Request.RawUrl.Substring(0, Request.RawUrl.IndexOf('?')));

                            string vids = Request.QueryString["vids"];
                            if (!string.IsNullOrWhiteSpace(vids))
                            {
                                absoluteUrl.Append("?" + "vids" + "=" + vids);
                            }
                        }
                        // With "soids" present, only the host and the formatted fixed URL
                        // properties make up the canonical URL.
                        absoluteUrl.Append(UrlHelper.FormatParameterizedFixedUrlProperties(SiteContext.Current.ParameterizedFixedUrl));
                        canonicalUrl = absoluteUrl.ToString();
                    }
                    else if (Request.RawUrl.Contains("/pfu/"))
                    {
                        string url = null;
                        string vids = HttpContext.Current.Request.QueryString["vids"];

                        // Without "said", the formatted parameterized fixed URL is used; with it,
                        // the canonical URL comes from the part of the current URL that starts at
                        // "/pfu/".
                        if (string.IsNullOrWhiteSpace(Request.QueryString["said"]))
                        {
                            url = UrlHelper.FormatParameterizedFixedUrlProperties(SiteContext.Current.ParameterizedFixedUrl);
                        }
                        else
                        {
                            url = UrlHelper.GetGuidedBrowseCanonicalUrl(SiteContext.Current.Url.Substring(SiteContext.Current.Url.IndexOf("/pfu/")));
                        }

                        if (!string.IsNullOrWhiteSpace(vids))
                        {
                            // Appends vids with "&" when the URL already has a query string and
                            // with "?" otherwise.
                            url = url + (url.Contains("?") ? "&" : "?") + "vids" + "=" + vids;
                        }

                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            canonicalUrl = GetHostNameUrlPart() + url;
                        }
                    }
                    else
                    {
                        // In comparison and ratings pages, we need to set the canonical url manually
                        canonicalUrl = UrlHelper.FormatParameterizedFixedUrlProperties(SiteContext.Current.Url);
                    }
                    break;

                case "ForumThreadPost":
                case "ForumMostRecentPosts":
                case "ForumThread":
                case "ForumThreadPostDetail":
                case "ForumThreadPostList":
                case "ForumTopic":
                case "ForumUserProfile":
                    // Handle the deep links for forums
                    if (Request.RawUrl.ToLowerInvariant().Contains("irpl"))
                    {
                        NameValueCollection nameValueCollection = new NameValueCollection(Request.QueryString);
                        // irpl and pageid are dropped and every other query value is kept, so
                        // "/forum/t?irpl=1&page=2" becomes host + "/forum/t?page=2".
                        nameValueCollection.Remove("irpl");
                        nameValueCollection.Remove("pageid");
                        StringBuilder absoluteUrl = new StringBuilder(GetHostNameUrlPart());
                        StringBuilder queryString = new StringBuilder();
                        if (nameValueCollection.Count > 0)
                        {
                            queryString.Append("?");
                            foreach (string key in nameValueCollection)
                            {
                                queryString.AppendFormat("{0}={1}&", key, nameValueCollection[key]);
                            }

                            // Removes the "&" left after the last pair.
                            queryString.Remove(queryString.Length - 1, 1);
                        }

                        absoluteUrl.Append(Request.RawUrl.Substring(0, Request.RawUrl.IndexOf('?')));
                        absoluteUrl.Append(queryString.ToString());
                        canonicalUrl = absoluteUrl.ToString();
                    }
                    else
                    {
                        canonicalUrl = SiteContext.Current.Url;
                    }

                    break;

                case "SearchResults":
                case "LeadForm":
                case "HorizontalMatrix":
                case "LeadFormThankYou":
                    // In search result, lead form, compare and ratings pages, we need to set the canonical url manually
                    canonicalUrl = SiteContext.Current.Url;
                    break;
            }

            // Returns true only when a link was written, which tells SetCanonicalUrl to skip the
            // default link.
            if (!string.IsNullOrEmpty(canonicalUrl))
            {
                this.SetCanonicalLink(canonicalUrl);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the canonical link tag to the page.
        /// </summary>
        /// <param name="canonicalUrl">Canonical URL</param>
        private void SetCanonicalLink(string canonicalUrl)
        {
            Literal canonicalLink = new Literal();
            // The URL is attribute-encoded, so quotes and ampersands from query values cannot
            // break out of the href attribute.
            canonicalLink.Text = "<link rel=\"canonical\" href=\"" + HttpUtility.HtmlAttributeEncode(canonicalUrl) + "\" />";
            phCanonicalTag.Controls.Add(canonicalLink);
        }

        /// <summary>
        /// Sets the canonical Url. Refer https://support.google.com/webmasters/answer/139394
        /// Please note that some of the search engines like (Google) restricts canonical URLs are specified across different domains,
        /// it only helps consolidate the URLs within a single domain.
        /// </summary>
        private void SetCanonicalUrl()
        {
            string canonicalUrl = string.Empty;
            // When a sub home is requested and SiteContext holds a canonical tag, that tag,
            // prefixed with the request's scheme, host and port, replaces all page-specific rules.
            if (!string.IsNullOrEmpty(Request.QueryString["shid"]) && !string.IsNullOrEmpty(SiteContext.Current.CanonicalTag))
            {
                StringBuilder fullyAbsoluteUrl = new StringBuilder();
                fullyAbsoluteUrl.Append(Request.Url.Scheme);
                fullyAbsoluteUrl.Append("://");
                fullyAbsoluteUrl.Append(Request.Url.Host);
                // Port 80 is left out; any other port such as 8080 is written as ":8080".
                if (Request.Url.Port > 0 && Request.Url.Port != 80)
                {
                    fullyAbsoluteUrl.Append(':');
                    fullyAbsoluteUrl.Append(Request.Url.Port);
                }

                fullyAbsoluteUrl.Append(SiteContext.Current.CanonicalTag);
                canonicalUrl = fullyAbsoluteUrl.ToString();
                this.SetCanonicalLink(canonicalUrl);
            }
            else
            {
                if (!this.SetPageSpecificCanonicalUrl())
                {
                    // Else set the default canonical link (which is a absolute url without parseParamterizedFixedUrl parameter)
                    if (SiteContext.Current.Url.Contains('?'))
                    {
                        canonicalUrl = SiteContext.Current.Url.Substring(0, SiteContext.Current.Url.IndexOf('?'));
                    }
                    else
                    {
                        canonicalUrl = SiteContext.Current.Url;
                    }

                    this.SetCanonicalLink(canonicalUrl);
                }
            }
        }

        /// <summary>
        /// Sets the custom body HTML to the current page.
        /// </summary>
        private void SetCustomBodyHtml()
        {
            SiteParameter param = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.CustomBodyHTML);
            // The site's CustomBodyHTML parameter is handed straight to the body script manager.
            BodyScriptManager.AddScript(param);
        }

        /// <summary>
        /// Sets the web and search analytics code.
        /// </summary>
        private void SetWebAnalyticsCode()
        {
            // The builder writes into the top and bottom analytics placeholders and reads the
            // request.
            WebAnalyticsCodeBuilder webAnalyticsCodeBuilder = new WebAnalyticsCodeBuilder(Request, phWebAnalyticsTop, phWebAnalyticsBottom);
            webAnalyticsCodeBuilder.SetWebAnalyticsCode();
        }

        /// <summary>
        /// Executed after the page is loaded, just before it is rendered back to the browser
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnPreRender(EventArgs e)
        {
            // These steps run after the template's controls have loaded, so they can read values
            // the modules stored in SiteContext during loading.
            base.OnPreRender(e);

            this.SetShortCutIcon();

            this.SetCanonicalUrl();

            this.SetCommonClientVariables();

            this.SetCustomJavascripts();

            this.SetCustomHeaderScript();

            this.SetCustomBodyHtml();

            // Runs last here, so the special pages still receive their head content while getting
            // an error status code.
            this.SetResponseStatusCode();
        }

        /// <summary>
        /// Handles unexpected errors when rendering the page.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnError(EventArgs e)
        {
            base.OnError(e);

            // Only a PageNotFoundException at the root of the error is handled; any other error is
            // left uncleared for the normal error handling.
            var error = Server.GetLastError().GetBaseException() as PageNotFoundException;

            if (error != null)
            {
                // Clearing the error stops ASP.NET from showing its own error page before the
                // not-found page is served.
                Server.ClearError();

                Log.Information(error.ToString());

                string pageNotFoundUrl;
                // The exception can name its own target page; otherwise the site's
                // PageNotFoundError page is used.
                if (string.IsNullOrWhiteSpace(error.TransferPageUrl))
                {
                    pageNotFoundUrl = UrlProvider.GenerateNavigateUrl(SiteContext.Current.Site.Id, PFCPageNames.PageNotFoundError);
                }
                else
                {
                    pageNotFoundUrl = error.TransferPageUrl;
                }

                // Server.TransferRequest needs IIS 7 or later with the integrated pipeline; older
                // hosts get a browser redirect.
                if (IsHostIISSevenOrHigher())
                {
                    Server.TransferRequest(pageNotFoundUrl);
                }
                else
                {
                    Response.Redirect(pageNotFoundUrl);
                }
            }
        }

        /// <summary>
        /// Sets the HTTP response status code for the known pages.
        /// </summary>
        private void SetResponseStatusCode()
        {
            switch (SiteContext.Current.CurrentPage.Name)
            {
                case "PageNotFoundError":
                    // PageNotFoundError and ProductsUnavailable both answer 404, ForbiddenAccess
                    // answers 403, and every other page keeps the default status.
                    Response.StatusCode = 404;
                    break;
                case "ForbiddenAccess":
                    Response.StatusCode = 403;
                    break;
                case "ProductsUnavailable":
                    Response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>
        /// Executed when the complete page has finished loading.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);

            // Schema attributes are added once all controls have loaded, when a module may have
            // stored SchemaDateModified.
            this.LoadSchemaAttributes();

            this.OnPageLoadCompleted(new EventArgs());
        }

        /// <summary>
        /// Executed when all the content has been rendered back to the web-browser.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);

            // PrepareMetadata must run before SetPageTitle and SetMetaTags, because both read the
            // _title and _meta fields it fills.
            SetWebAnalyticsCode();

            PrepareMetadata();

            SetPageTitle();

            SetMetaTags();

            this.SetPageSpecificStyles();

            // Runs near the end so scripts that modules added to SiteContext.PageScripts during
            // rendering setup are included.
            SetPageJavaScripts();

            OnPageRendered(new EventArgs());
        }

        private void SetPageSpecificStyles()
        {
            PageParameter cssInlineParameter = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.CssInline);
            PageParameter disableCustomStyles = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.DisableCustomStyles);

            // Check CSS inline parameter first because the disableCustomStyles parameter's false value may override what is intended to be set in the override css editor 
            if (cssInlineParameter != null && !string.IsNullOrEmpty(cssInlineParameter.ParameterValue))
            {
                PlaceHolderPageSpecificStyles.Controls.Add(new LiteralControl("\n<style>\n" + cssInlineParameter.ParameterValue + "\n</style>\n"));
            }

            // "True" hides the combined style sheet control and "False" shows it; a missing or
            // unparsable value leaves its visibility unchanged.
            if (disableCustomStyles != null && Boolean.TryParse(disableCustomStyles.ParameterValue, out bool value))
            {
                VpStyles.Visible = !value;
            }
        }

        private bool IsHostIISSevenOrHigher()
        {
            // IIS reports a value such as "Microsoft-IIS/10.0"; the regex takes the major version
            // 10, which is above 6, so the result is true.
            string serverSoftware = HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"];
            int productVersion = 0;
            if (!string.IsNullOrWhiteSpace(serverSoftware))
            {
                Match match = Regex.Match(serverSoftware, @"IIS/(\d+)");
                if (match.Success && match.Groups.Count > 1)
                {
                    Int32.TryParse(match.Groups[1].Value, out productVersion);
                }
            }

            // When the variable is missing or has no IIS version, productVersion stays 0 and the
            // method returns false.
            return productVersion > 6;
        }

        private void SetPageJavaScripts()
        {
            StringBuilder scriptBuilder = new StringBuilder();

            // Implement scrolling to a particular anchor tag if "bm" (bookmark) query string is specified.
            string bookmark = Request.QueryString["bm"];
            if (!string.IsNullOrEmpty(bookmark))
            {
                // Backslashes and single quotes are escaped first for the CSS attribute value in
                // single quotes, then the whole selector is encoded to sit inside a double-quoted
                // JavaScript string; for bm "o'k" the selector becomes a[name='o\'k'].
                string bookmarkSelector = HttpUtility.JavaScriptStringEncode("a[name='" + bookmark.Replace("\\", "\\\\").Replace("'", "\\'") + "']");
                string bookmarkScript = "$(document).ready(function() {" +
                                        "if ($(\"" + bookmarkSelector + "\").length > 0) {" +
                                        "var position = $(\"" + bookmarkSelector + "\").position().top;" +
                                        "$(window).scrollTop(position);" +
                                        "}" +
                                        "});";
                // The bookmark script joins the shared PageScripts collection, so it runs inside
                // the same ready handler as the other page scripts.
                SiteContext.Current.PageScripts.Add("bookmark", bookmarkScript);
            }

            // Check if there any page specific JavaScript code blocks, build a json string and add the scripts to the body of the page.
            if (SiteContext.Current.PageScripts.Count > 0)
            {
                // All page scripts are joined in key order into one script block with one
                // document-ready handler, and the block is added only when at least one script
                // exists.
                scriptBuilder.Append("<script type=\"text/javascript\"> $(document).ready(function() {");
                foreach (string key in SiteContext.Current.PageScripts.Keys)
                {
                    scriptBuilder.Append(SiteContext.Current.PageScripts[key]);
                }

                scriptBuilder.Append("});</script>");

                BodyScriptManager.AddScript(scriptBuilder.ToString());
            }
        }

        private void SetCommonClientVariables()
        {
            // Puts the app root, the AJAX service URL and the site and page ids on the client-side
            // VP object; a page without a predefined page id gets 0.
            string script = "<script type=\"text/javascript\">" +
                            "VP.BaseUrl = '" + ResolveUrl("~") + "';" +
                            "VP.AjaxWebServiceUrl = '" + ResolveUrl("~/WebServices/AjaxService.asmx") + "';" +
                            "VP.SiteId = " + SiteContext.Current.Site.Id.ToString() + ";" +
                            "VP.PageId = " + SiteContext.Current.CurrentPage.Id.ToString() + ";" +
                            "VP.PredefinedPageId = " + (SiteContext.Current.CurrentPage.PredefinedPageId.HasValue ? SiteContext.Current.CurrentPage.PredefinedPageId.ToString() : "0") +
                            ";</script>";

            BodyScriptManager.AddScript(script);
        }

        /// <summary>
        /// Sets the Javascripts on the page.
        /// </summary>
        private void SetCustomJavascripts()
        {
            OasAdvertisementCodeBuilder advertisementCodeBuilder = new OasAdvertisementCodeBuilder();
            // The ad code comes from the builder and is placed in the custom ad code placeholder
            // through AdCodeManager.
            string advertisementCode = advertisementCodeBuilder.GetAdvertisementCode();

            AdCodeManager.AddScript(advertisementCode);
        }

        /// <summary>
        /// Sets the custom header script on the page.
        /// </summary>
        private void SetCustomHeaderScript()
        {
            // The site's CustomHeaderHTML parameter goes to the header script placeholder.
            SiteParameter param = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.CustomHeaderHTML);

            HeaderScriptManager.AddScript(param);
        }

        /// <summary>
        /// Prepares the meta data.
        /// </summary>
        private void PrepareMetadata()
        {
            string metaKeywords = null;
            string metaDescription = null;
            string title = null;
            string metaRobots = null;

            // Entries are processed in list order: keywords are joined with ", ", descriptions
            // with a space and robots values with a comma, so keywords "a" then "b" give "a, b".
            foreach (ContentMetadata entity in SiteContext.Current.ContentMetadataList)
            {
                // Take care of the keywords
                if (!string.IsNullOrEmpty(entity.Keywords) && !string.IsNullOrEmpty(entity.Keywords.Trim()))
                {
                    if (string.IsNullOrEmpty(metaKeywords))
                    {
                        metaKeywords = entity.Keywords;
                    }
                    else
                    {
                        metaKeywords = metaKeywords + ", " + entity.Keywords;
                    }
                }

                // Take care of the description
                if (!string.IsNullOrEmpty(entity.Description) && !string.IsNullOrEmpty(entity.Description.Trim()))
                {
                    if (string.IsNullOrEmpty(metaDescription))
                    {
                        metaDescription = entity.Description;
                    }
                    else
                    {
                        metaDescription = metaDescription + " " + entity.Description;
                    }
                }

                // Now take care of title
                if (!string.IsNullOrEmpty(entity.Title) && !string.IsNullOrEmpty(entity.Title.Trim()))
                {
                    // Set title only if this is the title of the page itself and not any other page.
                    if (SiteContext.Current.FixedUrl != null && entity.ContentType == SiteContext.Current.FixedUrl.ContentType && entity.ContentId == SiteContext.Current.FixedUrl.ContentId)
                    {
                        title = entity.Title;
                    }
                }

                if (!string.IsNullOrWhiteSpace(entity.NoIndex))
                {
                    if (string.IsNullOrEmpty(metaRobots))
                    {
                        metaRobots = entity.NoIndex;
                    }
                    else
                    {
                        metaRobots = metaRobots + "," + entity.NoIndex;
                    }
                }

                if (entity.ReferrerType != MetaReferrerPolicyType.None)
                {
                    // The enum name is the fallback, and the four listed types are mapped to
                    // hyphenated values; the field is written inside the loop, so the last entry
                    // with a referrer type wins.
                    _metaReferrerPolicy = Enum.GetName(typeof(MetaReferrerPolicyType), entity.ReferrerType);
                    switch (entity.ReferrerType)
                    {
                        case MetaReferrerPolicyType.NoReferrerWhenDowngrade:
                            _metaReferrerPolicy = "none-when-downgrade";
                            break;
                        case MetaReferrerPolicyType.Origin:
                            _metaReferrerPolicy = "origin";
                            break;
                        case MetaReferrerPolicyType.OriginWhenCrossOrigin:
                            _metaReferrerPolicy = "origin-when-cross-origin";
                            break;
                        case MetaReferrerPolicyType.UnsafeUrl:
                            _metaReferrerPolicy = "unsafe-url";
                            break;
                    }
                }
            }

            // Fields stay null when no entry supplied a value, which lets the consumers choose
            // their fallbacks.
            _metaKeywords = metaKeywords;
            _metaDescription = metaDescription;
            _title = title;
            _metaRobots = metaRobots;
        }

        private string GetHostNameUrlPart()
        {
            StringBuilder urlPart = new StringBuilder();
            urlPart.Append(Request.Url.Scheme);
            urlPart.Append("://");
            urlPart.Append(Request.Url.Host);
            if (Request.Url.Port > 0 && Request.Url.Port != 80)
            {
                urlPart.Append(':');
                urlPart.Append(Request.Url.Port);
            }

            return urlPart.ToString();
        }

        protected override void OnPreInit(EventArgs e)
        {
            // The performance logger is created before base.OnPreInit, so its span covers the base
            // pre-init work as well.
            _performanceLogger = new PerformanceLogger("Default.aspx");
            base.OnPreInit(e);

            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            // Article filter values are parsed from the request here, before any control loads,
            // and copied into SiteContext so article modules can read them.
            var articleFilterParams = new ObmeMex.Modules.Articles.ArticleListFilterParameters();
            articleFilterParams.Request = this.Request;
            articleFilterParams.PopulateFilterParameters();

            SiteContext.Current.ArticleFilter = new VerticalPlatform.Core.Web.UI.Articles.ArticleFilterParameters();
            SiteContext.Current.ArticleFilter.VendorIdList.AddRange(articleFilterParams.VendorIdList);
            SiteContext.Current.ArticleFilter.ProductIdList.AddRange(articleFilterParams.ProductIdList);
            SiteContext.Current.ArticleFilter.CategoryIdList.AddRange(articleFilterParams.CategoryIdList);
            SiteContext.Current.ArticleFilter.AuthorIdList.AddRange(articleFilterParams.AuthorIdList);
            SiteContext.Current.ArticleFilter.ArticleIdList.AddRange(articleFilterParams.ArticleIdList);
        }

        /// <summary>
        /// Occurs when the page will no longer exist 
        /// </summary>
        /// <param name="e"> Event Arguments.</param>
        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);

            // compute total processing time used
            _stopwatch.Stop();
            // Milliseconds are cast to int for the performance record.
            var elapsedMilliSeconds = (int)_stopwatch.ElapsedMilliseconds;

            // A record with the total rendering time and the current URL is queued only when
            // search performance monitoring is enabled in configuration.
            if (Configuration.SearchPerformanceMonitoringEnabled)
            {
                SearchPerformance entity = new SearchPerformance();
                entity.AllProductsQueryTime = SiteContext.Current.CurrentPage.Id;
                entity.TotalRenderingTime = elapsedMilliSeconds;
                entity.AllProductsRequestTime = -1;
                entity.FeaturedProductsQueryTime = SiteContext.Current.CurrentPage.PredefinedPageId;
                // Module timings stored by other code under "ModulePerformance" are included when
                // present.
                if (SiteContext.Current.Properties["ModulePerformance"] != null)
                    entity.AdditionalParameters = SiteContext.Current.Properties["ModulePerformance"].ToString();
                entity.AdditionalParameters = entity.AdditionalParameters + " Url : " + SiteContext.Current.Url;
                entity.Timestamp = DateTime.Now;
                entity.FeaturedProductsRequestTime = 0;
                entity.AllProductsQuery = string.Empty;
                entity.FeaturedProductsQuery = string.Empty;
                ServiceFactory.CreateService<MessagingService>().QueueSearchPerformanceMessage(entity);
            }

            // Disposed last, after the performance message has been queued.
            _performanceLogger.Dispose();
        }

        private void LoadSchemaAttributes()
        {
            // The meta tag is rendered into a string writer and added as literal text; when no
            // date is stored, an empty literal is added.
            using (HtmlTextWriter tw = new HtmlTextWriter(new StringWriter()))
            {
                if (SiteContext.Current.Properties.ContainsKey("SchemaDateModified"))
                {
                    // Produces a meta tag with itemprop "dateModified" and the stored value as its
                    // content attribute.
                    tw.AddAttribute("itemprop", "dateModified");
                    tw.AddAttribute(HtmlTextWriterAttribute.Content, SiteContext.Current.Properties["SchemaDateModified"].ToString());
                    tw.RenderBeginTag(HtmlTextWriterTag.Meta);
                    tw.RenderEndTag();
                }

                phSchemaAttributes.Controls.Add(new LiteralControl(tw.InnerWriter.ToString()));
            }
        }

        private void AddCustomHeadersToResponse()
        {
            PageParameter allowIFrameParam = _pageService.GetPageParameter(SiteContext.Current.CurrentPage.Id, ParameterType.AllowIFrame);
            // Frame embedding is limited to the same origin unless the page's AllowIFrame
            // parameter is exactly "True"; an empty value or any other text, including "true",
            // keeps the header.
            if (allowIFrameParam == null)
            {
                Response.Headers.Set("X-Frame-Options", "SAMEORIGIN");
            }
            else if (string.IsNullOrEmpty(allowIFrameParam.ParameterValue) || !allowIFrameParam.ParameterValue.Equals("True"))
            {
                Response.Headers.Set("X-Frame-Options", "SAMEORIGIN");
            }
        }
    }
}
