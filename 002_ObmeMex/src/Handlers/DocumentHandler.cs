/*
 * Serves a requested file as a PDF after checking whether a form must be submitted first. The file
 * name is the last segment of the request path. If the site has no such file, or the file has no
 * form associations, it is served at once. Otherwise access is granted as soon as one association
 * needs no lead, or the signed-in user has already submitted that form. If no association grants
 * access, the user is sent to the lead form, or to the login and register page when not signed in.
 */
using System;
using System.Globalization;
using System.Web;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Settings;
using VerticalPlatform.Core.Services;
using MelraDex.Web;

namespace ObmeMex.Handlers
{
    public class DocumentHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public bool IsReusable
        {
            // All request state is kept in locals, so one instance can be reused.
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            bool canRenderContent = false;
            int siteId = SiteContext.Current.Site.Id;
            int userId = new SecurityManager().UserId;
            int leadFormId = 0;
            string requestPath = context.Request.FilePath;
            string[] virtualPath = requestPath.Split(new char[] { '/' });
            // For a request to /docs/guide.pdf, the name looked up is "guide.pdf".
            string fileName = virtualPath[virtualPath.Length - 1];
            ContentService contentService = ServiceFactory.CreateService<ContentService>();
            File currentFile = contentService.GetFile(fileName, siteId);
            if (currentFile != null)
            {
                ContentToContentCollection associations = contentService.GetContentAssociations(ContentType.Form, ContentType.File, currentFile.Id, siteId);
                if (associations.Count > 0)
                {
                    LeadService leadService = ServiceFactory.CreateService<LeadService>();
                    foreach (ContentToContent association in associations)
                    {
                        ContentToContentSetting setting =
                            contentService.GetContentToContentSetting(
                                association.Id,
                                "IsRequiredToSubmitLeadToDownload");

                        // Only the exact value "True" requires a submitted lead; a missing setting
                        // lets the file through.
                        if (setting != null && setting.SettingValue == "True")
                        {
                            // Anonymous users, whose userId is not positive, never pass this
                            // check.
                            if (userId > 0 && leadService.IsLeadSubmitted(userId, ContentType.Form, association.ContentId))
                            {
                                canRenderContent = true;
                            }
                        }
                        else
                        {
                            canRenderContent = true;
                        }

                        if (canRenderContent)
                        {
                            break;
                        }

                        // Reached only when this association did not grant access, so leadFormId
                        // ends as the form of the last association checked, and that form is used
                        // for the redirect.
                        leadFormId = association.ContentId;
                    }
                }
                else
                {
                    canRenderContent = true;
                }
            }
            else
            {
                canRenderContent = true;
            }

            if (canRenderContent)
            {
                string physicalPath = context.Server.MapPath(requestPath);
                if (System.IO.File.Exists(physicalPath))
                {
                    // The content type is always application/pdf, whatever the file's extension.
                    context.Response.ContentType = "application/pdf";
                    context.Response.WriteFile(physicalPath);
                }
                else
                {
                    // When access is granted but the file is missing on disk, the response is a
                    // 404.
                    throw new HttpException(404, "Page not found", 404);
                }
            }
            else
            {
                if (userId > 0)
                {
                    // A signed-in user who has not submitted the lead is sent to the primary lead
                    // form for leadFormId.
                    string url = UrlBuilder.GetLeadFormUrl(
                        SiteContext.Current.Site.Id,
                        "PrimaryLeadForm",
                        leadFormId.ToString(CultureInfo.InvariantCulture),
                        string.Empty);

                    context.Response.Redirect(url);
                }
                else
                {
                    // The original raw URL is passed to the login and register page URL builder.
                    context.Response.Redirect(UrlBuilder.GetLogingRegisterPageUrl(context.Request.RawUrl, UserRegistrationPageFormsDisplay.RegisterAndLogin));
                }
            }
        }

        #endregion
    }
}
