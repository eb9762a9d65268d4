/*
 * Script-callable web service for a lead popup that turns site modules into HTML strings or
 * handles popup submissions. The rendering methods all follow one pattern: build a DynamicPage,
 * wrap ASCX controls in a VPForm, inject ModuleInformation taken from a site page, run the page
 * with Server.Execute and return the captured markup. SaveLeadInfo sends the submitted fields and
 * query-string context to the lead form service and then signs the user in. Several methods call
 * SiteContext.Current.LoadPage, which changes the shared current page. Module lookups must
 * therefore happen right after the matching LoadPage call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Services;
using System.Web.Services;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Interfaces;
using MelraDex.Web;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Dto;
using ObmeMex.Modules.LeadForm;
using System.Web;
using System.IO;
using ObmeMex.Modules.SecondaryLeads;
using ObmeMex.Modules.Article;
using ObmeMex.Modules.Articles;
using ObmeMex.Modules.StaticHtml;
using ObmeMex.Modules.StaticHtml.Code;
using Action = VerticalPlatform.Core.Data.Entities.Action;
 

namespace ObmeMex.WebServices
{
    [WebService(Namespace = "http://dorriria.com/VerticalPlatform/Public/Services/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class LeadPopup : WebService
    {
        /// <summary>
        /// Module definition names are matched against ModuleInformation.Definition.Name, and the
        /// paths are passed to LoadControl. LeadForm and LeadFormThankYou also serve as page names
        /// in SiteService.GetPage.
        /// </summary>
        private const string LeadFormModuleName = "LeadForm";
        private const string LeadFormModulePath = "~/Modules/LeadForm/LeadForm.ascx";
        private const string LeadFormThankYouModulePath = "~/Modules/LeadForm/LeadFormThankYou.ascx";
        private const string OtherRelatedProductsModulePath = "~/Modules/SecondaryLeads/OtherRequestedProducts.ascx";
        private const string PrimaryContainerName = "PrimaryContainer";
        private const string StatichtmlModuleName = "StaticHtml";
        private const string LeadformthankyouModuleName = "LeadFormThankYou";
        private const string OtherrequestedproductsModuleName = "OtherRequestedProducts";
        private const string StaticHtmlModulePath = "~/Modules/StaticHtml/StaticHtml.ascx";
        private const string RelatedArticleModuleName = "RelatedArticle";
        private const string RelatedArticleModulePath = "~/Modules/Article/RelatedArticle.ascx";
        private const string ArticleListModuleName = "ArticleList";
        private const string ArticleListModulePath = "~/Modules/Article/ArticleList.ascx";
        private const string DefaultContainerName = "DefaultContainer";

        /// <summary>
        /// Shared by InitializeUserProfile and LoginUser, and created once for each service
        /// instance.
        /// </summary>
        private readonly VerticalPlatform.Core.Services.UserService _userService = ServiceFactory.CreateService<UserService>();
        /// <summary>
        /// Answers a GET request with the lead form HTML. It returns null when no enabled LeadForm
        /// module is found.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true)]
        public string RenderLeadForm()
        {
            string result = null;

            // Tri-state flag from "sce". A value of 1 gives true and any other integer gives
            // false, so sce=0 is false. A missing or non-numeric value such as sce=abc leaves it
            // null.
            bool? confirmationEmailSend = null;
            int special;
            if (int.TryParse(HttpContext.Current.Request.QueryString["sce"], out special))
            {
                confirmationEmailSend = special == 1;
            }
            string redirectUrl = HttpContext.Current.Request.QueryString["rurl"];

            using (var writer = new StringWriter())
            {
                // Loading the module info also loads the LeadForm page into SiteContext.
                var leadModule = GetLeadFormModuleInformation();
                if (leadModule != null)
                {
                    // VPForm wraps the control so it renders inside a form. Server.Execute with
                    // preserveForm true runs the page lifecycle and writes its output into the
                    // writer.
                    var dynamicPage = new DynamicPage();

                    var container = new VPForm();
                    var leadForm = (ObmeMex.Modules.LeadForm.LeadForm)dynamicPage.LoadControl(LeadFormModulePath);
                    leadForm.InjectModuleInfo(leadModule);
                    leadForm.RedirectUrl = redirectUrl;
                    leadForm.ConfirmationEmailSend = confirmationEmailSend;

                    container.Controls.Add(leadForm);
                    dynamicPage.Controls.Add(container);
                    HttpContext.Current.Server.Execute(dynamicPage, writer, true);
                    result = writer.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts the popup's field list as JSON, submits the lead, signs the user in and returns
        /// the service result, trimming its redirect URL for the client.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public LeadFormPopupResponse SaveLeadInfo(LeadFormPopupRequest leadformRequest)
        {
            bool? confirmationEmailSend = null;
            int special;
            if (int.TryParse(HttpContext.Current.Request.QueryString["sce"], out special))
            {
                confirmationEmailSend = special == 1;
            }
            string redirectUrl = HttpContext.Current.Request.QueryString["rurl"];

            // The query-string ids are passed on as raw strings, and a missing key gives null.
            // Parsing is left to LeadFormService.
            var leadFormProperties = new LeadFormPopupLeadInfoDto
            {
                SiteId = SiteContext.Current.Site.Id,
                CategoryId = HttpContext.Current.Request.QueryString["catid"],
                ProductId = HttpContext.Current.Request.QueryString["pid"],
                VendorId = HttpContext.Current.Request.QueryString["vendor"],
                LeadType = HttpContext.Current.Request.QueryString["ltid"],
                ContentIds = HttpContext.Current.Request.QueryString["cids"],
                ContentTypeId = HttpContext.Current.Request.QueryString["ctid"]
            };

            var leadService = ServiceFactory.CreateService<LeadFormService>();

            // Must run before Submit, because the profile is passed in and its PublicUserId is
            // later used to sign in.
            var userProfile = InitializeUserProfile();

            leadService.RedirectUrl = redirectUrl;
            leadService.SendConfirmationEmail = confirmationEmailSend;
            // The GetLeadFormModuleInformation argument reloads the LeadForm page in SiteContext
            // before Submit runs.
            var result = leadService.Submit(leadformRequest.FeildList, leadFormProperties, userProfile,
                GetLeadFormModuleInformation(), HttpContext.Current.Request,
                SiteContext.Current.BaseUrl.ToString(),
                SiteContext.Current.CurrentUser.Location,
                leadformRequest.FirstPage);

            // Issues the authentication cookie for the profile's user once Submit has finished.
            LoginUser(userProfile.PublicUserId);
                        
            // For a non-redirect result the client receives only the query part. For example,
            // "/thanks?ltid=3&pid=7" becomes "ltid=3&pid=7", and a URL without '?' becomes an
            // empty string.
            if (!result.IsRedirect && result.RedirectUrl != null)
            {
                var parts = result.RedirectUrl.Split('?');
                result.RedirectUrl = parts.Length > 1 ? parts[1] : "";
            }
            return result;
        }

        /// <summary>
        /// Delegates to a directly constructed OtherRequestedProducts instance rather than one
        /// loaded through LoadControl, and returns its string result.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string SaveRelatedProducts(List<int> idList)
        {
            var otherRelatedProducts = new OtherRequestedProducts();
            return otherRelatedProducts.SubmitOtherRelatedProducts(idList);
        }
        
        /// <summary>
        /// Renders the thank-you popup from the enabled modules in the PrimaryContainer of the
        /// chosen page. It returns an empty string when that container is absent.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true)]
        public string GetThankYouPage()
        {
            string result = "";

            // TryParse writes 0 on failure, so a missing or non-numeric ltid makes the action
            // lookup search for id 0.
            var leadTypeIdQuery = HttpContext.Current.Request.QueryString["ltid"];
            int leadTypeId = 0;
            if (!String.IsNullOrEmpty(leadTypeIdQuery))
            {
                int.TryParse(leadTypeIdQuery, out leadTypeId);
            }

            // The page named LeadFormThankYou is the default. It is replaced only when the lead
            // type's action has a LandingPageId.
            var pageId = ServiceFactory.CreateService<SiteService>().GetPage(SiteContext.Current.Site.Id, LeadformthankyouModuleName).Id;
            var action = ((ILeadService)ServiceFactory.CreateService<LeadService>()).GetQuestionaireTypeActions(SiteContext.Current.Site.Id).Where(a => a.Id == leadTypeId).FirstOrDefault();
            if (action != null)
            {
                if (action.LandingPageId.HasValue)
                {
                    pageId = action.LandingPageId.Value;
                }
            }
            
            // Makes CurrentPageModuleInformation reflect the chosen page, so the container lookup
            // below must come after this call.
            SiteContext.Current.LoadPage(pageId);
            var container = SiteContext.Current.CurrentPageModuleInformation.FirstOrDefault(mod => mod.Definition.Name == PrimaryContainerName);
            if (container != null)
            {
                var dynamicPage = new DynamicPage();
                var formInclude = new VPForm();
                // Each lookup takes the first enabled child with that definition name. If Children
                // is null, the ?. operator gives null and that module is skipped.
                var staticHtmlModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == StatichtmlModuleName && mod.Instance.Enabled);
                var leadFormThankyouModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == LeadformthankyouModuleName && mod.Instance.Enabled);
                var otherRelatedProductsModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == OtherrequestedproductsModuleName && mod.Instance.Enabled);
                var relatedArticleModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == RelatedArticleModuleName && mod.Instance.Enabled);
                var childrenWithEnabledContainers = container.Children?.FirstOrDefault(mod => mod.Definition.Name == DefaultContainerName && mod.Instance.Enabled);

                // ArticleList is searched inside an enabled DefaultContainer child when one
                // exists, otherwise directly under the PrimaryContainer. If DefaultContainer
                // exists without an ArticleList, the result is null and the direct search is not
                // tried.
                var articleListModule = (childrenWithEnabledContainers != null) ? childrenWithEnabledContainers.Children?.FirstOrDefault(mod => mod.Definition.Name == ArticleListModuleName && mod.Instance.Enabled) : (container.Children?.FirstOrDefault(mod => mod.Definition.Name == ArticleListModuleName && mod.Instance.Enabled));

                // All five controls are loaded, but only those with a matching module are added.
                // They are added in a fixed order: static HTML, thank-you, other products, related
                // article, article list.
                var staticHtml = (StaticHtml)dynamicPage.LoadControl(StaticHtmlModulePath);
                var leadFormThankyou = (LeadFormThankYou)dynamicPage.LoadControl(LeadFormThankYouModulePath);
                var otherRelatedProducts = (OtherRequestedProducts)dynamicPage.LoadControl(OtherRelatedProductsModulePath);
                var relatedArticle = (RelatedArticle)dynamicPage.LoadControl(RelatedArticleModulePath);
                var articleList = (ArticleList)dynamicPage.LoadControl(ArticleListModulePath);
                if (staticHtmlModule != null)
                {
                    staticHtml.InjectModuleInfo(staticHtmlModule);
                    formInclude.Controls.Add(staticHtml);
                }
                if (leadFormThankyouModule != null)
                {
                    leadFormThankyou.InjectModuleInfo(leadFormThankyouModule);
                    formInclude.Controls.Add(leadFormThankyou);
                }
                if (otherRelatedProductsModule != null)
                {
                    otherRelatedProducts.InjectModuleInfo(otherRelatedProductsModule);
                    otherRelatedProducts.Title = otherRelatedProductsModule.Instance.Title;
                    formInclude.Controls.Add(otherRelatedProducts);
                }
                if (relatedArticleModule != null)
                {
                    // The popup flag is set before InjectModuleInfo.
                    relatedArticle.IsPopupModule = true;
                    relatedArticle.InjectModuleInfo(relatedArticleModule);
                    formInclude.Controls.Add(relatedArticle);
                }
                if (articleListModule != null)
                {
                    articleList.InjectModuleInfo(articleListModule);
                    articleList.Title = articleListModule.Instance.Title;
                    formInclude.Controls.Add(articleList);
                } 
                dynamicPage.Controls.Add(formInclude);
                var   leadform = (ObmeMex.Modules.LeadForm.LeadForm)dynamicPage.LoadControl(LeadFormModulePath);
                // Fills SiteContext.ArticleFilter from the request, if it is still unset, before
                // the page is executed.
                this.SetArticleFilterParameters();
                using (var writer = new StringWriter())
                {
                    HttpContext.Current.Server.Execute(dynamicPage, writer, true);
                    result = writer.ToString();
                }
            }
            return result;
        }

        
        /// <summary>
        /// Loads the page named LeadForm and scans the children of each top-level module in order.
        /// It returns the first enabled LeadForm child, or null. Top-level modules themselves are
        /// never matched, and the LeadForm page stays loaded in SiteContext afterwards.
        /// </summary>
        private static ModuleInformation GetLeadFormModuleInformation()
        {
            var siteService = ServiceFactory.CreateService<SiteService>();

            var page = siteService.GetPage(SiteContext.Current.Site.Id, LeadFormModuleName);

            SiteContext.Current.LoadPage(page.Id);

            var pageModules = SiteContext.Current.CurrentPageModuleInformation;
            ModuleInformation leadModule = null;
            
            foreach (var pageInformation in pageModules)
            {
                if (pageInformation.Children != null)
                {
                    leadModule = pageInformation.Children.FirstOrDefault(mod => mod.Definition.Name == LeadFormModuleName && mod.Instance.Enabled);
                    if (leadModule != null)
                    {
                        break;
                    }
                }
            }
  
            return leadModule;
        }

        /// <summary>
        /// For an authenticated user (id &gt; 0) this returns the stored profile, or a new enabled
        /// profile with that id when none is stored. Otherwise it returns an enabled profile with
        /// PublicUserId left at its default.
        /// </summary>
        private VerticalPlatform.Core.Data.Entities.PublicUserProfile InitializeUserProfile()
        {
            VerticalPlatform.Core.Data.Entities.PublicUserProfile userProfile;
            SecurityManager securityManager = new SecurityManager();
            int userId = securityManager.UserId;
            if (userId > 0)
            {
                userProfile = _userService.GetUserProfile(userId);
                if (userProfile == null)
                {
                    userProfile = new PublicUserProfile
                    {
                        PublicUserId = userId,
                        Enabled = true
                    };
                }
            }
            else
            {
                userProfile = new PublicUserProfile
                {
                    Enabled = true
                };
            }
            return userProfile;
        }
        
        /// <summary>
        /// Uses the first name as the display name, falling back to the email when the first name
        /// is null or empty. It sets a non-persistent authentication cookie, then clears the
        /// user-info cookie.
        /// </summary>
        private void LoginUser(int userId)
        {
            var userInfo = _userService.GetUserInformation(userId, SiteContext.Current.Site.Id);
            var displayName = !string.IsNullOrEmpty(userInfo.Profile.FirstName)
                ? userInfo.Profile.FirstName
                : userInfo.User.Email;
            var securityManager = new SecurityManager(userInfo.User.Id, SiteContext.Current.Site.Id, displayName);
            securityManager.SetAuthenticatedCookie(false);
            securityManager.ClearUserInfoCookie();
        }

        /// <summary>
        /// Runs only when no filter exists yet, so an existing filter is left untouched. It parses
        /// the request into ArticleListFilterParameters and copies its vendor, product, category,
        /// author and article id lists into a new filter.
        /// </summary>
        public void SetArticleFilterParameters()
        {
            if (SiteContext.Current.ArticleFilter == null)
            {
                var filterParameters = new ArticleListFilterParameters();
                filterParameters.Request = HttpContext.Current.Request;
                filterParameters.PopulateFilterParameters();
            
                SiteContext.Current.ArticleFilter = new VerticalPlatform.Core.Web.UI.Articles.ArticleFilterParameters();
                SiteContext.Current.ArticleFilter.VendorIdList.AddRange(filterParameters.VendorIdList);
                SiteContext.Current.ArticleFilter.ProductIdList.AddRange(filterParameters.ProductIdList);
                SiteContext.Current.ArticleFilter.CategoryIdList.AddRange(filterParameters.CategoryIdList);
                SiteContext.Current.ArticleFilter.AuthorIdList.AddRange(filterParameters.AuthorIdList);
                SiteContext.Current.ArticleFilter.ArticleIdList.AddRange(filterParameters.ArticleIdList);
            }
        }
        
        /// <summary>
        /// Renders the popup after related articles are chosen, using the same page selection as
        /// GetThankYouPage. Only the static HTML, thank-you and related-article modules are
        /// rendered, and the submitted ids go to RelatedArticle.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string SaveRelatedArticles(List<int> idList)
        {
            var result = string.Empty;

            var siteService = ServiceFactory.CreateService<SiteService>();
            var leadService = ServiceFactory.CreateService<LeadService>();
            // The default page is fetched before ltid is read. A landing page on the matching
            // action overrides it.
            var pageId = siteService.GetPage(SiteContext.Current.Site.Id, LeadformthankyouModuleName).Id;
            var leadTypeIdQuery = HttpContext.Current.Request.QueryString["ltid"];
            int leadTypeId = 0;
            if (!String.IsNullOrEmpty(leadTypeIdQuery))
            {
                int.TryParse(leadTypeIdQuery, out leadTypeId);
            }

            var action = ((ILeadService)leadService).GetQuestionaireTypeActions(SiteContext.Current.Site.Id).Where(a => a.Id == leadTypeId).FirstOrDefault();
            if(action != null)
            {
                if(action.LandingPageId.HasValue)
                {
                    pageId = action.LandingPageId.Value;
                }
            }

            // Loads the chosen page so the container lookup sees its modules. An empty string is
            // returned when it has no PrimaryContainer.
            SiteContext.Current.LoadPage(pageId);
            var container = SiteContext.Current.CurrentPageModuleInformation.FirstOrDefault(mod => mod.Definition.Name == PrimaryContainerName);
            if (container != null)
            {
                var dynamicPage = new DynamicPage();
                var formInclude = new VPForm();
                var staticHtmlModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == StatichtmlModuleName && mod.Instance.Enabled);
                var leadFormThankyouModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == LeadformthankyouModuleName && mod.Instance.Enabled);
                var relatedArticleModule = container.Children?.FirstOrDefault(mod => mod.Definition.Name == RelatedArticleModuleName && mod.Instance.Enabled);
               
                var staticHtml = (StaticHtml)dynamicPage.LoadControl(StaticHtmlModulePath);
                var leadFormThankyou = (LeadFormThankYou)dynamicPage.LoadControl(LeadFormThankYouModulePath);
                var relatedArticle = (RelatedArticle)dynamicPage.LoadControl(RelatedArticleModulePath);
               
                if (staticHtmlModule != null)
                {
                    staticHtml.InjectModuleInfo(staticHtmlModule);
                    formInclude.Controls.Add(staticHtml);
                }
                if (leadFormThankyouModule != null)
                {
                    leadFormThankyou.InjectModuleInfo(leadFormThankyouModule);
                    formInclude.Controls.Add(leadFormThankyou);
                }
                if (relatedArticleModule != null)
                {
                    // These flags and the id list are set before InjectModuleInfo, so the control
                    // is configured for a popup submission before the module info is injected.
                    relatedArticle.IsPopupModule = true;
                    relatedArticle.IsPopupSubmit = true;
                    relatedArticle.PopupIdList = idList;
                    relatedArticle.InjectModuleInfo(relatedArticleModule);
                    formInclude.Controls.Add(relatedArticle);
                }
                dynamicPage.Controls.Add(formInclude);

                using (var writer = new StringWriter())
                {
                    HttpContext.Current.Server.Execute(dynamicPage, writer, true);
                    result = writer.ToString();
                }
            }

            return result;
        }
    }
}
