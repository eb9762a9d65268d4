using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class BulkEmailService
	{
		public Campaign GetCampaign(int campaignId)
		{
			return Db.Single<Campaign>("SELECT * FROM Campaign WHERE Id = @id", "@id", campaignId);
		}

		/// <summary>The body of the campaign's HTML template; empty when it has none.</summary>
		public string ProcessHtmlTemplate(int campaignId)
		{
			return TemplateBody("HtmlTemplateId", campaignId);
		}

		/// <summary>The body of the campaign's text template; empty when it has none.</summary>
		public string ProcessTextTemplate(int campaignId)
		{
			return TemplateBody("TextTemplateId", campaignId);
		}

		private static string TemplateBody(string column, int campaignId)
		{
			return (string)Db.Scalar("SELECT t.Body FROM Campaign c JOIN EmailTemplate t ON t.Id = c." + column + " WHERE c.Id = @id", "@id", campaignId) ?? string.Empty;
		}
	}
}
