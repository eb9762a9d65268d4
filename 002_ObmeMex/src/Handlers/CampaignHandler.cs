/*
 * Serves a campaign email's content chosen by the query string: cmpid selects the campaign and et
 * selects HTML ("1") or plain text ("2"), and ep must also be present. A request missing any of
 * these, or with a cmpid that is not positive, gets a 404.
 */
using System.Web;

using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;

namespace ObmeMex.Handlers
{
    public class CampaignHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            int campaignId = 0;
            // A missing or unparsable cmpid leaves campaignId at 0, which fails the check below.
            int.TryParse(context.Request.QueryString["cmpid"], out campaignId);
            string emailProperty = context.Request.QueryString["ep"];
            string emailType = context.Request.QueryString["et"];

            if (campaignId > 0 && !string.IsNullOrEmpty(emailProperty) && !string.IsNullOrEmpty(emailType))
            {
                BulkEmailService bulkEmailService = ServiceFactory.CreateService<BulkEmailService>();
                // An et value other than "1" or "2" passes the check but writes no content.
                if (emailType == "1")
                {
                    string content = bulkEmailService.ProcessHtmlTemplate(campaignId);

                    context.Response.ContentType = "text/html";

                    context.Response.Write(content);
                }
                else if (emailType == "2")
                {
                    string content = string.Empty;
                    VerticalPlatform.Core.Data.Entities.Campaign campaign = bulkEmailService.GetCampaign(campaignId);
                    // Without a text template, the HTML template is converted to plain text, so et
                    // "2" answers with text/plain in both branches.
                    if (campaign.TextTemplateId != null)
                    {
                        content = bulkEmailService.ProcessTextTemplate(campaignId);

                        context.Response.ContentType = "text/plain";

                        context.Response.Write(content);
                    }
                    else
                    {
                        content = bulkEmailService.ProcessHtmlTemplate(campaignId);
                        content = HtmlHelper.ConvertHtmlToPlaintext(content);

                        context.Response.ContentType = "text/plain";

                        context.Response.Write(content);
                    }
                }
            }
            else
            {
                throw new HttpException(404, "Page not found", 404);
            }
        }

        public bool IsReusable
        {
            // Returning false tells ASP.NET not to reuse an instance across requests.
            get { return false; }
        }
    }
}
